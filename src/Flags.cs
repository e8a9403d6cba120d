using System;
using System.Collections.Generic;
using System.Linq;
using FybCommon;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using WoodKit;
using Placed = WoodKit.Placement.Placed;

namespace CartelRising;

/// <summary>
/// The cartel flag: a pole with a banner, placed on the ground like any other item.
/// <para>
/// The first one planted is the HQ. Plant more and put a goon on guard at each (the cartel book).
/// </para>
/// <para>
/// The banner is a child named "Cloth". Each copy gets its own flapping mesh, and every flag
/// shares one banner material, so changing the cartel's look repaints every flag in the world.
/// </para>
/// </summary>
internal static class Flags
{
    public const string FlagId = "cr_flag";
    /// <summary>
    /// The banner is 1.7 m wide and 1.05 m tall, and its top edge sits 3.55 m above the flag's
    /// root, so it hangs from 3.55 m down to 2.5 m.
    /// </summary>
    private const float ClothW = 1.7f, ClothH = 1.05f, ClothTop = 3.55f;
    /// <summary>
    /// These are quads across and down the banner: 17 x 10 = 170 vertices per face, 340 for both
    /// faces.
    /// </summary>
    private const int Nx = 16, Ny = 9;
    private static Material _cloth;
    private static int _clothLook = -1;

    // Hq / Near are asked for often, so the flag list is cached per frame.
    private static readonly List<Placed> _all = new List<Placed>();
    /// <summary>
    /// Both start at -1 so the first read always rebuilds the list.
    /// </summary>
    private static int _allVersion = -1, _allFrame = -1;
    public static List<Placed> All
    {
        get
        {
            // Rebuilt once per frame, or sooner when the placement version changes.
            if (_allFrame == Time.frameCount && _allVersion == Placement.Version) return _all;
            _allFrame = Time.frameCount;
            _allVersion = Placement.Version;
            _all.Clear();
            foreach (var p in Placement.All)
                if (p?.Go != null && p.Spec != null && p.Spec.Id == FlagId) _all.Add(p);
            return _all;
        }
    }

    // The HQ is the flag at the saved HQ spot; failing that, the first flag in the list,
    // which then becomes the saved HQ (not on guests).
    public static Placed Hq
    {
        get
        {
            var all = All;
            if (all.Count == 0) return null;
            // Your flag, wherever you planted it; otherwise the original.
            var own = Near(Cartel.S.Hq, 5f);
            if (own != null) return own;
            var first = all[0];
            // Only the host writes the save; a guest just gets the first flag back.
            if (!FortifyApi.IsGuest) Cartel.S.Hq = Key(first);
            return first;
        }
    }

    /// <summary>Where a flag lives, as a key: its x and z position.</summary>
    public static float[] Key(Placed p)
    {
        var t = p.Go.transform.position;
        return new[] { t.x, t.z };
    }

    /// <summary>The flag nearest a spot, within metres; null when there isn't one there.</summary>
    public static Placed Near(float[] at, float within)
    {
        if (at == null || at.Length < 2) return null;
        // Distances are compared squared to avoid a square root: within 5 m gives a limit of 25.
        Placed best = null; var bd = within * within;
        foreach (var p in All)
        {
            var t = p.Go.transform.position;
            // Height is ignored, because the key holds only x and z.
            float d = (t.x - at[0]) * (t.x - at[0]) + (t.z - at[1]) * (t.z - at[1]);
            // With "<=", a later flag at the same distance replaces an earlier one.
            if (d <= bd) { bd = d; best = p; }
        }
        return best;
    }

    /// <summary>Where a flag is, for on-screen messages.</summary>
    public static string Where(Placed p)
    {
        if (p?.Go == null) return "nowhere";
        var at = p.Go.transform.position;

        // A flag planted on a property says so; otherwise the region name.
        try { var pr = Placement.PropertyAt(at, 25f); if (!string.IsNullOrEmpty(pr?.PropertyName)) return pr.PropertyName; } catch { }

        return Streets.RegionName(Streets.RegionOf(at));
    }

    /// <summary>
    /// Where a goon stands guard: a spot on a ring around the flag. Each slot gets a different
    /// bearing and alternating radius, so several goons fan out around the flag rather than stacking.
    /// </summary>
    public static Vector3 StandSpot(Placed flag, int slot)
    {
        var t = flag.Go.transform;
        // Slots 0 to 7 give -84 to +84 degrees, symmetric about forward. Even slots stand 3.2 m
        // out and odd slots 4.3 m out.
        float ang = (slot - 3.5f) * 24f;                       // 24 degrees apart, centred on the flag's forward
        var dir = Quaternion.Euler(0f, ang, 0f) * t.forward;
        var p = t.position + dir * (3.2f + (slot % 2) * 1.1f);
        // The spot is snapped onto walkable ground within 2.5 m.
        World.NavPoint(p, 2.5f, out p);
        return p;
    }

