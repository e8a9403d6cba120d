// Stand-in for the rest of the game the mod touches (Il2CppScheduleOne.*): singletons, the map and its regions,
// customers and dealers, the player with money, inventory, camera and movement, items, shops, properties, the
// phone, notifications, time, saving and loading. Data holders; the game stand-in program moves them.
using System.Collections.Generic;
using System.IO;
using Il2CppFishNet.Object;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.NPCs;
using UnityEngine;
using UnityEngine.Events;

namespace Il2CppScheduleOne.DevUtilities
{
    /// <summary>The one live instance of T (null once destroyed).</summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;
        public static T Instance => _instance == null ? null : _instance;
        protected Singleton() { _instance = (T)this; }
    }

    public abstract class NetworkSingleton<T> : MonoBehaviour where T : NetworkSingleton<T>
    {
        private static T _instance;
        public static T Instance => _instance == null ? null : _instance;
        protected NetworkSingleton() { _instance = (T)this; }
    }

    public abstract class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        private static T _instance;
        public static T Instance => _instance == null ? null : _instance;
        protected PlayerSingleton() { _instance = (T)this; }
    }
}

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        /// <summary>While true the game's own key bindings are muted.</summary>
        public static bool IsTyping;
    }

    public static class Registry
    {
        private static readonly Dictionary<string, ItemDefinition> Items = new();
        public static void AddToRegistry(ItemDefinition def) => Items[def.ID] = def;
        public static ItemDefinition GetItem(string id) => id != null && Items.TryGetValue(id, out var d) ? d : null;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public sealed class ItemDefinition : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public string ID, Name, Description;
        public Sprite Icon;
    }

    public sealed class ItemInstance
    {
        public ItemDefinition Definition;
        public int Quantity;
        public string ID => Definition.ID;
        public string Name => Definition.Name;
        public ItemInstance(ItemDefinition def, int quantity) { Definition = def; Quantity = quantity; }
    }
}

namespace Il2CppScheduleOne.Map
{
    public enum EMapRegion { Northtown = 0, Westville = 1, Downtown = 2, Docks = 3, Suburbia = 4, Uptown = 5 }

    public sealed class Map : Singleton<Map> { public Il2CppReferenceArray<MapRegionData> Regions; }

    public sealed class MapRegionData
    {
        public EMapRegion Region;
        public string Name;
        public Il2CppReferenceArray<Economy.DeliveryLocation> RegionDeliveryLocations;
    }
}

namespace Il2CppScheduleOne.Economy
{
    public sealed class DeliveryLocation : MonoBehaviour
    {
        public string LocationName;
        public Transform CustomerStandPoint;
    }

    public sealed class Customer : MonoBehaviour
    {
        public static readonly Il2CppSystem.Collections.Generic.List<Customer> UnlockedCustomers = new();
        public NPC NPC;
    }

    public class Dealer : NPC
    {
        public static readonly Il2CppSystem.Collections.Generic.List<Dealer> AllPlayerDealers = new();
        public bool IsRecruited;
        public float Cash;
        public void SetCash(float cash) => Cash = cash;
    }
}

namespace Il2CppScheduleOne.Property
{
    public sealed class Property : MonoBehaviour
    {
        public static readonly List<Property> Properties = new();
        public string PropertyName;
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public sealed class Player : MonoBehaviour, ICombatTargetable
    {
        private static Player _local;
        public static Player Local { get => _local == null ? null : _local; set => _local = value; }
        public GameObject CurrentVehicle;
        public PlayerHealth Health = new();
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
    }

    public sealed class PlayerHealth
    {
        public float CurrentHealth = 100f;
        public bool IsAlive => CurrentHealth > 0f;
    }

    public sealed class PlayerCamera : PlayerSingleton<PlayerCamera>
    {
        public bool CanLook { get; private set; } = true;
        public void SetCanLook(bool can) => CanLook = can;
    }

    public sealed class PlayerMovement : PlayerSingleton<PlayerMovement> { public bool CanMove = true; }

