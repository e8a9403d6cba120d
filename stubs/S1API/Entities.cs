// Stand-in for S1API's NPC support: an NPC subclass in a loaded mod is found, its prefab built from
// ConfigurePrefab, spawned as a game NPC and handed OnCreated. Its appearance builder gathers settings and layers
// into a cached AvatarSettings; ApplyToAvatar copies that cache onto the body, where it can be read back.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.AvatarFramework;
using Il2CppScheduleOne.NPCs;
using S1API.Entities.Appearances;
using S1API.Entities.Schedule;
using UnityEngine;

namespace S1API.Entities.Interfaces
{
    /// <summary>
    /// SpawnAll clears the static All list, then creates an instance of each NPC subclass from the
    /// registered mods and skips it unless IsPhysical returns true. ConfigurePrefab fills a
    /// builder, the game NPC is created from its identity and spawn point, and the default look is
    /// applied. OnCreated runs last, so Appearance and Schedule are already set inside it.
    /// NPCAppearance keeps a copy of the defaults, and Set and the layer methods write into a
    /// pending object seeded with only the cached scalar values. Build then replaces the scalars
    /// and appends the layers before clearing the pending object. Set ignores field types it
    /// doesn't name, and layers with an empty path are dropped.
    /// </summary>
    public interface IEntity
    {
        GameObject gameObject { get; }
        Vector3 Position { get; set; }
        float Scale { get; set; }
    }
}

namespace S1API.Entities
{
    public abstract class NPC
    {
        /// <summary>Every mod NPC spawned for the loaded save.</summary>
        public static readonly List<NPC> All = new();
        private Il2CppScheduleOne.NPCs.NPC _native;

        public GameObject gameObject => _native == null ? null : _native.gameObject;
        public Transform Transform => gameObject?.transform;
        public virtual bool IsPhysical => false;
        public string FirstName { get => _native.FirstName; set => _native.FirstName = value; }
        public string LastName { get => _native.LastName; set => _native.LastName = value; }
        public NPCMovement Movement => _native.Movement;
        public bool IsConscious => _native.IsConscious;
        public bool IsDead => _native.Health.IsDead;
        public bool IsVisible => _native.isVisible;
        public void Revive() => _native.Health.Revive();
        public NPCAppearance Appearance { get; private set; }
        public NPCSchedule Schedule { get; private set; }

        protected virtual void ConfigurePrefab(NPCPrefabBuilder builder) { }
        protected virtual void OnCreated() { }

        /// <summary>When a save's scene loads: every physical NPC subclass in the registered mods is built and spawned.</summary>
        public static void SpawnAll()
        {
            All.Clear();
            foreach (var type in PhoneApp.Library.Subclasses<NPC>())
            {
                var npc = (NPC)Activator.CreateInstance(type, true);
                if (!npc.IsPhysical) continue;
                var b = new NPCPrefabBuilder();
                npc.ConfigurePrefab(b);
                npc._native = Il2CppScheduleOne.NPCs.NPC.Create<Il2CppScheduleOne.NPCs.NPC>(b.Id, b.First, b.Last, b.Spawn);
                npc._native.Avatar.ApplySettings(b.Defaults);
                npc.Appearance = new NPCAppearance(npc._native, b.Defaults.Clone());
                npc.Schedule = new NPCSchedule();
                All.Add(npc);
                npc.OnCreated();
            }
        }
    }

    public sealed class NPCPrefabBuilder
    {
        internal string Id, First, Last;
        internal Vector3 Spawn;
        internal readonly AvatarSettings Defaults = new();

        public NPCPrefabBuilder WithIdentity(string id, string firstName, string lastName) { Id = id; First = firstName; Last = lastName; return this; }
        public NPCPrefabBuilder WithSpawnPosition(Vector3 at) { Spawn = at; return this; }
        public NPCPrefabBuilder WithAppearanceDefaults(Action<AvatarSettings> configure) { configure(Defaults); return this; }
        public NPCPrefabBuilder WithSchedule(Action<PrefabScheduleBuilder> configure) { configure(new PrefabScheduleBuilder()); return this; }
    }
}

namespace S1API.Entities.Schedule
{
    public sealed class PrefabScheduleBuilder
    {
        public PrefabScheduleBuilder WalkTo(Vector3 to, int startTime, bool faceDestinationDirection = true) => this;
    }

    public sealed class NPCSchedule
    {
        internal NPCSchedule() { }
        public void Disable() { }
    }
}

namespace S1API.Entities.Appearances
{
    /// <summary>A field of a look, named by its type: customization values, face, body and accessory layers.</summary>
    public abstract class AppearanceField { }

