using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Il2CppFishNet;
using Il2CppFishNet.Broadcast;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FybCommon;

/// <summary>
/// What every Fortify mod needs from the game: who is hosting, the per-save data, the co-op share, notices,
/// simple parts and materials, the IMGUI pieces, typing and menus.
/// </summary>
public static class FortifyApi
{
    /// <summary>This machine runs the game's server; playing alone counts.</summary>
    public static bool IsHost => InstanceFinder.IsServer;
    /// <summary>Joined someone else's game.</summary>
    public static bool IsGuest => InstanceFinder.IsClient && !InstanceFinder.IsServer;
    public static bool InGame => LoadManager.Instance != null && LoadManager.Instance.IsGameLoaded && Player.Local != null;
    /// <summary>This save's mod data has been read.</summary>
    public static bool DataReady { get; internal set; }
    /// <summary>Raised just before the per-save data is written.</summary>
    public static event Action BeforeSave;
    public static bool DevKeys => Host.TestKeys?.Value ?? false;

    // ---- per-save data: one JSON file of key/value strings in the save's folder ----

    private static readonly Dictionary<string, string> Data = new();
    private static string DataFile(string folder) => Path.Combine(folder, Host.Id + ".json");

    public static string GetData(string key) => Data.TryGetValue(key, out var v) ? v : null;
    public static void SetData(string key, string value) => Data[key] = value;

    /// <summary>An unreadable file leaves the data empty, so the mod starts this save fresh.</summary>
    internal static void ReadData(string folder)
    {
        Data.Clear();
        try
        {
            var file = DataFile(folder);
            if (File.Exists(file))
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new())
                    Data[kv.Key] = kv.Value;
        }
        catch (Exception e) { Host.Log?.Warning("Couldn't read this save's data (" + e.Message + ")."); }
    }

    internal static void WriteData(string folder)
    {
        BeforeSave?.Invoke();
        try
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(DataFile(folder), JsonSerializer.Serialize(Data));
        }
        catch (Exception e) { Host.Log?.Warning("Couldn't write this save's data (" + e.Message + ")."); }
    }

    internal static void ClearData() { Data.Clear(); Shared.Clear(); DataReady = false; }

    // ---- co-op: the host's lines, kept by every guest ----

    internal struct SharedLine : IBroadcast { public string Key; public string Value; }
    private static readonly Dictionary<string, string> Shared = new();

    public static void ShareState(string key, string value)
    {
        if (!IsHost) return;
        Shared[key] = value;
        InstanceFinder.ServerManager.Broadcast(new SharedLine { Key = key, Value = value });
    }

    /// <summary>What the host last published under the key; null when nothing came.</summary>
    public static string SharedState(string key) => Shared.TryGetValue(key, out var v) ? v : null;
    internal static void TakeShared(SharedLine line) { if (line.Key != null) Shared[line.Key] = line.Value; }

    // ---- notices ----

    private static string _icon;
    /// <summary>The game item whose icon goes on this mod's notices.</summary>
    public static void SetNotifyIcon(string itemId) => _icon = itemId;

    public static void Notify(string title, string text)
    {
        var n = Singleton<NotificationsManager>.Instance;
        if (n != null) n.SendNotification(title, text, Registry.GetItem(_icon)?.Icon, 6f);
        else Host.Log?.Msg(title + ": " + text);
    }

    // ---- parts ----

    public static Material Mat(string name, Color colour, float metallic = 0f, float smoothness = 0.5f)
    {
        var m = new Material(Shader.Find("Standard")) { name = name, color = colour };
        m.SetFloat("_Metallic", metallic);
        m.SetFloat("_Glossiness", smoothness);
        return m;
    }

    /// <summary>A primitive child with no collider: looks only.</summary>
    public static GameObject Part(Transform parent, PrimitiveType type, Vector3 localPos, Vector3 localScale, Material material)
    {
        var go = GameObject.CreatePrimitive(type);
        var col = go.GetComponent<Collider>();
        if (col != null) Object.Destroy(col);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localScale = localScale;
        go.GetComponent<Renderer>().sharedMaterial = material;
        return go;
    }

    // ---- IMGUI ----

    public static void UiFill(Rect r, Color colour)
    {
        var was = GUI.color;
        GUI.color = colour;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = was;
    }

    public static void UiFrame(Rect r, Color colour, float thickness)
    {
        UiFill(new Rect(r.x, r.y, r.width, thickness), colour);
        UiFill(new Rect(r.x, r.yMax - thickness, r.width, thickness), colour);
        UiFill(new Rect(r.x, r.y + thickness, thickness, r.height - 2f * thickness), colour);
        UiFill(new Rect(r.xMax - thickness, r.y + thickness, thickness, r.height - 2f * thickness), colour);
    }

    public static void UiText(Rect r, string text, int size, Color colour, TextAnchor anchor = default, bool bold = false)
    {
        var style = new GUIStyle { fontSize = size, alignment = anchor, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, wordWrap = true, richText = true };
        style.normal.textColor = colour;
        GUI.Label(r, text, style);
    }

    /// <summary>True only for a click on an enabled button. A selected button shows pressed.</summary>
    public static bool UiButton(Rect r, string label, bool enabled, bool selected = false, int size = 15)
    {
        var was = GUI.enabled;
        GUI.enabled = enabled;
        var style = new GUIStyle { fontSize = size, alignment = TextAnchor.MiddleCenter, fontStyle = selected ? FontStyle.Bold : FontStyle.Normal };
        bool clicked = GUI.Toggle(r, selected, label, style) != selected;
        GUI.enabled = was;
        return clicked && enabled;
    }

    // ---- the game ----

    /// <summary>Keeps the NPC drawn however far off the player is.</summary>
    public static void KeepDrawn(NPC npc) { if (npc != null) npc.CullingEnabled = false; }

    /// <summary>While typing, the game's own key bindings are muted.</summary>
    public static void Typing(bool on) => GameInput.IsTyping = on;

    private static readonly HashSet<string> Menus = new();

    /// <summary>While any mod menu is open the player can't look or move and the cursor is free.</summary>
    public static void OpenMenu(string name) { if (Menus.Add(name) && Menus.Count == 1) Lock(true); }
    public static void CloseMenu(string name) { if (Menus.Remove(name) && Menus.Count == 0) Lock(false); }

    private static void Lock(bool on)
    {
        var cam = PlayerSingleton<PlayerCamera>.Instance;
        if (cam != null) cam.SetCanLook(!on);
        var move = PlayerSingleton<PlayerMovement>.Instance;
        if (move != null) move.CanMove = !on;
        Cursor.lockState = on ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = on;
    }
}
