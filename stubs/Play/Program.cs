// The game stand-in program: stands in for the game and MelonLoader so the mod can be run from typed commands.
// It loads the preferences and the mods (by their MelonInfo attribute), builds the world, loads the save, then
// runs frames and takes one command a line from a script file or standard input, printing the log, each
// notification and each command's answer.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.NPCs;
using S1API.PhoneApp;
using StandIn;
using UnityEngine;

namespace Play;

/// <summary>
/// Parses the options into GameOptions and boots the game with console logging, then reads one
/// command a line from the script file or standard input. Each command is echoed after "&gt; " with
/// Run's answer printed below it; format, index, argument or overflow errors print a hint instead
/// of ending the loop. Run splits on spaces and picks the command from the first word, ignoring
/// case, while rest keeps everything after it so names with spaces survive. For example, "clock 2
/// 07:30" becomes day 1 and time 730. Screen and Shot read only GUI.LastFrame, so they show what
/// the last frame drew. Shot blends fills, boxes and pictures over a plain background and writes an
/// 8-bit RGB PNG, with filter byte zero on each row and a CRC after each chunk.
/// </summary>
internal static class Program
{
    private const string Help = """
        Options: --save DIR  --prefs FILE  --session DIR [--guest]  --turfwars  [SCRIPT]
        Commands (# starts a comment):
          wait S | clock DAY HH:MM | screen | shot FILE.png | click TEXT|X Y | key KEY [S] | type TEXT
          mouse left|right [S] | phone | tap LABEL | goto X Z | look X Y Z | buy ITEM [N] | equip ITEM
          money | cash N | bank N | npcs | benzies unknown|truced|hostile|defeated | influence R V
          deal R [end] | ko benzies|goon N|ID | dealers | dealer ID CASH | customers
          save | quit | load | share | turf name N|colour C|block R OWNER | help
        """;

