/*
 * Builds and dresses a goon NPC from its roster record, with Slot selecting both the record and
 * its holding position. The prefab step sets identity, spawn point, default clothing and a
 * walk-to-holding schedule. On creation the NPC registers with Crew, gets a full look built
 * without applying it, and has its schedule disabled. Dress wipes the appearance's cached layer
 * lists by reflection, rebuilds every layer from the record plus the passed colours, calls
 * Looks.Rename, and can push the result onto the live avatar through the private ApplyToAvatar.
 */
using System.Reflection;
using HarmonyLib;
using S1API.Entities;
using S1API.Entities.Appearances;
using S1API.Entities.Appearances.AccessoryFields;
using S1API.Entities.Appearances.BodyLayerFields;
using S1API.Entities.Appearances.CustomizationFields;
using S1API.Entities.Appearances.FaceLayerFields;
using S1API.Entities.Schedule;
using UnityEngine;
using NPC = Il2CppScheduleOne.NPCs.NPC;

namespace CartelRising;

/// <summary>Goon NPC. The roster defines the look; this makes it.
/// Items go on the avatar's own layers, each with its own colour.</summary>
public abstract class GoonNpc : S1API.Entities.NPC
{
    internal abstract int Slot { get; }
    public override bool IsPhysical => true;
    internal Recruit R => Roster.All[Slot];
    /// <summary>
    /// Each slot steps 0.8 along x from 56, so slot 3 waits at x 58.4, y 0.8, z 33.5.
    /// </summary>
    internal Vector3 Holding => new(56f + (Slot * 0.8f), 0.8f, 33.5f);
    /// <summary>
    /// Yields null instead of throwing when the game object is gone or the component lookup fails.
    /// </summary>
    internal NPC? Native { get { try { return gameObject != null ? gameObject.GetComponent<NPC>() : null; } catch { return null; } } }

    /// <summary>
    /// Either reflected member can be null if the private name is absent; Dress then skips the
    /// cache wipe or the apply step rather than failing.
    /// </summary>
    static readonly FieldInfo? SettingsField = AccessTools.Field(typeof(NPCAppearance), "_customAvatarSettings");
    static readonly MethodInfo? ApplyMethod = AccessTools.Method(typeof(NPCAppearance), "ApplyToAvatar");

    protected override void ConfigurePrefab(NPCPrefabBuilder builder)
    {
        var r = R;
        builder
            .WithIdentity(id: r.Id, firstName: r.First, lastName: r.Last)
            .WithSpawnPosition(Holding)
            .WithAppearanceDefaults(av =>
            {
                // Gender is 1 for a female recruit and 0 otherwise.
                av.Gender = r.Female ? 1f : 0f;
                av.Height = r.Height;
                av.Weight = r.Weight;
                av.SkinColor = r.Skin;
                av.HairPath = r.Hair;
                av.HairColor = r.HairColor;
                av.WithFaceLayer<Face>(r.Face, Color.black)
                    .WithBodyLayer<Shirts>(r.Top, new Color(0.2f, 0.2f, 0.22f))
                    .WithBodyLayer<Pants>("Avatar/Layers/Bottom/CargoPants", new Color(0.09f, 0.09f, 0.10f))
                    .WithAccessoryLayer<Feet>("Avatar/Accessories/Feet/CombatBoots/CombatBoots", new Color(0.10f, 0.08f, 0.07f));
            })
            .WithSchedule(plan => plan.WalkTo(Holding, 700, true));
    }

    protected override void OnCreated()
    {
        base.OnCreated();
        Crew.Register(this);
        // Dressed with no vest and apply false, so the look is built but not pushed; a failure
        // while disabling the schedule is ignored.
        Dress(new Color(0.2f, 0.2f, 0.22f), new Color(0.1f, 0.1f, 0.1f), false, false);
        try { Schedule.Disable(); } catch { }
    }