    public static class AvatarSettingsLayers
    {
        public static AvatarSettings WithFaceLayer<T>(this AvatarSettings s, string path, Color color) where T : FaceLayerFields.FaceLayerField => Add<T>(s.FaceLayerSettings, path, color, s);
        public static AvatarSettings WithBodyLayer<T>(this AvatarSettings s, string path, Color color) where T : BodyLayerFields.BodyLayerField => Add<T>(s.BodyLayerSettings, path, color, s);
        public static AvatarSettings WithAccessoryLayer<T>(this AvatarSettings s, string path, Color color) where T : AccessoryFields.AccessoryField => Add<T>(s.AccessorySettings, path, color, s);
        private static AvatarSettings Add<T>(List<LayerSetting> into, string path, Color color, AvatarSettings s)
        {
            if (!string.IsNullOrEmpty(path)) into.Add(new LayerSetting { Slot = typeof(T).Name, Path = path, Color = color });
            return s;
        }
    }

    public sealed class NPCAppearance
    {
        private readonly Il2CppScheduleOne.NPCs.NPC _npc;
        /// <summary>The look as last built; applied to the avatar when asked.</summary>
        private AvatarSettings _customAvatarSettings;
        private AvatarSettings _pending;

        internal NPCAppearance(Il2CppScheduleOne.NPCs.NPC npc, AvatarSettings settings) { _npc = npc; _customAvatarSettings = settings; }

        private AvatarSettings Pending => _pending ??= new AvatarSettings
        {
            Gender = _customAvatarSettings.Gender, Height = _customAvatarSettings.Height, Weight = _customAvatarSettings.Weight,
            SkinColor = _customAvatarSettings.SkinColor, HairColor = _customAvatarSettings.HairColor, HairPath = _customAvatarSettings.HairPath,
        };

        public NPCAppearance Set<T>(object value) where T : CustomizationFields.CustomizationField
        {
            var p = Pending;
            switch (typeof(T).Name)
            {
                case nameof(CustomizationFields.HairStyle): p.HairPath = (string)value; break;
                case nameof(CustomizationFields.HairColor): p.HairColor = (Color)value; break;
                case nameof(CustomizationFields.SkinColor): p.SkinColor = (Color)value; break;
                case nameof(CustomizationFields.Height): p.Height = Convert.ToSingle(value); break;
                case nameof(CustomizationFields.Weight): p.Weight = Convert.ToSingle(value); break;
            }
            return this;
        }

        public NPCAppearance WithFaceLayer<T>(string path, Color color) where T : FaceLayerFields.FaceLayerField { Pending.WithFaceLayer<T>(path, color); return this; }
        public NPCAppearance WithBodyLayer<T>(string path, Color color) where T : BodyLayerFields.BodyLayerField { Pending.WithBodyLayer<T>(path, color); return this; }
        public NPCAppearance WithAccessoryLayer<T>(string path, Color color) where T : AccessoryFields.AccessoryField { Pending.WithAccessoryLayer<T>(path, color); return this; }

        /// <summary>Takes what was set since the last build into the cached look: values replace, layers add on.</summary>
        public NPCAppearance Build()
        {
            if (_pending == null) return this;
            var c = _customAvatarSettings;
            c.Gender = _pending.Gender; c.Height = _pending.Height; c.Weight = _pending.Weight;
            c.SkinColor = _pending.SkinColor; c.HairColor = _pending.HairColor; c.HairPath = _pending.HairPath;
            c.FaceLayerSettings.AddRange(_pending.FaceLayerSettings);
            c.BodyLayerSettings.AddRange(_pending.BodyLayerSettings);
            c.AccessorySettings.AddRange(_pending.AccessorySettings);
            _pending = null;
            return this;
        }

        private void ApplyToAvatar(Avatar avatar) => avatar.ApplySettings(_customAvatarSettings);
    }
}

namespace S1API.Entities.Appearances.CustomizationFields
{
    public abstract class CustomizationField : AppearanceField { }
    public sealed class HairStyle : CustomizationField { }
    public sealed class HairColor : CustomizationField { }
    public sealed class SkinColor : CustomizationField { }
    public sealed class Height : CustomizationField { }
    public sealed class Weight : CustomizationField { }
}

namespace S1API.Entities.Appearances.FaceLayerFields
{
    public abstract class FaceLayerField : AppearanceField { }
    public sealed class Face : FaceLayerField { }
    public sealed class FacialHair : FaceLayerField { }
}

namespace S1API.Entities.Appearances.BodyLayerFields
{
    public abstract class BodyLayerField : AppearanceField { }
    public sealed class Shirts : BodyLayerField { }
    public sealed class Pants : BodyLayerField { }
}

namespace S1API.Entities.Appearances.AccessoryFields
{
    public abstract class AccessoryField : AppearanceField { }
    public sealed class Head : AccessoryField { }
    public sealed class Chest : AccessoryField { }
    public sealed class Neck : AccessoryField { }
    public sealed class Feet : AccessoryField { }
}
