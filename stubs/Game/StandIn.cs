// The game stand-in's engine room, shared by stubs/Play and the tests. It does the game's and MelonLoader's part
// and no more: loads the preferences and the mods (found by their MelonInfo attribute), builds the world the game
// would (six regions with delivery and ambush spots and a few walls, the Benzies, customers, recruited dealers,
// shops, properties, a police officer, the player with a camera, money and pockets), loads and saves, runs frames
// (10 a second, the game clock one minute a second) and plays the game's own doings on command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using FortifyTurfWars;
using Il2CppFishNet;
using Il2CppFishNet.Object;
using Il2CppScheduleOne;
using Il2CppScheduleOne.AvatarFramework.Equipping;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public sealed class GameOptions
    {
        public string Save = "save", Prefs = "UserData/MelonPreferences.cfg", Session;
        public bool Guest, TurfWars;
        /// <summary>Where the mods are looked for: every assembly there with a MelonInfo attribute.</summary>
        public string Mods = AppContext.BaseDirectory;
    }

    /// <summary>The game's own state a save keeps.</summary>
    public sealed class GameState
    {
        public int Day { get; set; }
        public int Time { get; set; } = 800;
        public float Cash { get; set; } = 5000f;
        public float Bank { get; set; } = 20000f;
        public int Benzies { get; set; }
        public float[] Influence { get; set; } = { 0.45f, 0.6f, 0.3f, 0.7f, 0.2f, 0.5f };
        public Dictionary<string, int> Items { get; set; } = new();
    }

    public sealed class Game
    {
        public const float FrameTime = 0.1f;
        public static readonly string[] RegionNames = { "Northtown", "Westville", "Downtown", "Docks", "Suburbia", "Uptown" };
        private static readonly Vector3[] Centres = { new(0, 0, 220), new(-220, 0, 60), new(0, 0, 0), new(220, 0, -60), new(-160, 0, -220), new(160, 0, 160) };
        private static readonly string[] SpotNames = { "the laundromat", "the bus stop", "the car park" };

        private readonly Action<string> _print;
        public readonly List<MelonBase> Mods = new();
        public string SaveFolder { get; private set; }
        public bool Loaded => LoadManager.Instance.IsGameLoaded;
        private readonly Dictionary<KeyCode, int> _hold = new();
        private float _minute;
        private int _notified;
        private Transform _phone;

        private Game(Action<string> print) { _print = print; }

        public static Game Boot(GameOptions o, Action<string> print)
        {
            var g = new Game(print) { SaveFolder = o.Guest ? null : o.Save };
            MelonLogger.Out = print;
            MelonPreferences.Load(o.Prefs);
            InstanceFinder.Start(o.Session, o.Guest);
            var keep = new GameObject("Managers");
            Object.DontDestroyOnLoad(keep);
            keep.AddComponent<LoadManager>(); keep.AddComponent<SaveManager>(); keep.AddComponent<TimeManager>(); keep.AddComponent<MoneyManager>();
            keep.AddComponent<Il2CppScheduleOne.Cartel.Cartel>(); keep.AddComponent<PlayerInventory>(); keep.AddComponent<NotificationsManager>(); keep.AddComponent<GameplayMenu>();
            GameItems();
            if (o.TurfWars) g.Mods.Add(MelonAssembly.LoadMelon(typeof(Turf).Assembly));
            foreach (var dll in Directory.GetFiles(o.Mods, "*.dll"))
            {
                Assembly asm;
                try { asm = Assembly.LoadFrom(dll); } catch { continue; }
                if (asm == typeof(Game).Assembly || asm.GetCustomAttribute<MelonInfoAttribute>() == null) continue;
                g.Mods.Add(MelonAssembly.LoadMelon(asm));
            }
            foreach (var m in g.Mods) g.Call(m, () => m.OnInitializeMelon());
            MelonPreferences.Save();
            g.ApplyState(g.ReadState());
            g.Load();
            return g;
        }

        private void Call(MelonBase m, Action a)
        {
            try { a(); }
            catch (Exception e) { _print($"[{m.Info.Name}] [Error] {e.GetType().Name}: {e.Message}"); }
        }

        /// <summary>The game's own items and weapon assets.</summary>
        private static void GameItems()
        {
            var tex = new Texture2D(32, 32);
            Registry.AddToRegistry(new ItemDefinition { ID = "m1911", Name = "M1911", Description = "A handgun.", Icon = Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f) });
            foreach (var (path, ranged) in new[] { ("M1911", true), ("Revolver", true), ("Knife", false), ("BaseballBat", false), ("Machete", false), ("FryingPan", false) })
            {
                var go = new GameObject(path);
                Object.DontDestroyOnLoad(go);
                go.SetActive(false);
                AvatarWeapon w = ranged ? go.AddComponent<AvatarRangedWeapon>() : go.AddComponent<AvatarMeleeWeapon>();
                w.AssetPath = "Avatar/Equippables/" + path;
                Resources.Register(w.AssetPath, w);
            }
        }

        // ------------------------------------------------------------------ saves

        private GameState ReadState()
        {
            var file = SaveFolder == null ? null : SaveManager.GameFile(SaveFolder);
            try { if (file != null && File.Exists(file)) return JsonSerializer.Deserialize<GameState>(File.ReadAllText(file)) ?? new GameState(); }
            catch (Exception e) { _print("The save's game file is unreadable (" + e.Message + "); starting it fresh."); }
            return new GameState();
        }

        private void ApplyState(GameState s)
        {
            var t = TimeManager.Instance; t.ElapsedDays = s.Day; t.CurrentTime = s.Time;
            var m = MoneyManager.Instance; m.cashBalance = s.Cash; m.onlineBalance = s.Bank;
            var c = NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance;
            c.Status = (ECartelStatus)s.Benzies;
            for (int i = 0; i < 6; i++) c.Influence.Regions[i] = i < s.Influence.Length ? s.Influence[i] : 0f;
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            foreach (var slot in inv.Slots) slot.ItemInstance = null;
            inv.EquippedIndex = -1;
            foreach (var (id, n) in s.Items) if (Registry.GetItem(id) is { } def) inv.AddItemToInventory(new ItemInstance(def, n));
        }

        private GameState State()
        {
            var c = NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance;
            var s = new GameState
            {
                Day = TimeManager.Instance.ElapsedDays, Time = TimeManager.Instance.CurrentTime,
                Cash = MoneyManager.Instance.cashBalance, Bank = MoneyManager.Instance.onlineBalance,
                Benzies = (int)c.Status, Influence = (float[])c.Influence.Regions.Clone(),
            };
            foreach (var slot in PlayerSingleton<PlayerInventory>.Instance.Slots)
                if (slot.ItemInstance is { } it) s.Items[it.ID] = s.Items.GetValueOrDefault(it.ID) + it.Quantity;
            return s;
        }

        public string Save()
        {
            if (!Loaded) return "No save is loaded.";
            if (SaveFolder == null) return "Only the host saves.";
            SaveManager.Instance.onSaveStart.Invoke();
            Directory.CreateDirectory(SaveFolder);
            File.WriteAllText(SaveManager.GameFile(SaveFolder), JsonSerializer.Serialize(State()));
            return "Saved to " + SaveFolder + ".";
        }

        /// <summary>Back to the menu: the scene and everything in it goes.</summary>
        public string Quit()
        {
            if (!Loaded) return "No save is loaded.";
            LoadManager.Instance.onPreSceneChange.Invoke();
            LoadManager.Instance.IsGameLoaded = false;
            // Unity destroys a scene's objects itself when the scene changes, keeping those passed
            // to DontDestroyOnLoad. Here, leaving the save destroys by hand every root object that
            // is not flagged KeepOnLoad.
            foreach (var go in GameObject.All.ToArray()) if (go.transform.parent == null && !go.KeepOnLoad) Object.Destroy(go);
            Customer.UnlockedCustomers.Clear(); Dealer.AllPlayerDealers.Clear(); ShopInterface.AllShops.Clear();
            Il2CppScheduleOne.Property.Property.Properties.Clear(); S1API.Entities.NPC.All.Clear(); PhoneApp.Built.Clear();
            NavMesh.Areas.Clear();
            var c = NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance;
            c.GoonPool = new GoonPool(); c.Activities = new CartelActivities();
            Player.Local = null; Camera.main = null;
            return "Left the save.";
        }

        public string Load()
        {
            if (Loaded) return "A save is loaded already.";
            BuildScene();
            foreach (var m in Mods) if (m is MelonMod mod) Call(m, () => mod.OnSceneWasInitialized(1, "Main"));
            PhoneApp.BuildAll(_phone);
            S1API.Entities.NPC.SpawnAll();
            var lm = LoadManager.Instance;
            lm.LoadedGameFolderPath = SaveFolder;
            lm.IsGameLoaded = true;
            lm.onLoadComplete.Invoke();
            Flush();
            return "Loaded " + (SaveFolder ?? "the host's game") + ".";
        }

        /// <summary>Leaves the save and loads the one in another folder, with the game's state read from there.</summary>
        public string UseSave(string folder)
        {
            if (Loaded) Quit();
            SaveFolder = folder;
            ApplyState(ReadState());
            return Load();
        }

        // ------------------------------------------------------------------ the world

        private void BuildScene()
        {
            NavMesh.Areas.Add((new Vector3(-600, 0, -600), new Vector3(600, 0, 600)));
            var ground = new GameObject("Ground");
            var gb = ground.AddComponent<BoxCollider>(); gb.center = new Vector3(0, -0.5f, 0); gb.size = new Vector3(1200, 1, 1200);

            var cartel = NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance;
            var map = new GameObject("Map").AddComponent<Map>();
            var regions = new MapRegionData[6];
            var acts = new CartelRegionActivities[6];
            for (int r = 0; r < 6; r++)
            {
                var c = Centres[r];
                var spots = new DeliveryLocation[3];
                for (int k = 0; k < 3; k++)
                {
                    var at = c + Quaternion.Euler(0, k * 120f, 0) * Vector3.forward * 25f;
                    var d = Place<DeliveryLocation>($"{RegionNames[r]} delivery {k}", at);
                    d.LocationName = SpotNames[k];
                    d.CustomerStandPoint = new GameObject("Stand").transform;
                    d.CustomerStandPoint.SetParent(d.transform, false);
                    d.CustomerStandPoint.localPosition = new Vector3(1.5f, 0, 0);
                    spots[k] = d;
                }
                regions[r] = new MapRegionData { Region = (EMapRegion)r, Name = RegionNames[r], RegionDeliveryLocations = spots };
                var ambush = new CartelAmbushLocation[2];
                for (int k = 0; k < 2; k++) ambush[k] = Place<CartelAmbushLocation>($"{RegionNames[r]} ambush {k}", c + new Vector3(k == 0 ? 12f : -12f, 0, -10f));
                // Walls behind the Benzies' corners in the first four regions: somewhere for a tag to go.
                if (r < 4)
                    foreach (var a in ambush)
                    {
                        var wall = new GameObject("Wall");
                        wall.transform.position = a.transform.position + new Vector3(0, 2f, 7f);
                        wall.AddComponent<BoxCollider>().size = new Vector3(12f, 4f, 0.4f);
                    }
                var dealer = Person<CartelDealer>($"benzies_dealer_{r}", "Benzies", $"dealer {r}", spots[0].transform.position + new Vector3(3, 0, 0), r);
                acts[r] = new CartelRegionActivities { Region = (EMapRegion)r, AmbushLocations = ambush, CartelDealer = dealer };
                for (int k = 0; k < 2; k++)
                {
                    var npc = Person<NPC>($"customer_{r}_{k}", CustomerFirst[(r * 2 + k) % CustomerFirst.Length], CustomerLast[(r * 2 + k) % CustomerLast.Length], spots[k].CustomerStandPoint.position, r);
                    var cu = npc.gameObject.AddComponent<Customer>();
                    cu.NPC = npc;
                    Customer.UnlockedCustomers.Add(cu);
                }
            }
            map.Regions = regions;
            cartel.Activities.RegionalActivities = acts;
            for (int k = 0; k < 10; k++)
            {
                var g = Person<CartelGoon>($"benzies_goon_{k}", "Benzies", $"goon {k}", new Vector3(0, 0, -580), 3);
                g.gameObject.SetActive(false);
                cartel.GoonPool.Unspawned.Add(g);
            }
            foreach (var (first, last, cash, at) in new[] { ("Benji", "Coleman", 800f, new Vector3(40, 0, 10)), ("Molly", "Presley", 500f, new Vector3(-200, 0, 40)) })
            {
                var d = Person<Dealer>("dealer_" + first.ToLowerInvariant(), first, last, at, 2);
                d.IsRecruited = true; d.Cash = cash;
                Dealer.AllPlayerDealers.Add(d);
            }
            Person<PoliceOfficer>("officer_1", "Officer", "Murphy", new Vector3(15, 0, -15), 2);
            foreach (var (name, at) in new[] { ("Dan's Hardware", new Vector3(-20, 0, 30)), ("Handy Hank's Hardware", new Vector3(160, 0, 140)), ("Gas-Mart", new Vector3(20, 0, -40)) })
            {
                var shop = Place<ShopInterface>(name, at);
                shop.ShopName = name;
                ShopInterface.AllShops.Add(shop);
            }
            foreach (var (name, at) in new[] { ("Motel Room", new Vector3(30, 0, -20)), ("Bungalow", new Vector3(-140, 0, -190)) })
            {
                var p = Place<Il2CppScheduleOne.Property.Property>(name, at);
                p.PropertyName = name;
                Il2CppScheduleOne.Property.Property.Properties.Add(p);
            }

            var pgo = new GameObject("Player");
            pgo.transform.position = new Vector3(10, 0, 10);
            pgo.AddComponent<NetworkObject>();
            pgo.AddComponent<PlayerCamera>(); pgo.AddComponent<PlayerMovement>();
            Player.Local = pgo.AddComponent<Player>();
            var eye = new GameObject("Camera");
            eye.transform.SetParent(pgo.transform, false);
            eye.transform.localPosition = new Vector3(0, 1.7f, 0);
            Camera.main = eye.AddComponent<Camera>();
            _phone = new GameObject("Phone").transform;
            _phone.gameObject.AddComponent<Phone>();
        }

        private static readonly string[] CustomerFirst = { "Kyle", "Jessi", "Doris", "Mick", "Chloe", "Ray", "Peggy", "Lou", "Trent", "Bea", "Gus", "Ivy" };
        private static readonly string[] CustomerLast = { "Cooley", "Waters", "Lubbin", "Lorsen", "Bowers", "Rudd", "Myers", "Pratt", "Vine", "Olds", "Hale", "Stone" };

        private static T Place<T>(string name, Vector3 at) where T : Component, new()
        {
            var go = new GameObject(name);
            go.transform.position = at;
            return go.AddComponent<T>();
        }

        private static T Person<T>(string id, string first, string last, Vector3 at, int region) where T : NPC, new()
        {
            var n = NPC.Create<T>(id, first, last, at);
            n.Region = (EMapRegion)region;
            return n;
        }

        // ------------------------------------------------------------------ frames

        public void Frame()
        {
            // Unity advances Time by the real length of each frame. Here every frame lasts exactly
            // FrameTime, so Wait(1) runs 10 frames and Wait(0.02) still runs one.
            Time.Advance(FrameTime);
            // Unity reads keys from the devices. Here the keys in _hold count as pressed this
            // frame, and the next line counts each one down: a key set to 1 is pressed for this
            // frame only and released on the next.
            Input.NextFrame(_hold.Keys.ToArray());
            foreach (var k in _hold.Keys.ToArray()) if (--_hold[k] <= 0) _hold.Remove(k);
            InstanceFinder.Tick();
            if (Loaded)
            {
                _minute += FrameTime;
                while (_minute >= 1f) { _minute -= 1f; TimeManager.Instance.AddMinutes(1); }
            }
            foreach (var m in Mods) Call(m, m.OnUpdate);
            foreach (var n in NPCManager.NPCRegistry.ToArray()) if (n != null && n.gameObject.activeInHierarchy) n.Movement?.Step(FrameTime);
            GUI.BeginFrame();
            // Each mod's OnGUI runs once a frame here. Unity calls it once per GUI event (layout,
            // repaint, mouse and key events), so several times in a frame.
            foreach (var m in Mods) Call(m, m.OnGUI);
            GUI.EndFrame();
            Flush();
        }

        /// <summary>Prints the notifications that came since the last look.</summary>
        private void Flush()
        {
            var sent = NotificationsManager.Instance.Sent;
            for (; _notified < sent.Count; _notified++) _print($"  [notice] {sent[_notified].Title}: {sent[_notified].Text}");
        }

        public void Wait(float seconds) { for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i < n; i++) Frame(); }

        /// <summary>Holds the keys for the time given (at least a frame), then lets go for a frame.</summary>
        public void Press(float seconds, params KeyCode[] keys)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            foreach (var k in keys) _hold[k] = frames;
            for (int i = 0; i <= frames; i++) Frame();
        }

        private static readonly string Punctuation = " '-.";
        private static readonly KeyCode[] PunctuationKeys = { KeyCode.Space, KeyCode.Quote, KeyCode.Minus, KeyCode.Period };

        /// <summary>Types the text one key a frame, with shift for capitals, ! and &amp;.</summary>
        public string Type(string text)
        {
            foreach (var c in text)
            {
                KeyCode key; bool shift = char.IsUpper(c) || c == '!' || c == '&';
                if (char.IsAsciiLetter(c)) key = KeyCode.A + (char.ToLowerInvariant(c) - 'a');
                else if (char.IsAsciiDigit(c)) key = KeyCode.Alpha0 + (c - '0');
                else if (c == '!') key = KeyCode.Alpha1;
                else if (c == '&') key = KeyCode.Alpha7;
                else if (Punctuation.IndexOf(c) is var i and >= 0) key = PunctuationKeys[i];
                else return $"No key types '{c}'.";
                if (shift) Press(FrameTime, key, KeyCode.LeftShift); else Press(FrameTime, key);
            }
            return "Typed.";
        }

        /// <summary>Clicks, on the next frame, the middle of the button (or else the text) that reads the text given.</summary>
        public string Click(string text)
        {
            var xy = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (xy.Length == 2 && float.TryParse(xy[0], System.Globalization.CultureInfo.InvariantCulture, out var cx) && float.TryParse(xy[1], System.Globalization.CultureInfo.InvariantCulture, out var cy)) return ClickAt(new Vector2(cx, cy), $"({cx:0}, {cy:0})");
            var drawn = GUI.LastFrame;
            // A label drawn over a button (a row of the book) before the same words elsewhere.
            bool onButton(GUIRecord t) => drawn.Any(b => b.Kind == Drawn.Button && b.Enabled && b.Rect.Contains(t.Rect.center));
            var hit = drawn.FirstOrDefault(d => d.Kind == Drawn.Button && Same(d.Text, text))
                   ?? drawn.FirstOrDefault(d => d.Kind == Drawn.Text && Same(d.Text, text) && onButton(d))
                   ?? drawn.FirstOrDefault(d => d.Kind == Drawn.Text && Same(d.Text, text))
                   ?? drawn.FirstOrDefault(d => d.Kind is Drawn.Button or Drawn.Text && d.Text != null && d.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            return hit == null ? $"Nothing on screen reads \"{text}\"." : ClickAt(hit.Rect.center, $"\"{hit.Text}\"");
        }

        /// <summary>Clicks a point of the screen (pixels from the top left) on the next frame.</summary>
        private string ClickAt(Vector2 at, string what)
        {
            GUI.PendingClick = at;
            Frame();
            bool taken = GUI.PendingClick == null;
            GUI.PendingClick = null;
            // One more frame, so the screen shows what the click did.
            Frame();
            return taken ? $"Clicked {what}." : $"Nothing took the click at {what}.";
        }

        private static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>Taps a button of a phone app by its label.</summary>
        public string Tap(string label)
        {
            foreach (var (_, screen) in PhoneApp.Built)
                foreach (var b in screen.GetComponentsInChildren<UnityEngine.UI.Button>())
                {
                    var t = b.gameObject.GetComponentInChildren<UnityEngine.UI.Text>();
                    // Invoking onClick directly skips Unity's event system. Unlike a real tap,
                    // this does not check the button's interactable flag or whether anything
                    // covers it.
                    if (t != null && Same(t.text, label)) { b.onClick.Invoke(); Frame(); return $"Tapped \"{t.text}\"."; }
                }
            return $"No phone button reads \"{label}\".";
        }

        public string OpenPhone() { PlayerSingleton<Phone>.Instance?.SetIsOpen(true); Frame(); return "The phone is open."; }

        // ------------------------------------------------------------------ the player

        private static Player Me => Player.Local;

        public string Goto(float x, float z)
        {
            if (Me == null) return "No player.";
            if (!PlayerSingleton<PlayerMovement>.Instance.CanMove) return "The player can't move: a menu is open.";
            Me.transform.position = new Vector3(x, 0, z);
            Frame();
            return $"At ({x:0}, {z:0}).";
        }

        public string Look(Vector3 at)
        {
            if (Me == null) return "No player.";
            if (!PlayerSingleton<PlayerCamera>.Instance.CanLook) return "The player can't look around: a menu is open.";
            var eye = Camera.main.transform;
            var dir = at - eye.position;
            var flat = new Vector3(dir.x, 0, dir.z);
            if (flat.sqrMagnitude > 1e-4f) Me.transform.rotation = Quaternion.LookRotation(flat, Vector3.up);
            eye.rotation = Quaternion.LookRotation(dir, Vector3.up);
            Frame();
            return Physics.Raycast(new Ray(eye.position, eye.forward), out var hit, 100f) ? $"Looking at {hit.collider.name} at {hit.point}, {hit.distance:0.0} m." : "Looking at nothing.";
        }

        private static ShopListing Listing(string item) => ShopInterface.AllShops.SelectMany(s => s.Listings).FirstOrDefault(l => Same(l.Item.Name, item) || Same(l.Item.ID, item));

        public string Buy(string item, int n)
        {
            var l = Listing(item);
            if (l == null) return $"No shop sells \"{item}\".";
            var m = MoneyManager.Instance;
            float cost = l.Price * n;
            // Cash if the pockets hold enough, else the card.
            if (m.cashBalance >= cost) m.ChangeCashBalance(-cost);
            else if (m.onlineBalance >= cost) m.CreateOnlineTransaction(l.Item.Name, -l.Price, n, "Shop");
            else return $"{n} {l.Item.Name} cost ${cost:N0}; you have ${m.cashBalance:N0} on you and ${m.onlineBalance:N0} in the bank.";
            PlayerSingleton<PlayerInventory>.Instance.AddItemToInventory(new ItemInstance(l.Item, n));
            return $"Bought {n} {l.Item.Name} for ${cost:N0}.";
        }

        public string Equip(string item)
        {
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            int i = inv.Slots.FindIndex(s => s.ItemInstance != null && (Same(s.ItemInstance.Name, item) || Same(s.ItemInstance.ID, item)));
            inv.EquippedIndex = i;
            Frame();
            return i < 0 ? "Holding nothing." : $"Holding {inv.Slots[i].ItemInstance.Name} ({inv.Slots[i].ItemInstance.Quantity}).";
        }

        public string Money() => $"Cash ${MoneyManager.Instance.cashBalance:N0}, bank ${MoneyManager.Instance.onlineBalance:N0}.";
        public void SetCash(float v) => MoneyManager.Instance.cashBalance = v;
        public void SetBank(float v) => MoneyManager.Instance.onlineBalance = v;

        /// <summary>Sets the day and time of day (24-hour HHMM).</summary>
        public string Clock(int day, int hhmm)
        {
            TimeManager.Instance.ElapsedDays = day; TimeManager.Instance.CurrentTime = hhmm; _minute = 0f;
            Frame();
            return $"Day {day + 1}, {hhmm / 100:00}:{hhmm % 100:00}.";
        }

        // ------------------------------------------------------------------ the Benzies and the town

        private static Il2CppScheduleOne.Cartel.Cartel Benzies => NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance;

        public string SetBenzies(ECartelStatus s) { Benzies.Status = s; return "The Benzies are " + s + "."; }

        public string SetInfluence(int region, float v)
        {
            if (region < 0 || region > 5) return "Regions are 0 to 5.";
            Benzies.Influence.Regions[region] = Mathf.Clamp01(v);
            return $"Benzies influence in {RegionNames[region]}: {Benzies.Influence.Regions[region]:0.00}.";
        }

        /// <summary>A Benzies deal starts (or ends) in a region.</summary>
        public string Deal(int region, bool on)
        {
            var a = Benzies.Activities.RegionalActivities?.FirstOrDefault(x => (int)x.Region == region);
            if (a == null) return "No such region.";
            a.CurrentActivity = on ? new CartelCustomerDeal { IsActive = true } : null;
            // The dealer the Benzies put to work is on his feet.
            if (on) a.CartelDealer.Health.Revive();
            return on ? $"The Benzies' dealer starts dealing in {RegionNames[region]}." : $"The Benzies' deal in {RegionNames[region]} is over.";
        }

        /// <summary>Knocks out everyone of the Benzies who is out, or one NPC by goon slot or id.</summary>
        public string KnockOut(string who)
        {
            var down = new List<NPC>();
            if (who == "benzies") down.AddRange(NPCManager.NPCRegistry.Where(n => n is CartelGoon or CartelDealer && n.gameObject.activeInHierarchy && n.IsConscious));
            else if (who.StartsWith("goon ") && int.TryParse(who[5..], out var k) && k >= 0 && k < S1API.Entities.NPC.All.Count) down.Add(S1API.Entities.NPC.All[k].gameObject.GetComponent<NPC>());
            else down.AddRange(NPCManager.NPCRegistry.Where(n => n.ID == who));
            foreach (var n in down) n.Health.KnockOut();
            Frame();
            return down.Count == 0 ? "Nobody to knock out." : "Knocked out: " + string.Join(", ", down.Select(n => n.FullName)) + ".";
        }

        public string SetDealerCash(string who, float cash)
        {
            var d = Dealer.AllPlayerDealers.FirstOrDefault(x => Same(x.ID, who) || Same(x.FirstName, who) || Same(x.FullName, who));
            if (d == null) return "No such dealer.";
            d.SetCash(cash);
            return $"{d.FullName} holds ${cash:N0}.";
        }

        public string Turf(string what, string a, string b)
        {
            switch (what)
            {
                case "name": FortifyTurfWars.Turf.State.CrewName = a; break;
                case "colour": FortifyTurfWars.Turf.State.CrewColour = int.Parse(a); break;
                case "block":
                    int r = int.Parse(a), owner = int.Parse(b);
                    FortifyTurfWars.Turf.Blocks.RemoveAll(x => x.Region == r);
                    FortifyTurfWars.Turf.Blocks.Add(new Block { Region = r, Owner = owner });
                    break;
                default: return "turf name N | colour C | block R OWNER";
            }
            return $"Turf Wars crew: {FortifyTurfWars.Turf.State.CrewName}, colour {FortifyTurfWars.Turf.State.CrewColour}; blocks: " +
                   string.Join(", ", FortifyTurfWars.Turf.Blocks.Select(x => $"{RegionNames[x.Region]} held by {(x.Owner == 0 ? "you" : "crew " + x.Owner)}"));
        }
    }
}