    public static ItemSpec Spec() => new()
    {
        Id = FlagId,
        Name = "Cartel Flag",
        Kind = PlaceKind.Ground,
        Price = 400f,
        RotateStep = 45f,
        IconColor = new Color(0.95f, 0.72f, 0.18f),
        BuildModel = Model,
        // A touch of lift so the pole's foot sits on the surface.
        FitLift = 0.2f,
        Description = "A flag pole with your cartel's banner: your name, your colours, your emblem. The first one you plant is your HQ, where your goons hang out. Plant more and put goons on guard there. Press E on it to open the cartel book.",
    };

    private static GameObject Model()
    {
        var root = new GameObject("CR_Flag");
        try
        {
            var pole = GltfLoader.LoadEmbedded("CR_FlagPole.glb", root.transform);
            pole.name = "Pole";
            // The colour fix applies only to the loaded model. The plain fallback pole uses its
            // own materials.
            Fix(root);
        }
        catch (Exception ex)
        {
            CartelCore.Log.Warning($"Flag model: {ex.Message} (using a plain pole).");
            var m = FybCommon.FortifyApi.Mat("cr_pole", new Color(0.22f, 0.22f, 0.24f), 0.7f, 0.5f);
            FybCommon.FortifyApi.Part(root.transform, PrimitiveType.Cylinder, new Vector3(0, 2.1f, 0), new Vector3(0.07f, 2.1f, 0.07f), m);
            FybCommon.FortifyApi.Part(root.transform, PrimitiveType.Cylinder, new Vector3(0, 0.05f, 0), new Vector3(0.6f, 0.05f, 0.6f), FybCommon.FortifyApi.Mat("cr_base", new Color(0.3f, 0.3f, 0.3f)));
        }

        // The banner, hanging off the pole: a 16x9 grid so the wind has something to move.
        var cloth = new GameObject("Cloth");
        cloth.transform.SetParent(root.transform, false);
        cloth.transform.localPosition = new Vector3(0.05f, ClothTop, 0);
        cloth.AddComponent<MeshFilter>().sharedMesh = ClothMesh();
        cloth.AddComponent<MeshRenderer>().sharedMaterial = ClothMaterial();

        // One clickable for the whole flag: without it a click on these thin meshes lands
        // on nothing.
        var hit = new GameObject("Hit");
        hit.transform.SetParent(root.transform, false);
        var col = hit.AddComponent<BoxCollider>();
        // The box runs from y 0 to 3.2 and x -0.15 to 0.95, covering the pole and most of the
        // banner.
        col.center = new Vector3(0.4f, 1.6f, 0);
        col.size = new Vector3(1.1f, 3.2f, 0.4f);

        return root;
    }

    /// <summary>
    /// Converts the loaded model's colours (base and, where enabled, emission) to gamma space.
    /// </summary>
    private static void Fix(GameObject root)
    {
        foreach (var r in root.GetComponentsInChildren<Renderer>(true))
        {
            var mats = r.sharedMaterials;
            for (int j = 0; j < mats.Length; j++)
            {
                var m = mats[j];
                if (m == null) continue;
                // This converts every time it runs, so it must run only once per freshly loaded
                // model.
                Color c = m.color.gamma;
                m.color = c;
                if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
                if (m.HasProperty("_EmissionColor") && m.IsKeywordEnabled("_EMISSION")) m.SetColor("_EmissionColor", m.GetColor("_EmissionColor").gamma);
            }
        }
    }