    private static int Main(string[] args)
    {
        var o = new GameOptions();
        string script = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--save": o.Save = args[++i]; break;
                case "--prefs": o.Prefs = args[++i]; break;
                case "--session": o.Session = args[++i]; break;
                case "--guest": o.Guest = true; break;
                case "--turfwars": o.TurfWars = true; break;
                case "--help": Console.WriteLine(Help); return 0;
                default: script = args[i]; break;
            }
        }
        var game = Game.Boot(o, Console.WriteLine);
        var input = script != null ? new StreamReader(script) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            Console.WriteLine("> " + line);
            try { Console.WriteLine(Run(game, line)); }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or OverflowException)
            { Console.WriteLine("Couldn't read that (" + e.Message + "). Type help for the commands."); }
        }
        return 0;
    }

    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static string Run(Game g, string line)
    {
        var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Length > p[0].Length ? line[p[0].Length..].Trim() : "";
        switch (p[0].ToLowerInvariant())
        {
            case "wait": g.Wait(F(p[1])); return $"Waited {p[1]} s.";
            case "clock": { var hm = p[2].Split(':'); return g.Clock(int.Parse(p[1]) - 1, int.Parse(hm[0]) * 100 + int.Parse(hm[1])); }
            case "screen": return Screen();
            case "shot": Shot(rest); return "Wrote " + rest + ".";
            case "click": return g.Click(rest);
            case "key": g.Press(p.Length > 2 ? F(p[2]) : Game.FrameTime, Key(p[1])); return "Pressed " + p[1] + ".";
            case "type": return g.Type(rest);
            case "mouse": g.Press(p.Length > 2 ? F(p[2]) : Game.FrameTime, p[1] == "right" ? KeyCode.Mouse1 : KeyCode.Mouse0); return "Clicked " + p[1] + ".";
            case "phone": g.OpenPhone(); return Phone();
            case "tap": return g.Tap(rest);
            case "goto": return g.Goto(F(p[1]), F(p[2]));
            case "look": return g.Look(new Vector3(F(p[1]), F(p[2]), F(p[3])));
            case "buy":
            {
                // A number at the end is how many; the rest is the item's name.
                int n = 0;
                bool counted = p.Length > 2 && int.TryParse(p[^1], out n);
                return g.Buy(counted ? string.Join(' ', p[1..^1]) : rest, counted ? n : 1);
            }
            case "equip": return g.Equip(rest);
            case "money": return g.Money();
            case "cash": g.SetCash(F(p[1])); return g.Money();
            case "bank": g.SetBank(F(p[1])); return g.Money();
            case "npcs": return Npcs();
            case "benzies": return g.SetBenzies(Enum.Parse<ECartelStatus>(p[1], true));
            case "influence": return g.SetInfluence(int.Parse(p[1]), F(p[2]));
            case "deal": return g.Deal(int.Parse(p[1]), !(p.Length > 2 && p[2] == "end"));
            case "ko": return g.KnockOut(rest);
            case "dealers": return string.Join("\n", Dealer.AllPlayerDealers.Select(d => $"{d.ID}: {d.FullName}, ${d.Cash:N0}"));
            case "dealer": return g.SetDealerCash(p[1], F(p[2]));
            case "customers": return string.Join("\n", Customer.UnlockedCustomers.Select(c => $"{c.NPC.FullName} ({Game.RegionNames[(int)c.NPC.Region]}): likes you {c.NPC.RelationData.RelationDelta:0.0}/5"));
            case "save": return g.Save();
            case "quit": return g.Quit();
            case "load": return g.Load();
            case "share": return Share();
            case "turf": return g.Turf(p[1], p.Length > 2 ? (p[1] == "name" ? string.Join(' ', p[2..]) : p[2]) : null, p.Length > 3 ? p[3] : null);
            case "help": return Help;
            default: return "Unknown command. Type help for the commands.";
        }
    }

    private static KeyCode Key(string name) => name.ToLowerInvariant() switch
    {
        "enter" => KeyCode.Return,
        "esc" => KeyCode.Escape,
        "shift" => KeyCode.LeftShift,
        _ => Enum.Parse<KeyCode>(name, true),
    };

    /// <summary>The last frame's texts, buttons and pictures, in drawing order.</summary>
    private static string Screen()
    {
        var sb = new StringBuilder();
        var blank = new StringBuilder();
        // A label that stands on several buttons (the editor's < and >) gets each one's middle, for click X Y.
        var twice = GUI.LastFrame.Where(d => d.Kind == Drawn.Button).GroupBy(d => d.Text).Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet();
        foreach (var d in GUI.LastFrame)
        {
            // Buttons without a label (swatches, rows) are listed by their middle, a run of them on one line.
            if (d.Kind == Drawn.Button && string.IsNullOrEmpty(d.Text)) { blank.Append($" [ ]@{d.Rect.center.x:0},{d.Rect.center.y:0}{(d.Selected ? "*" : "")}"); continue; }
            if (blank.Length > 0 && d.Kind != Drawn.Fill) { sb.AppendLine("  unlabelled:" + blank); blank.Clear(); }
            switch (d.Kind)
            {
                case Drawn.Text: if (!string.IsNullOrWhiteSpace(d.Text)) sb.AppendLine("  " + d.Text.Replace("\n", "\n  ")); break;
                case Drawn.Box: sb.AppendLine("  [box] " + d.Text.Replace("\n", " / ")); break;
                case Drawn.Texture: sb.AppendLine($"  [picture {d.Texture.width}x{d.Texture.height} at {d.Rect}]"); break;
                case Drawn.Button:
                    sb.AppendLine($"  [{d.Text}]{(twice.Contains(d.Text) ? $"@{d.Rect.center.x:0},{d.Rect.center.y:0}" : "")}{(d.Selected ? " (selected)" : "")}{(d.Enabled ? "" : " (disabled)")}");
                    break;
            }
        }
        if (blank.Length > 0) sb.AppendLine("  unlabelled:" + blank);
        return sb.Length == 0 ? "(nothing drawn)" : sb.ToString().TrimEnd();
    }

    private static string Phone()
    {
        var sb = new StringBuilder();
        foreach (var (app, screen) in PhoneApp.Built)
        {
            sb.AppendLine($"  == {app.Title} ==");
            foreach (var t in screen.GetComponentsInChildren<UnityEngine.UI.Text>())
                if (!string.IsNullOrWhiteSpace(t.text))
                    sb.AppendLine(t.GetComponentInParent<UnityEngine.UI.Button>() != null ? "  [" + t.text + "]" : "  " + Regex.Replace(t.text, "<[^>]+>", "").Replace("\n", "\n  "));
        }
        return sb.Length == 0 ? "(no apps)" : sb.ToString().TrimEnd();
    }

    private static string Npcs()
    {
        var sb = new StringBuilder();
        foreach (var n in NPCManager.NPCRegistry)
        {
            if (n == null || !n.gameObject.activeInHierarchy) continue;
            var c = n.Behaviour.CombatBehaviour;
            string target = c.Target is Component tc ? tc.gameObject.name : "-";
            string weapon = n.Avatar.CurrentEquippable != null ? n.Avatar.CurrentEquippable.AssetPath?.Split('/')[^1] : "-";
            var s = n.Avatar.CurrentSettings;
            string look = s == null ? "" : $"  look: hair {s.HairPath?.Split('/')[^1]}, " + string.Join(", ", s.BodyLayerSettings.Concat(s.AccessorySettings).Select(l => $"{l} #{Hex(l.Color)}"));
            sb.AppendLine($"  {n.ID}: {n.FullName} at {n.transform.position}{(n.isVisible ? "" : " hidden")}{(n.IsConscious ? "" : " DOWN")} health {n.Health.Health:0}/{n.Health.MaxHealth:0} target {target} weapon {weapon}{look}");
        }
        return sb.ToString().TrimEnd();
    }

    private static string Hex(Color c) { Color32 k = c; return $"{k.r:X2}{k.g:X2}{k.b:X2}"; }

    /// <summary>The last line the host has published in the session.</summary>
    private static string Share()
    {
        var dir = Il2CppFishNet.InstanceFinder.SessionFolder;
        if (dir == null || !File.Exists(Path.Combine(dir, "broadcasts.jsonl"))) return "No session.";
        var last = File.ReadAllLines(Path.Combine(dir, "broadcasts.jsonl")).LastOrDefault();
        return last == null ? "Nothing shared yet." : "Last shared: " + last;
    }

    /// <summary>The last frame's fills, frames, boxes and pictures as a PNG.</summary>
    private static void Shot(string file)
    {
        int w = UnityEngine.Screen.width, h = UnityEngine.Screen.height;
        var px = new Color[w * h];
        Array.Fill(px, new Color(0.25f, 0.3f, 0.25f));
        foreach (var d in GUI.LastFrame)
        {
            if (d.Kind is Drawn.Fill or Drawn.Box) Blend(px, w, h, d.Rect, _ => d.Kind == Drawn.Box ? new Color(0, 0, 0, 0.6f) : d.Color);
            else if (d.Kind == Drawn.Texture && d.Texture is Texture2D t)
                Blend(px, w, h, d.Rect, uv => t.GetPixel((int)(uv.x * t.width), (int)((1f - uv.y) * t.height)) * d.Color);
        }
        var raw = new byte[h * (w * 3 + 1)];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                Color32 c = px[y * w + x];
                int o = y * (w * 3 + 1) + 1 + x * 3;
                raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b;
            }
        using var ms = new MemoryStream();
        ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        BitConverter.TryWriteBytes(ihdr.AsSpan(0), System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(w));
        BitConverter.TryWriteBytes(ihdr.AsSpan(4), System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(h));
        ihdr[8] = 8; ihdr[9] = 2;
        Chunk(ms, "IHDR", ihdr);
        using (var z = new MemoryStream())
        {
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw);
            Chunk(ms, "IDAT", z.ToArray());
        }
        Chunk(ms, "IEND", Array.Empty<byte>());
        File.WriteAllBytes(file, ms.ToArray());
    }

    private static void Blend(Color[] px, int w, int h, Rect r, Func<Vector2, Color> at)
    {
        for (int y = Math.Max(0, (int)r.y); y < Math.Min(h, (int)r.yMax); y++)
            for (int x = Math.Max(0, (int)r.x); x < Math.Min(w, (int)r.xMax); x++)
            {
                var c = at(new Vector2((x - r.x) / r.width, (y - r.y) / r.height));
                px[y * w + x] = Color.Lerp(px[y * w + x], new Color(c.r, c.g, c.b), c.a);
            }
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
        Encoding.ASCII.GetBytes(type, head.AsSpan(4));
        s.Write(head);
        s.Write(data);
        var crc = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(crc, Crc(head.AsSpan(4), data));
        s.Write(crc);
    }

    private static uint Crc(ReadOnlySpan<byte> type, byte[] data)
    {
        uint c = 0xFFFFFFFF;
        foreach (var b in type) c = Step(c, b);
        foreach (var b in data) c = Step(c, b);
        return c ^ 0xFFFFFFFF;
        static uint Step(uint c, byte b) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; return c; }
    }
}
