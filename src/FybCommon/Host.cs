using System;
using Il2CppFishNet;
using Il2CppScheduleOne.Persistence;
using MelonLoader;
using UnityEngine;
using WoodKit;

namespace FybCommon;

/// <summary>Starts a Fortify mod: its preferences, the game's load, save and leave events, and the kit's frame.</summary>
public static class Host
{
    /// <summary>Set by the mod once its start succeeded; until then Host does nothing.</summary>
    public static bool Ok;
    /// <summary>Where the mod's items are sold; shown once each time a save loads.</summary>
    public static string WhereToBuyNote;
    internal static string Id, Name, Prefix;
    internal static MelonLogger.Instance Log;
    internal static MelonPreferences_Entry<bool> TestKeys;
    private static Action _frame, _loaded, _unloaded;
    private static LoadManager _hookedLoad;
    private static SaveManager _hookedSave;
    private static bool _noteDue;
    private static float _noteUntil;

    /// <param name="frame">Run on every frame in game, after the kit's; may be null.</param>
    public static void Init(MelonMod mod, string id, string name, string prefix, Action frame, Action loaded, Action unloaded)
    {
        Log = mod.LoggerInstance;
        Id = id; Name = name; Prefix = prefix;
        _frame = frame; _loaded = loaded; _unloaded = unloaded;
        var cfg = MelonPreferences.CreateCategory(id, name);
        TestKeys = cfg.CreateEntry("TestKeys", false, "Test keys", "Shows the developer page and tools. Off for normal play.");
        InstanceFinder.ClientManager.RegisterBroadcast<FortifyApi.SharedLine>(FortifyApi.TakeShared);
        Hook();
    }

    /// <summary>The game's managers may come up after the mod starts, so this is tried again each frame.</summary>
    private static void Hook()
    {
        var load = LoadManager.Instance;
        if (load != null && !ReferenceEquals(load, _hookedLoad))
        {
            _hookedLoad = load;
            load.onLoadComplete.AddListener(Loaded);
            load.onPreSceneChange.AddListener(Leaving);
        }
        var save = SaveManager.Instance;
        if (save != null && !ReferenceEquals(save, _hookedSave))
        {
            _hookedSave = save;
            save.onSaveStart.AddListener(Saving);
        }
    }

    private static void Loaded()
    {
        if (!Ok) return;
        // A guest has no save of its own: its cartel comes from the host's share.
        if (FortifyApi.IsHost) FortifyApi.ReadData(LoadManager.Instance.LoadedGameFolderPath);
        // Placed items come back before the data counts as ready, so handlers don't take them for new ones.
        Placement.Rebuild();
        Catalog.ListInShops();
        FortifyApi.DataReady = FortifyApi.IsHost;
        _noteDue = true;
        Run(_loaded, "loading");
    }

    private static void Saving()
    {
        if (!Ok || !FortifyApi.DataReady) return;
        Placement.Store();
        FortifyApi.WriteData(LoadManager.Instance.LoadedGameFolderPath);
    }

    private static void Leaving()
    {
        if (!Ok) return;
        Run(_unloaded, "leaving");
        Placement.Clear();
        FortifyApi.ClearData();
    }

    private static void Run(Action a, string when)
    {
        try { a?.Invoke(); }
        catch (Exception e) { Log?.Warning(Name + " while " + when + ": " + e.Message); }
    }

    /// <summary>False when the mod isn't running or no save is up; otherwise runs the kit's frame.</summary>
    public static bool Update()
    {
        Hook();
        if (!Ok || !FortifyApi.InGame) return false;
        if (_noteDue) { _noteDue = false; _noteUntil = Time.unscaledTime + 15f; }
        Kit.Frame();
        _frame?.Invoke();
        return true;
    }

    /// <summary>The kit's use hint near the bottom of the screen; just after a load, the where-to-buy note.</summary>
    public static void DrawHint()
    {
        var hint = Kit.Hint ?? (Time.unscaledTime < _noteUntil ? WhereToBuyNote : null);
        if (string.IsNullOrEmpty(hint)) return;
        var r = new Rect(Screen.width * 0.5f - 380f, Screen.height - 130f, 760f, 38f);
        FortifyApi.UiFill(r, new Color(0f, 0f, 0f, 0.6f));
        FortifyApi.UiText(r, hint, 15, Color.white, TextAnchor.MiddleCenter);
    }
}