    private static Mesh ClothMesh()
    {
        var m = new Mesh { name = "CR_Cloth" };
        // Each face is a full grid. The two faces sit 0.004 m either side of z = 0 and have
        // opposite winding, so the banner shows from both sides.
        int cap = (Nx + 1) * (Ny + 1);
        var verts = new Vector3[cap * 2];
        var uvs = new Vector2[cap * 2];
        for (int side = 0; side < 2; side++)
            for (int j = 0; j <= Ny; j++)
                for (int i = 0; i <= Nx; i++)
                {
                    // For example, side 1, row 1, column 2 gives 170 + 17 + 2 = 189.
                    int k = side * cap + j * (Nx + 1) + i;
                    float u = i / (float)Nx, v = j / (float)Ny;
                    // y runs from -1.05 at v = 0 up to 0 at v = 1, so the banner hangs below
                    // ClothTop.
                    verts[k] = new Vector3(u * ClothW, -ClothH + v * ClothH, side == 0 ? -0.004f : 0.004f);
                    // The back face mirrors u so the banner reads the right way round from behind.
                    uvs[k] = new Vector2(side == 0 ? u : 1f - u, v);
                }
        var tris = new List<int>();
        for (int side = 0; side < 2; side++)
            for (int j = 0; j < Ny; j++)
                for (int i = 0; i < Nx; i++)
                {
                    int a = side * cap + j * (Nx + 1) + i, b = a + 1, c = a + Nx + 1, d = c + 1;
                    if (side == 0) { tris.Add(a); tris.Add(c); tris.Add(b); tris.Add(b); tris.Add(c); tris.Add(d); }
                    else { tris.Add(a); tris.Add(b); tris.Add(c); tris.Add(b); tris.Add(d); tris.Add(c); }
                }
        m.vertices = verts; m.uv = uvs; m.triangles = tris.ToArray();
        m.RecalculateNormals(); m.RecalculateBounds();
        // This keeps the template mesh from being unloaded while no flag in the scene uses it.
        m.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return m;
    }

    private static Material ClothMaterial()
    {
        // A new material is built only when the cartel's look version changes.
        if (_cloth != null && _clothLook == Cartel.LookVersion) return _cloth;
        var tex = Art.Banner(512, 320);
        var old = _cloth; _cloth = Art.TexturedMaterial("cr_banner", tex, 0.15f);
        _clothLook = Cartel.LookVersion;
        // The replaced material and its texture are destroyed. Update reassigns the new material
        // to every flag when the version changes.
        if (old != null) { try { var t = old.mainTexture; UnityEngine.Object.Destroy(old); if (t != null) UnityEngine.Object.Destroy(t); } catch { } }
        return _cloth;
    }

    public static void Created(Placed p)
    {
        if (p?.Spec?.Id != FlagId || p.Go == null) return;
        // Wiring happens on guests too, so every client's flags wave.
        Wire(p);

        // Guests don't pick the HQ, and nothing is decided before the save data is ready.
        if (FortifyApi.IsGuest || !FortifyApi.DataReady) return;

        var hq = Near(Cartel.S.Hq, 5f);
        // The new flag becomes the HQ if it is the only flag, if no HQ is saved, or if no flag
        // stands within 5 m of the saved spot.
        if (All.Count == 1 || Cartel.S.Hq == null || hq == null)
        {
            Cartel.S.Hq = Key(p);
            if (Cartel.S.Founded) FortifyApi.Notify(Cartel.Name, $"Flag planted. This is your HQ now ({Where(p)}).");
            else FortifyApi.Notify("Cartel Rising", "Flag planted. Open the Cartel app on your phone to name your cartel and pick its colours.");
        }
        else if (Cartel.S.Founded)
        {
            FortifyApi.Notify(Cartel.Name, $"Flag planted at {Where(p)}. Put a goon on guard there from the cartel book.");
        }
    }

    private static readonly Dictionary<IntPtr, Live> Lives = new();

    private sealed class Live
    {
        public Mesh Mesh;
        public Vector3[] Base;
        public Vector3[] Work;
        public MeshRenderer R;
        public float Phase;
    }

