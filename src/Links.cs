using System;
using System.Collections;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using FortifyApi = FybCommon.FortifyApi;

namespace CartelRising;

/// <summary>Soft links with other Fortify mods. Turf Wars is the big one: a
/// cartel and a Turf Wars crew are both a name, a colour and protected ground -
/// one outfit, not two to keep in step. So they are made into one. Reflected
/// rather than referenced: both mods must still load on their own.</summary>
internal static class Links
{
    private static Type? _turfType;
    private static FieldInfo? _blocks, _state, _bRegion, _bOwner;
    private static MethodInfo? _refresh;
    private static PropertyInfo? _sName, _sColour;
    /// <summary>
    /// -1 means not probed yet, 0 means absent or unlinkable, and 1 means linked. The probe runs
    /// only once.
    /// </summary>
    private static int _turf = -1;
    private static string? _syncedName;
    /// <summary>
    /// -2 means nothing has been synced since load or Reset.
    /// </summary>
    private static int _syncedColour = -2;
    private static float _next;

    public static bool TurfWars
    {
        get
        {
            if (_turf >= 0) return _turf == 1;
            // Set before probing, so a throw or a missing type leaves the link off for good.
            _turf = 0;
            try
            {
                foreach (var melon in MelonBase.RegisteredMelons)
                {
                    var asm = melon?.MelonAssembly?.Assembly;
                    if (asm == null) continue;
                    var turf = asm.GetType("FortifyTurfWars.Turf");
                    if (turf == null) continue;
                    _turfType = turf;
                    _blocks = turf.GetField("Blocks", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    _state = turf.GetField("State", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    _refresh = turf.GetMethod("RefreshYourFlags", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    var block = asm.GetType("FortifyTurfWars.Block");
                    _bRegion = block?.GetField("Region");
                    _bOwner = block?.GetField("Owner");
                    var save = asm.GetType("FortifyTurfWars.TurfSave");
                    _sName = save?.GetProperty("CrewName");
                    _sColour = save?.GetProperty("CrewColour");
                    // Only these four are required. _refresh is invoked only if present, and a
                    // missing block field makes TurfHeld's catch return false.
                    _turf = _blocks != null && _state != null && _sName != null && _sColour != null ? 1 : 0;
                    CartelCore.Log.Msg(_turf == 1
                        ? "Turf Wars found: your cartel and your Turf Wars crew are one outfit (same name and colours), and blocks you hold count as protected turf."
                        : "Turf Wars found, but this version can't be linked to.");
                    // Only the first assembly carrying the type is used.
                    break;
                }
            }
            catch (Exception ex) { _turf = 0; CartelCore.Log.Warning("Turf Wars link: " + ex.Message); }
            return _turf == 1;
        }
    }

    /// <summary>Does Turf Wars have a block of yours in this region?</summary>
    public static bool TurfHeld(int region)
    {
        if (!TurfWars) return false;
        try
        {
            if (_blocks!.GetValue(null) is not IList list) return false;
            foreach (var entry in list)
            {
                // An owner of 0 counts as yours. Convert accepts an enum or an int.
                if (entry != null && (int)_bRegion!.GetValue(entry)! == region && Convert.ToInt32(_bOwner!.GetValue(entry)) == 0) return true;
            }
        }
        catch { }
        return false;
    }

    public static string? TurfName()
    {
        if (!TurfWars) return null;
        try
        {
            var st = _state!.GetValue(null);
            return st == null ? null : _sName!.GetValue(st) as string;
        }
        catch { return null; }
    }

    public static int TurfColour()
    {
        if (!TurfWars) return -1;
        try
        {
            var st = _state!.GetValue(null);
            // Gives -1 when there is no state or the read fails.
            return st == null ? -1 : (int)_sColour!.GetValue(st)!;
        }
        catch { return -1; }
    }

    // Turf's palette is eight; the first eight of ours line up with it.
    private static int ToTurf(int ours) => ours < 8 ? ours : NearestTurfColour(ours);

    // Any colour past the eight lands on the nearest of them.
    private static int NearestTurfColour(int ours)
    {
        // Squared RGB distance, with ties going to the lower index. Comparing (0.9,0.1,0.1) with
        // (1,0,0) gives 0.03.
        var colour = Cartel.Palette[ours].Item2;
        int best = 0;
        float d = float.MaxValue;
        for (int i = 0; i < 8; i++)
        {
            var p = Cartel.Palette[i].Item2;
            var dd = (p.r - colour.r) * (p.r - colour.r) + (p.g - colour.g) * (p.g - colour.g)
                   + (p.b - colour.b) * (p.b - colour.b);
            if (dd < d) { d = dd; best = i; }
        }
        return best;
    }

    /// <summary>Push the cartel's name and colour to Turf Wars.</summary>
    public static void PushLookToTurfWars()
    {
        // Host only: a client's state is relayed from the host.
        if (!TurfWars || FortifyApi.IsGuest || !Cartel.S.Founded) return;
        try
        {
            var st = _state!.GetValue(null);
            if (st == null) return;

            // Synced values are recorded only after the writes succeed, so a failed push is
            // retried on the next poll.
            _sName!.SetValue(st, Cartel.S.Name);
            _sColour!.SetValue(st, ToTurf(Cartel.S.Primary));
            _refresh?.Invoke(null, null);
            _syncedName = Cartel.S.Name;
            _syncedColour = ToTurf(Cartel.S.Primary);
        }
        catch (Exception ex) { CartelCore.Log.Warning("Turf Wars link: " + ex.Message); }
    }

    /// <summary>Keeps the cartel and the Turf Wars crew in step. Polled every few
    /// seconds rather than watched.</summary>
    public static void Update()
    {
        // Unscaled time keeps the three-second poll steady when the game is paused or slowed.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 3f;
        if (!TurfWars || FortifyApi.IsGuest || !FortifyApi.DataReady || !Cartel.S.Founded) return;

        var turfName = TurfName();
        var turfColour = TurfColour();
        var ourName = Cartel.S.Name;
        var ourColour = ToTurf(Cartel.S.Primary);
        // Already matching, so only the record is updated.
        if (turfName == ourName && turfColour == ourColour)
        {
            _syncedName = ourName;
            _syncedColour = ourColour;
            return;
        }
        // True when our side changed since the last sync. Our look then wins; otherwise the crew's
        // change is adopted.
        bool ours = _syncedName != ourName || _syncedColour != ourColour;
        // _syncedColour -2 means nothing has been synced since the load: our look
        // is pushed over the crew's.
        if (_syncedColour == -2 || ours)
        {
            PushLookToTurfWars();
            return;
        }
        // A blank crew name is never taken, and a taken name is trimmed.
        if (!string.IsNullOrWhiteSpace(turfName)) Cartel.S.Name = turfName!.Trim();
        // Only a colour inside the shared eight is adopted.
        if (turfColour is >= 0 and < 8 && turfColour != ourColour) Cartel.S.Primary = turfColour;
        _syncedName = Cartel.S.Name;
        // Stored in Turf Wars terms so the check above matches on the next poll.
        _syncedColour = ToTurf(Cartel.S.Primary);
        // Nothing taken (a blank name, an unreadable colour): the look is unchanged.
        if (_syncedName == ourName && _syncedColour == ourColour) return;
        Cartel.LookVersion++;   // the look changed
        Cartel.Note($"Took the Turf Wars crew's look: {Cartel.S.Name}, {Cartel.Palette[Cartel.S.Primary].Item1}.");
    }

    public static void Reset()
    {
        // The next Update pushes our look over the crew's.
        _syncedName = null;
        _syncedColour = -2;
    }
}
