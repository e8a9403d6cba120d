// Stand-in for the game's rival cartel, the Benzies (Il2CppScheduleOne.Cartel): its status, its influence in each
// region, its pool of goons, and what it is up to in each region. State moves only through calls or the game
// stand-in's commands.
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using UnityEngine;

namespace Il2CppScheduleOne.Cartel
{
    public enum ECartelStatus { Unknown = 0, Truced = 1, Hostile = 2, Defeated = 3 }

    public sealed class Cartel : NetworkSingleton<Cartel>
    {
        public ECartelStatus Status;
        public GoonPool GoonPool = new();
        public CartelActivities Activities = new();
        public CartelInfluence Influence = new();
        public void SetStatus(ECartelStatus status, bool resetTimer) => Status = status;
    }

    public sealed class CartelInfluence
    {
        public readonly float[] Regions = new float[6];
        public float GetInfluence(EMapRegion r) => (int)r >= 0 && (int)r < Regions.Length ? Regions[(int)r] : 0f;
        /// <summary>Held to 0..1.</summary>
        public void ChangeInfluence(EMapRegion r, float delta)
        {
            if ((int)r < 0 || (int)r >= Regions.Length) return;
            Regions[(int)r] = Mathf.Clamp01(Regions[(int)r] + delta);
        }
    }

    public sealed class GoonPool
    {
        public readonly Il2CppSystem.Collections.Generic.List<CartelGoon> spawnedGoons = new();
        public readonly System.Collections.Generic.List<CartelGoon> Unspawned = new();
        public int UnspawnedGoonCount => Unspawned.Count;

        public CartelGoon SpawnGoon(Vector3 at)
        {
            if (Unspawned.Count == 0) return null;
            var g = Unspawned[0];
            Unspawned.RemoveAt(0);
            g.gameObject.SetActive(true);
            g.Movement.Warp(at);
            g.Health.Revive();
            g.SetVisible(true);
            spawnedGoons.Add(g);
            return g;
        }

        internal void Despawn(CartelGoon g)
        {
            if (!spawnedGoons.Remove(g)) return;
            g.Behaviour.CombatBehaviour.Disable();
            g.gameObject.SetActive(false);
            Unspawned.Add(g);
        }
    }

    public sealed class CartelGoon : NPC
    {
        public bool IsGoonSpawned => Cartel.Instance != null && Cartel.Instance.GoonPool.spawnedGoons.Contains(this);
        public void Despawn() => Cartel.Instance?.GoonPool.Despawn(this);
    }

    public sealed class CartelActivities { public Il2CppReferenceArray<CartelRegionActivities> RegionalActivities; }

    public sealed class CartelRegionActivities : Il2CppObjectBase
    {
        public EMapRegion Region;
        public Il2CppReferenceArray<CartelAmbushLocation> AmbushLocations;
        public CartelActivity CurrentActivity;
        public CartelDealer CartelDealer;
    }

    public class CartelActivity : Il2CppObjectBase { public bool IsActive; }
    public sealed class CartelCustomerDeal : CartelActivity { }
    public sealed class CartelAmbushLocation : MonoBehaviour { }
    public sealed class CartelDealer : Dealer { }
}