    /// <summary>
    /// Each flag gets its own copy of its banner's mesh, moved every frame for the cloth. Keyed
    /// by the flag object's native pointer.
    /// </summary>
    private static Live Wire(Placed p)
    {
        var ptr = p.Go.Pointer;
        // A cached entry is reused unless its mesh has been destroyed.
        if (Lives.TryGetValue(ptr, out var live) && live.Mesh != null) return live;
        var c = p.Go.transform.Find("Cloth");
        if (c == null) return null;
        var mf = c.GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null) return null;
        // A per-flag copy is needed because moving vertices on the shared mesh would move every
        // flag, and the template, together.
        var mesh = mf.sharedMesh = UnityEngine.Object.Instantiate(mf.sharedMesh);
        live = new Live
        {
            Mesh = mesh,
            Base = mesh.vertices.ToArray(),
            R = c.GetComponent<MeshRenderer>(),
            Phase = UnityEngine.Random.Range(0f, 6f),
        };
        // Base is never written. Each frame's shape is rebuilt from it into Work.
        live.Work = (Vector3[])live.Base.Clone();
        if (live.R != null) live.R.sharedMaterial = ClothMaterial();
        Lives[ptr] = live;
        return live;
    }

    // Only flags within 55 m of the player flap.
    private static int _paintedLook = -1;
    private static int _wiredVersion = -1;
    public static void Update()
    {
        // A flag picked up or cleared away has its mesh copy destroyed and its entry dropped.
        if (_wiredVersion != Placement.Version)
        {
            _wiredVersion = Placement.Version;
            foreach (var ptr in Lives.Keys.Where(k => !All.Exists(p => p.Go.Pointer == k)).ToList())
            { UnityEngine.Object.Destroy(Lives[ptr].Mesh); Lives.Remove(ptr); }
        }
        // Repaint every flag when the colours or the insignia change: they all hang on one material.
        if (Cartel.LookVersion != _paintedLook)
        {
            _paintedLook = Cartel.LookVersion;
            var mat = ClothMaterial();
            foreach (var p in All)                                       // the flags in the world
            {
                var l = Wire(p);
                if (l?.R != null) l.R.sharedMaterial = mat;
            }
            try { var t = Catalog.Get(FlagId)?.Template?.transform.Find("Cloth")?.GetComponent<MeshRenderer>(); if (t != null) t.sharedMaterial = mat; } catch { }   // and anything you carry or place next
        }

        var pl = Player.Local;
        if (pl == null) return;
        var me = pl.transform.position;
        float now = Time.time;
        foreach (var p in All)
        {
            // Flags further than 55 m (3025 squared) keep their last shape.
            if ((p.Go.transform.position - me).sqrMagnitude > 55f * 55f) continue;
            var live = Wire(p);
            if (live?.Mesh == null) continue;

            for (int i = 0; i < live.Base.Length; i++)
            {
                var v = live.Base[i];
                // At the pole "along" is 0, so the wave is 0 there and the hoisted edge stays
                // fixed.
                float along = v.x / ClothW;            // 0 at the pole, 1 at the free edge
                // At the free edge the swing reaches 0.11 + 0.025 = 0.135 m. That shortens x by up
                // to about 0.02 m and drops y by 0.05 m.
                float wave = Mathf.Sin(now * 2.6f + live.Phase - v.x * 3.1f) * 0.11f * along
                           + Mathf.Sin(now * 4.1f + v.y * 2f - v.x * 5f) * 0.025f * along;
                live.Work[i] = new Vector3(
                    v.x - Mathf.Abs(wave) * 0.15f,     // shorten along its tucks
                    v.y - along * along * 0.05f,       // and let the weight drag it
                    v.z + wave);
            }
            live.Mesh.vertices = live.Work;
            // Normals are rebuilt so the lighting follows the folds.
            live.Mesh.RecalculateNormals();
        }
    }

    /// <summary>
    /// Mesh copies are destroyed and dropped from the table. The next Update repaints every flag.
    /// </summary>
    public static void Reset() { foreach (var l in Lives.Values) UnityEngine.Object.Destroy(l.Mesh); Lives.Clear(); _paintedLook = -1; }

    /// <summary>Using a flag opens the cartel book; on a flag that isn't the HQ, the rotate key makes it the HQ.</summary>
    public static bool TryUse(Placed p, RaycastHit hit, out string hint)
    {
        // Reading Hq can also write the saved HQ on the host.
        bool hq = Hq == p;
        const string pickUp = "    [Hold Right Click] Pick up";
        if (!Cartel.Founded)
        {
            // Before there is a cartel to run, the flag can only found one.
            hint = $"Cartel flag    [{Core.ViewKey}] Found your cartel{pickUp}";
            if (InputUtil.Down(Core.ViewKey)) Book.Open();
            // The flag always takes the use action, so nothing else behind it fires.
            return true;
        }
        hint = hq
            ? $"{Cartel.Name} HQ    [{Core.ViewKey}] Cartel book{pickUp}"
            : $"{Cartel.Name} flag    [{Core.ViewKey}] Cartel book    [{Kit.RotateKey}] Make this the HQ{pickUp}";
        if (InputUtil.Down(Core.ViewKey)) Book.Open();
        else if (!hq && !FortifyApi.IsGuest && InputUtil.Down(Kit.RotateKey))
        {
            Cartel.S.Hq = Key(p);
            FortifyApi.Notify(Cartel.Name, $"HQ moved to {Where(p)}.");
            Cartel.Note($"HQ moved to {Where(p)}.");
        }
        return true;
    }
}
