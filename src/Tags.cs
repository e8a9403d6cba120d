using System.Collections.Generic;
using FybCommon;
using HarmonyLib;
using UnityEngine;

namespace CartelRising;

/// <summary>
/// Turf is painted on. A goon sprays the cartel's logo on the nearest wall around him. Tags are kept
/// on the cartel save and put back up once the save has loaded; past Max, the oldest goes.
/// </summary>
internal static class Tags
{
    private const int Max = 12;
    private static readonly List<GameObject> Live = new();
    private static Material _mat;
    private static int _look = -1;
    private static bool _restored;

    private static Material Mat()
    {
        // The material is rebuilt only when the look version changes.
        if (_mat != null && _look == Cartel.LookVersion) return _mat;
        var old = _mat;
        // The seed is the name length times 7 plus the colour index: 6 letters and index 2 give
        // 44.
        _mat = Art.TexturedMaterial("cr_tag", Art.Tag(512, 192, Cartel.Name.Length * 7 + Cartel.PrimaryIndex), 0.05f, true);
        _look = Cartel.LookVersion;
        // Tags already painted change too, not just the ones sprayed tomorrow.
        foreach (var o in Live)
        {
            var r = o != null ? o.GetComponent<Renderer>() : null;
            if (r != null) r.sharedMaterial = _mat;
        }
        if (old != null)
            try
            {
                // Free the old material and its texture so a logo change doesn't leak them.
                var t = old.mainTexture;
                // The old material is destroyed only after every live tag has moved to the new
                // one.
                Object.Destroy(old);
                if (t != null) Object.Destroy(t);
            }
            catch { }
        return _mat;
    }

    /// <summary> Put every remembered tag back up, once, when the save arrives. </summary>
    public static void Update()
    {
        if (!_restored && FortifyApi.DataReady && Cartel.Founded)
        {
            // This is set before the tags are placed, so a restore runs once per save even if a
            // placement throws.
            _restored = true;
            foreach (var t in Cartel.S.Tags)
                Put(new Vector3(t.P[0], t.P[1], t.P[2]), new Vector3(t.N[0], t.N[1], t.N[2]));
        }
        // A logo change put in Options reaches the walls already up, not just the ones sprayed after it.
        if (_look != Cartel.LookVersion && Live.Count > 0) Mat();
    }

    /// <summary> A goon sprays a logo on the nearest wall around him, if there is one near enough. </summary>
    public static void Spray(Vector3 site, int region)
    {
        if (!Cartel.S.Founded) return;

        // Look all around for the nearest wall; a person is never one.
        var origin = site + Vector3.up * 1.7f;
        RaycastHit best = default;
        bool hit = false;
        float bestD = float.MaxValue;
        // 16 rays 22.5 degrees apart cover the full circle, each reaching 14 m, starting 1.7 m
        // above the site.
        for (int i = 0; i < 16; i++)
        {
            var dir = Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward;
            if (!Physics.Raycast(origin, dir, out var h, 14f, ~0, QueryTriggerInteraction.Ignore)) continue;
            if (Mathf.Abs(h.normal.y) > 0.25f) continue;           // a floor or a roof takes no tag
            // Anything with a rigidbody, or any NPC, takes no tag.
            if (h.collider.attachedRigidbody != null) continue;
            if (h.collider.GetComponentInParent<Il2CppScheduleOne.NPCs.NPC>() != null) continue;
            if (h.distance < bestD) { bestD = h.distance; best = h; hit = true; }
        }
        if (!hit) return;

        foreach (var t in Cartel.S.Tags)
        {
            var o = new Vector3(t.P[0], t.P[1], t.P[2]) - best.point;
            // No new tag goes up within 6 m of an existing one.
            if (o.sqrMagnitude < 6f * 6f) return;      // another tag covers this one already
        }

        // The tag sits 3 cm off the wall, so it doesn't flicker into the surface.
        var p = best.point + best.normal * 0.03f;
        Cartel.S.Tags.Add(new TagSave { P = new[] { p.x, p.y, p.z }, N = new[] { best.normal.x, best.normal.y, best.normal.z }, Region = region });
        // Live and Tags are trimmed together, which relies on both lists holding the tags in the
        // same order.
        while (Cartel.S.Tags.Count > Max)
        {
            Cartel.S.Tags.RemoveAt(0);
            if (Live.Count > 0) { if (Live[0] != null) Object.Destroy(Live[0]); Live.RemoveAt(0); }
        }
        Put(p, best.normal);
    }

    private static void Put(Vector3 p, Vector3 n)
    {
        var g = GameObject.CreatePrimitive(PrimitiveType.Quad);
        g.name = "CR_Tag";
        var col = g.GetComponent<Collider>();
        // With no collider, the quad never blocks movement or later spray rays.
        if (col != null) Object.Destroy(col);
        g.transform.position = p;
        g.transform.rotation = Quaternion.LookRotation(-n, Vector3.up);   // art paints on +Z
        // 2.6 by 0.975 is the 512 by 192 texture's ratio of 8 to 3.
        g.transform.localScale = new Vector3(2.6f, 0.975f, 1f);
        var r = g.GetComponent<Renderer>();
        r.sharedMaterial = Mat();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        Live.Add(g);
    }

    public static void Reset()
    {
        foreach (var o in Live) if (o != null) Object.Destroy(o);
        Live.Clear();
        _restored = false;
    }
}