    /// <summary>Full look: base, hair, face, top, jacket, hat, neck, pants.</summary>
    internal void Dress(Color primary, Color secondary, bool vest, bool apply = true)
    {
        // Read outside the try so the catch can name the recruit in its warning.
        var r = R;
        try
        {
            var appearance = Appearance;
            if (appearance == null) return;

            // NPCAppearance caches its own pending settings and re-applies them once
            // the avatar exists. Wipe that cache first so we apply to an empty slate.
            var cached = SettingsField?.GetValue(appearance) as Il2CppScheduleOne.AvatarFramework.AvatarSettings;
            if (cached is not null)
            {
                try
                {
                    cached.FaceLayerSettings?.Clear();
                    cached.BodyLayerSettings?.Clear();
                    cached.AccessorySettings?.Clear();
                }
                catch { }
            }

            // The recorded top colour wins over the one passed in.
            if (r.TopColor.HasValue) primary = r.TopColor.Value;

            var builder = appearance.Set<HairStyle>(r.Hair)
                .Set<HairColor>(r.HairColor)
                .Set<SkinColor>((Color)r.Skin)
                .Set<Height>(r.Height)
                .Set<Weight>(r.Weight)
                .WithFaceLayer<Face>(r.Face, Color.black);

            // A beard is drawn in the recruit's hair colour.
            if (!string.IsNullOrEmpty(r.Beard))
                builder = builder.WithFaceLayer<FacialHair>(r.Beard, r.HairColor);

            // An empty pants path falls back to cargo pants. When vest is true the chest slot gets
            // the vest and any jacket is skipped; a 0.1 grey secondary lerped 35% toward 0.15
            // gives 0.1175.
            builder = builder
                .WithBodyLayer<Shirts>(r.Top, primary)
                .WithBodyLayer<Pants>(string.IsNullOrEmpty(r.Pants) ? "Avatar/Layers/Bottom/CargoPants" : r.Pants, new Color(0.09f, 0.09f, 0.10f))
                .WithAccessoryLayer<Feet>("Avatar/Accessories/Feet/CombatBoots/CombatBoots", new Color(0.10f, 0.08f, 0.07f));

            // The engine's own vest asset, in the crew colour moved part of the way
            // towards dark grey.
            if (vest)
                builder = builder.WithAccessoryLayer<Chest>(
                    "Avatar/Accessories/Chest/BulletProofVest/BulletProofVest",
                    Color.Lerp(secondary, new Color(0.15f, 0.15f, 0.15f), 0.35f));
            else if (!string.IsNullOrEmpty(r.Jacket))
                builder = builder.WithAccessoryLayer<Chest>(r.Jacket, secondary);

            // Hat and glasses are both added as Head accessories, the hat in the secondary colour.
            if (!string.IsNullOrEmpty(r.Hat)) builder = builder.WithAccessoryLayer<Head>(r.Hat, secondary);
            // Sunglasses are black.
            if (!string.IsNullOrEmpty(r.Glasses)) builder = builder.WithAccessoryLayer<Head>(r.Glasses, new Color(0.05f, 0.05f, 0.05f));
            // The neck item uses a fixed colour whatever the crew colours are.
            if (!string.IsNullOrEmpty(r.Neck)) builder = builder.WithAccessoryLayer<Neck>(r.Neck, new Color(0.85f, 0.65f, 0.25f));

            // Layers are committed before renaming; any exception in the whole sequence only logs
            // a warning with the recruit's first name.
            builder.Build();
            Looks.Rename(Slot);

            // apply:false leaves the look built but not pushed onto the live avatar.
            if (apply)
            {
                // Applied only when the native NPC, its avatar and the reflected method all exist;
                // otherwise the step is silently skipped.
                var np = Native;
                if (np != null && np.Avatar != null && ApplyMethod != null)
                    ApplyMethod.Invoke(appearance, new object[] { np.Avatar });
            }
        }
        catch (System.Exception ex) { CartelCore.Log.Warning($"{r.First}'s clothes: {ex.Message}"); }
    }
}
