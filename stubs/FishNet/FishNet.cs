// Stand-in for FishNet (the game's networking): NetworkObject, InstanceFinder, and a session shared by two runs of
// the game stand-in through a folder. The host appends each broadcast to the folder's log; a guest reads the log
// from the start (the newest line of a kind wins) and hands every message to the handlers registered for its type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Il2CppFishNet.Broadcast;
using Il2CppFishNet.Managing.Client;
using Il2CppFishNet.Managing.Server;

namespace Il2CppFishNet.Object
{
    public sealed class NetworkObject : UnityEngine.MonoBehaviour { }
}

namespace Il2CppFishNet.Broadcast
{
    public interface IBroadcast { }
}

namespace Il2CppFishNet
{
    public static class InstanceFinder
    {
        /// <summary>Null plays alone (this machine is the server); set, it is the folder both runs share.</summary>
        public static string SessionFolder { get; private set; }
        public static bool IsServer { get; private set; } = true;
        public static bool IsClient => true;
        public static ServerManager ServerManager { get; } = new();
        public static ClientManager ClientManager { get; } = new();

        /// <summary>The game stand-in: host or join a session in a folder. A guest reads it from the start.</summary>
        public static void Start(string sessionFolder, bool guest)
        {
            SessionFolder = sessionFolder;
            IsServer = !guest;
            ClientManager.Rewind();
            if (sessionFolder != null) Directory.CreateDirectory(sessionFolder);
        }

        internal static string LogPath => Path.Combine(SessionFolder, "broadcasts.jsonl");

        /// <summary>The game stand-in, each frame: a guest takes in what the host has sent since.</summary>
        public static void Tick() { if (!IsServer && SessionFolder != null) ClientManager.Poll(); }
    }
}

namespace Il2CppFishNet.Managing.Server
{
    public sealed class ServerManager
    {
        public void Broadcast<T>(T message, bool requireAuthenticated = true) where T : struct, IBroadcast
        {
            if (!InstanceFinder.IsServer || InstanceFinder.SessionFolder == null) return;
            var line = JsonSerializer.Serialize(new Envelope { Type = typeof(T).FullName, Data = JsonSerializer.Serialize(message, Envelope.Options) });
            File.AppendAllText(InstanceFinder.LogPath, line + "\n");
        }
    }

    internal sealed class Envelope
    {
        internal static readonly JsonSerializerOptions Options = new() { IncludeFields = true };
        public string Type { get; set; }
        public string Data { get; set; }
    }
}

namespace Il2CppFishNet.Managing.Client
{
    public sealed class ClientManager
    {
        private readonly Dictionary<string, List<Action<string>>> _handlers = new();
        private long _read;

        public void RegisterBroadcast<T>(Action<T> handler) where T : struct, IBroadcast
        {
            var key = typeof(T).FullName;
            if (!_handlers.TryGetValue(key, out var list)) _handlers[key] = list = new List<Action<string>>();
            list.Add(json => handler(JsonSerializer.Deserialize<T>(json, Envelope.Options)));
        }

        internal void Rewind() => _read = 0;

        internal void Poll()
        {
            var path = InstanceFinder.LogPath;
            if (!File.Exists(path)) return;
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fs.Seek(_read, SeekOrigin.Begin);
            using var reader = new StreamReader(fs);
            var rest = reader.ReadToEnd();
            int end = rest.LastIndexOf('\n');
            if (end < 0) return;
            _read += System.Text.Encoding.UTF8.GetByteCount(rest[..(end + 1)]);
            foreach (var line in rest[..end].Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var env = JsonSerializer.Deserialize<Server.Envelope>(line);
                if (env != null && _handlers.TryGetValue(env.Type, out var list)) foreach (var h in list) h(env.Data);
            }
        }
    }
}

// Namespaces the mod imports; nothing of theirs is called.
namespace Il2CppFishNet.Object.Synchronizing { public static class SynchronizingNamespace { } }
namespace Il2CppFishNet.Managing.Object { public static class ManagingObjectNamespace { } }
namespace Il2CppFishNet.Serializing { public static class SerializingNamespace { } }
namespace Il2CppFishNet.Connection { public static class ConnectionNamespace { } }
