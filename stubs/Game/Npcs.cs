// Stand-in for the game's people (Il2CppScheduleOne.NPCs, AvatarFramework, Combat, Police): data holders with what
// the mod reads and writes. No AI and no combat of their own: a movement walks straight to the destination it was
// given, and nobody is hurt but through the mod's calls or the game stand-in's commands.
using Il2CppFishNet.Object;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne.AvatarFramework;
using Il2CppScheduleOne.AvatarFramework.Equipping;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.NPCs.Relation;
using UnityEngine;

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour, ICombatTargetable
    {
        public string ID, FirstName, LastName;
        public EMapRegion Region;
        public Avatar Avatar;
        public NPCMovement Movement;
        public NPCHealth Health;
        public NPCBehaviour Behaviour;
        public NPCInventory Inventory;
        public NPCRelationData RelationData;
        public bool isVisible = true;
        /// <summary>Whether the game stops drawing this NPC when the player is far off.</summary>
        public bool CullingEnabled = true;
        public string FullName => string.IsNullOrEmpty(LastName) ? FirstName : FirstName + " " + LastName;
        public bool IsConscious => Health != null && !Health.IsDead && !Health.IsKnockedOut;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public void SetVisible(bool visible, bool network = false) => isVisible = visible;

        /// <summary>The game stand-in: an NPC of type T with its parts, standing at a point.</summary>
        public static T Create<T>(string id, string first, string last, Vector3 at, float health = 100f) where T : NPC, new()
        {
            var go = new GameObject(first + " " + last);
            go.transform.position = at;
            go.AddComponent<NetworkObject>();
            var npc = go.AddComponent<T>();
            npc.ID = id; npc.FirstName = first; npc.LastName = last;
            npc.Avatar = new Avatar { Owner = go.transform };
            npc.Movement = go.AddComponent<NPCMovement>();
            npc.Movement._capsuleCollider = go.AddComponent<CapsuleCollider>();
            npc.Health = new NPCHealth { MaxHealth = health, Health = health };
            npc.Behaviour = new NPCBehaviour { CombatBehaviour = new CombatBehaviour { Owner = npc } };
            npc.Inventory = new NPCInventory();
            npc.RelationData = new NPCRelationData();
            NPCManager.NPCRegistry.Add(npc);
            return npc;
        }

        internal override void OnDestroy() { NPCManager.NPCRegistry.Remove(this); base.OnDestroy(); }
    }

    public static class NPCManager
    {
        public static readonly Il2CppSystem.Collections.Generic.List<NPC> NPCRegistry = new();
    }

    public sealed class NPCMovement : MonoBehaviour
    {
        public CapsuleCollider _capsuleCollider;
        public Vector3? Destination;
        public float WalkSpeed = 3.5f;

        public void Warp(Vector3 p) { transform.position = p; Destination = null; }
        public void SetDestination(Vector3 p) => Destination = p;
        public void FacePoint(Vector3 p)
        {
            var d = p - transform.position; d.y = 0;
            if (d.sqrMagnitude > 1e-4f) transform.rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        /// <summary>The game stand-in, each frame: walk toward the destination; someone down stays where he fell.</summary>
        public void Step(float dt)
        {
            var npc = GetComponent<NPC>();
            if (Destination is not { } to || npc == null || !npc.IsConscious) return;
            FacePoint(to);
            transform.position = Vector3.MoveTowards(transform.position, to, WalkSpeed * dt);
            if ((transform.position - to).sqrMagnitude < 0.01f) Destination = null;
        }
    }

    public sealed class NPCHealth
    {
        public float MaxHealth = 100f, Health = 100f;
        public bool IsDead, IsKnockedOut;
        public void RestoreHealth() { Health = MaxHealth; IsKnockedOut = false; }
        public void KnockOut() { IsKnockedOut = true; Health = 0f; }
        public void Revive() { IsDead = false; RestoreHealth(); }
    }

    public sealed class NPCInventory
    {
        public float Cash;
        public void AddRandomCashInstance() => Cash += UnityEngine.Random.Range(20, 200);
    }
}

namespace Il2CppScheduleOne.NPCs.Behaviour
{
    public sealed class NPCBehaviour { public CombatBehaviour CombatBehaviour; }
}

namespace Il2CppScheduleOne.NPCs.Relation
{
    public sealed class NPCRelationData
    {
        /// <summary>How the NPC feels about the player, 0 (hates) to 5 (loves).</summary>
        public float RelationDelta = 2.5f;
        public void ChangeRelationship(float delta, bool network = true) => RelationDelta = Mathf.Clamp(RelationDelta + delta, 0f, 5f);
    }
}

