using System.Collections.Generic;
using System.Text.Json;
using FybCommon;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WoodKit;

/// <summary>The kit's items standing in the world, kept in the save's data.</summary>
public static class Placement
{
    public sealed class Placed
    {
        public GameObject Go;
        public ItemSpec Spec;
        internal float Turn;
    }

    private sealed class Record { public string Id { get; set; } public float[] P { get; set; } public float Turn { get; set; } }

    private static readonly List<Placed> Items = new();
    public static IReadOnlyList<Placed> All => Items;
    /// <summary>Moves whenever something is placed, picked up or rebuilt.</summary>
    public static int Version { get; private set; }
    private static string DataKey => Host.Prefix + "placed";

    private static Placed Spawn(ItemSpec spec, Vector3 at, float turn)
    {
        var go = Object.Instantiate(spec.Template);
        go.name = spec.Id;
        go.transform.position = at;
        go.transform.rotation = Quaternion.Euler(0f, turn, 0f);
        go.SetActive(true);
        var p = new Placed { Go = go, Spec = spec, Turn = turn };
        Items.Add(p);
        Version++;
        Kit.RaiseCreated(p);
        return p;
    }

    /// <summary>The held item goes down at the point, lifted to sit right, and leaves the inventory.</summary>
    internal static void PlaceHeld(ItemSpec spec, Vector3 point, float turn)
    {
        var slot = PlayerSingleton<PlayerInventory>.Instance?.EquippedSlot;
        if (slot?.ItemInstance == null) return;
        slot.ChangeQuantity(-1);
        Spawn(spec, point + Vector3.up * spec.FitLift, turn);
    }

    internal static void PickUp(Placed p)
    {
        Items.Remove(p);
        Version++;
        Object.Destroy(p.Go);
        Give(p.Spec, 1);
    }

    /// <summary>The placed item a collider belongs to, or null.</summary>
    internal static Placed Of(Collider c)
    {
        for (var t = c != null ? c.transform : null; t != null; t = t.parent)
            foreach (var p in Items) if (p.Go != null && p.Go.transform == t) return p;
        return null;
    }

    /// <summary>The game's property at a point, within metres; null when there is none there.</summary>
    public static Il2CppScheduleOne.Property.Property PropertyAt(Vector3 point, float within)
    {
        Il2CppScheduleOne.Property.Property best = null;
        float bd = within;
        foreach (var pr in Il2CppScheduleOne.Property.Property.Properties)
        {
            if (pr == null) continue;
            float d = Vector3.Distance(pr.transform.position, point);
            if (d <= bd) { bd = d; best = pr; }
        }
        return best;
    }

    /// <summary>A few of each kit item into the pockets.</summary>
    public static void DevGive() { foreach (var s in Catalog.All) Give(s, 3); }

    private static void Give(ItemSpec spec, int n)
    {
        var def = Registry.GetItem(spec.Id);
        if (def != null) PlayerSingleton<PlayerInventory>.Instance?.AddItemToInventory(new ItemInstance(def, n));
    }

    internal static void Store()
    {
        var list = new List<Record>();
        foreach (var p in Items)
        {
            if (p.Go == null) continue;
            var at = p.Go.transform.position;
            list.Add(new Record { Id = p.Spec.Id, P = new[] { at.x, at.y, at.z }, Turn = p.Turn });
        }
        FortifyApi.SetData(DataKey, JsonSerializer.Serialize(list));
    }

    /// <summary>Puts the save's items back up; each is announced through Created as it comes.</summary>
    internal static void Rebuild()
    {
        Clear();
        var raw = FortifyApi.GetData(DataKey);
        if (string.IsNullOrEmpty(raw)) return;
        List<Record> list;
        try { list = JsonSerializer.Deserialize<List<Record>>(raw); }
        catch (JsonException e) { Host.Log?.Warning("Couldn't read the placed items (" + e.Message + ")."); return; }
        foreach (var r in list ?? new())
        {
            var spec = Catalog.Get(r.Id);
            if (spec != null && r.P is { Length: >= 3 }) Spawn(spec, new Vector3(r.P[0], r.P[1], r.P[2]), r.Turn);
        }
    }

    internal static void Clear()
    {
        foreach (var p in Items) if (p.Go != null) Object.Destroy(p.Go);
        Items.Clear();
        Version++;
    }
}
