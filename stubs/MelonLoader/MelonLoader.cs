// Stand-in for MelonLoader: the melon base classes and their hooks, the loader that finds a mod by its MelonInfo
// attribute, the logger, and preferences kept in a cfg file (one [Category] a block, "Key = value" lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace MelonLoader
{
    /// <summary>
    /// LoadMelon instantiates the type named in an assembly's MelonInfo attribute and gives it the
    /// info, assembly and a logger. It then adds it to the static RegisteredMelons list, at most
    /// once. Preferences work in two steps: Load fills a flat dictionary keyed "Category.Key", and
    /// CreateEntry later parses its stored text, falling back to the default when conversion fails.
    /// Load must therefore run before entries are created.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        /// <summary>
        /// Only the type and name are kept; version, author and download link are dropped in this
        /// stub, while MelonLoader's attribute exposes them as properties.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        { SystemType = type; Name = name; }
    }

    public sealed class MelonAssembly
    {
        public Assembly Assembly { get; }
        private MelonAssembly(Assembly a) { Assembly = a; }

        /// <summary>What the loader does with a mod's assembly: read its MelonInfo, build the melon, register it.</summary>
        public static MelonBase LoadMelon(Assembly asm)
        {
            var info = asm.GetCustomAttribute<MelonInfoAttribute>() ?? throw new InvalidOperationException(asm.GetName().Name + " has no MelonInfo attribute.");
            var melon = (MelonBase)Activator.CreateInstance(info.SystemType);
            melon.Info = info;
            melon.MelonAssembly = new MelonAssembly(asm);
            melon.LoggerInstance = new MelonLogger.Instance(info.Name);
            melon.Register();
            return melon;
        }
    }

    public abstract class MelonBase
    {
        public static readonly List<MelonBase> RegisteredMelons = new();
        public MelonInfoAttribute Info { get; internal set; }
        public MelonAssembly MelonAssembly { get; internal set; }
        public MelonLogger.Instance LoggerInstance { get; internal set; }
        public void Register() { if (!RegisteredMelons.Contains(this)) RegisteredMelons.Add(this); }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public abstract class MelonMod : MelonBase
    {
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
    }

    public static class MelonLogger
    {
        /// <summary>Where the log goes: the console, unless the game stand-in takes it.</summary>
        public static Action<string> Out = Console.WriteLine;

        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string s) => Out($"[{_name}] {s}");
            public void Warning(string s) => Out($"[{_name}] [Warning] {s}");
            public void Error(string s) => Out($"[{_name}] [Error] {s}");
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        internal abstract string Text { get; }
        internal abstract void Parse(string text);
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public T DefaultValue { get; internal set; }
        internal override string Text => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
        internal override void Parse(string text)
        {
            try { Value = (T)Convert.ChangeType(text.Trim().Trim('"'), typeof(T), CultureInfo.InvariantCulture); }
            catch { Value = DefaultValue; }
        }
    }

    public sealed class MelonPreferences_Category
    {
        public string Identifier { get; }
        internal readonly List<MelonPreferences_Entry> Entries = new();
        internal MelonPreferences_Category(string id) { Identifier = id; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName = null, string description = null)
        {
            foreach (var e in Entries) if (e.Identifier == identifier && e is MelonPreferences_Entry<T> same) return same;
            var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = defaultValue, DefaultValue = defaultValue };
            if (MelonPreferences.Stored.TryGetValue(Identifier + "." + identifier, out var text)) entry.Parse(text);
            Entries.Add(entry);
            return entry;
        }
    }

    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();
        internal static readonly Dictionary<string, string> Stored = new();
        private static string _path;

        /// <summary>Reads the cfg file; the values it holds are what entries created later start from.</summary>
        public static void Load(string path)
        {
            _path = path;
            Stored.Clear();
            if (!File.Exists(path)) return;
            string cat = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) { cat = line[1..^1].Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) Stored[cat + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        /// <summary>
        /// Values are written bare and strings unquoted, in this stub's own format, unlike
        /// MelonLoader, which keeps its preferences file as TOML.
        /// </summary>
        public static void Save()
        {
            if (_path == null) return;
            var sb = new StringBuilder();
            foreach (var c in Categories)
            {
                sb.Append('[').Append(c.Identifier).Append("]\n");
                foreach (var e in c.Entries) sb.Append(e.Identifier).Append(" = ").Append(e.Text).Append('\n');
                sb.Append('\n');
            }
            var dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_path, sb.ToString());
        }

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName = null)
        {
            var c = GetCategory(identifier);
            if (c != null) return c;
            c = new MelonPreferences_Category(identifier);
            Categories.Add(c);
            return c;
        }

        public static MelonPreferences_Category GetCategory(string identifier) => Categories.Find(c => c.Identifier == identifier);
    }
}