namespace Il2CppScheduleOne.Combat
{
    public interface ICombatTargetable { NetworkObject NetworkObject { get; } }

    /// <summary>What an NPC is fighting and with what. It holds orders; the fighting itself is the game stand-in's "ko".</summary>
    public sealed class CombatBehaviour : Il2CppObjectBase
    {
        internal Il2CppScheduleOne.NPCs.NPC Owner;
        public bool Active { get; private set; }
        public bool Enabled { get; private set; }
        public ICombatTargetable Target { get; private set; }
        public float GiveUpRange = 20f, DefaultSearchTime = 5f;
        public int GiveUpAfterSuccessfulHits = 3;

        public void SetTargetAndEnable_Server(NetworkObject target)
        {
            Target = target != null ? target.GetComponent<ICombatTargetable>() : null;
            Active = Enabled = Target != null;
        }
        public void Disable() { Active = Enabled = false; Target = null; }

        /// <summary>Equips a copy of the weapon asset in the NPC's hand.</summary>
        public void SetWeapon(AvatarWeapon weapon)
        {
            ClearWeapon();
            if (weapon == null || Owner == null) return;
            var held = Object.Instantiate(weapon.gameObject);
            held.transform.SetParent(Owner.transform, false);
            Owner.Avatar.CurrentEquippable = held.GetComponent<AvatarEquippable>();
        }

        public void ClearWeapon()
        {
            var cur = Owner?.Avatar?.CurrentEquippable;
            if (cur != null) Object.Destroy(cur.gameObject);
            if (Owner?.Avatar != null) Owner.Avatar.CurrentEquippable = null;
        }
    }
}

namespace Il2CppScheduleOne.Police
{
    public sealed class PoliceOfficer : Il2CppScheduleOne.NPCs.NPC { }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    /// <summary>One layer of a look: which slot (the field type's name), the asset, its colour.</summary>
    public sealed class LayerSetting
    {
        public string Slot, Path;
        public Color Color;
        public override string ToString() => $"{Slot}:{Path?.Substring(Path.LastIndexOf('/') + 1)}";
    }

    public sealed class AvatarSettings : Il2CppObjectBase
    {
        public float Gender, Height = 1f, Weight = 0.5f;
        public Color SkinColor = Color.white, HairColor = Color.black;
        public string HairPath;
        public Il2CppSystem.Collections.Generic.List<LayerSetting> FaceLayerSettings = new(), BodyLayerSettings = new(), AccessorySettings = new();

        public AvatarSettings Clone()
        {
            var c = (AvatarSettings)MemberwiseClone();
            c.FaceLayerSettings = new(); c.FaceLayerSettings.AddRange(FaceLayerSettings);
            c.BodyLayerSettings = new(); c.BodyLayerSettings.AddRange(BodyLayerSettings);
            c.AccessorySettings = new(); c.AccessorySettings.AddRange(AccessorySettings);
            return c;
        }
    }

    public sealed class Avatar : Il2CppObjectBase
    {
        internal Transform Owner;
        /// <summary>The look on the body now, as last applied.</summary>
        public AvatarSettings CurrentSettings;
        public AvatarEquippable CurrentEquippable;
        public void ApplySettings(AvatarSettings s) => CurrentSettings = s?.Clone();
    }
}

namespace Il2CppScheduleOne.AvatarFramework.Equipping
{
    public class AvatarEquippable : MonoBehaviour { public string AssetPath; }
    public class AvatarWeapon : AvatarEquippable { public float Damage = 25f; }
    public sealed class AvatarMeleeWeapon : AvatarWeapon { }
    public sealed class AvatarRangedWeapon : AvatarWeapon
    {
        public float AimTime_Min = 0.3f, AimTime_Max = 1f, HitChance_MinRange = 0.6f, HitChance_MaxRange = 0.2f;
        public bool CanShootWhileMoving;
    }
}

// Namespaces the mod imports; nothing of theirs is called.
namespace Il2CppScheduleOne.AvatarFramework.Customization { public static class CustomizationNamespace { } }
namespace Il2CppScheduleOne.NPCs.Actions { public static class ActionsNamespace { } }
namespace Il2CppScheduleOne.NPCs.Responses { public static class ResponsesNamespace { } }
namespace Il2CppScheduleOne.NPCs.Schedules { public static class SchedulesNamespace { } }
namespace Il2CppScheduleOne.UI.Dialogue { public static class DialogueNamespace { } }