    public sealed class ItemSlot
    {
        public ItemInstance ItemInstance;
        /// <summary>Adds (or with a negative change takes away); the slot empties at zero.</summary>
        public void ChangeQuantity(int change)
        {
            if (ItemInstance == null) return;
            ItemInstance.Quantity += change;
            if (ItemInstance.Quantity <= 0) ItemInstance = null;
        }
    }

    public sealed class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public readonly List<ItemSlot> Slots = new() { new(), new(), new(), new(), new(), new(), new(), new() };
        public int EquippedIndex = -1;
        public ItemSlot EquippedSlot => EquippedIndex >= 0 && EquippedIndex < Slots.Count ? Slots[EquippedIndex] : null;

        /// <summary>Stacks onto the same item, else into the first empty slot; false when nothing is free.</summary>
        public bool AddItemToInventory(ItemInstance item)
        {
            foreach (var s in Slots) if (s.ItemInstance?.ID == item.ID) { s.ChangeQuantity(item.Quantity); return true; }
            foreach (var s in Slots) if (s.ItemInstance == null) { s.ItemInstance = item; return true; }
            return false;
        }
    }
}

namespace Il2CppScheduleOne.Money
{
    public sealed class MoneyManager : NetworkSingleton<MoneyManager>
    {
        public float cashBalance, onlineBalance;
        public void ChangeCashBalance(float change) => cashBalance = Mathf.Max(0f, cashBalance + change);
        public void CreateOnlineTransaction(string name, float unitAmount, float quantity, string note) => onlineBalance += unitAmount * quantity;
    }
}

namespace Il2CppScheduleOne.GameTime
{
    public sealed class TimeManager : NetworkSingleton<TimeManager>
    {
        /// <summary>The time of day as 24-hour HHMM, e.g. 1430.</summary>
        public int CurrentTime = 700;
        public int ElapsedDays;

        /// <summary>The game stand-in: the clock moves on by whole minutes, rolling over into the next day.</summary>
        public void AddMinutes(int minutes)
        {
            int total = ElapsedDays * 1440 + CurrentTime / 100 * 60 + CurrentTime % 100 + minutes;
            ElapsedDays = total / 1440;
            int m = total % 1440;
            CurrentTime = m / 60 * 100 + m % 60;
        }
    }
}

namespace Il2CppScheduleOne.UI
{
    public sealed class GameplayMenu : Singleton<GameplayMenu>
    {
        public bool IsOpen;
        public void Close() => IsOpen = false;
    }

    public sealed class NotificationsManager : Singleton<NotificationsManager>
    {
        public readonly List<(string Title, string Text, Sprite Icon)> Sent = new();
        /// <summary>
        /// The duration is ignored and the notice is only added to Sent; nothing is shown, unlike
        /// the game, which puts the notification on screen.
        /// </summary>
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f) => Sent.Add((title, subtitle, icon));
    }
}

namespace Il2CppScheduleOne.UI.Phone
{
    public sealed class Phone : PlayerSingleton<Phone>
    {
        public bool IsOpen { get; private set; }
        public void SetIsOpen(bool open) => IsOpen = open;
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public sealed class ShopListing { public ItemDefinition Item; public float Price; }

    public sealed class ShopInterface : MonoBehaviour
    {
        public static readonly List<ShopInterface> AllShops = new();
        public string ShopName;
        public readonly List<ShopListing> Listings = new();
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public sealed class LoadManager : Singleton<LoadManager>
    {
        public bool IsGameLoaded;
        /// <summary>The folder of the save that is loaded.</summary>
        public string LoadedGameFolderPath;
        public readonly UnityEvent onLoadComplete = new(), onPreSceneChange = new();
    }

    public sealed class SaveManager : Singleton<SaveManager>
    {
        public readonly UnityEvent onSaveStart = new();
        /// <summary>Where the game keeps its own state in a save folder.</summary>
        public static string GameFile(string folder) => Path.Combine(folder, "Game.json");
    }
}
