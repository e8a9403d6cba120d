/*
 * Registers the mod with MelonLoader. On initialisation it hooks into the shared Host helper,
 * creates two preferences, registers the flag item and its handlers, and sets Ok only if every
 * step succeeds. Loaded and Unloaded, passed to Host.Init, restore the cartel on entering a save
 * and reset each subsystem on leaving. OnUpdate drives the subsystems each frame once Host.Update
 * allows it. OnGUI draws a startup warning, the cartel book or the war banner. Exceptions from
 * both OnUpdate and OnGUI are logged at most once every 30 seconds.
 */
using System;
using FybCommon;
using MelonLoader;
using UnityEngine;
using WoodKit;

[assembly: MelonInfo(typeof(CartelRising.CartelCore), "Cartel Rising", "1.0.0", "Fortify")]

namespace CartelRising
{
    /// <summary>Cartel Rising: your cartel, its colours, its crew, and the Benzies on the other side of town.</summary>
    public sealed class CartelCore : MelonMod
    {
        /// <summary>
        /// Assigned before the try so the catch below can still log a failed setup.
        /// </summary>
        internal static MelonLogger.Instance Log;
        internal static bool Ok;

        private static MelonPreferences_Entry<int>   _cooldown;
        private static MelonPreferences_Entry<float> _price;
        private static float _warnUntil;

        /// <summary>
        /// Falls back to 24 hours before the preference exists, and clamps to 1-168 whatever the
        /// config file says.
        /// </summary>
        internal static int CooldownHours => Mathf.Clamp(_cooldown?.Value ?? 24, 1, 168);
        /// <summary>
        /// Clamped to 0-10, where 0 makes those costs free.
        /// </summary>
        internal static float PriceScale  => Mathf.Clamp(_price?.Value ?? 1f, 0f, 10f);

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            try
            {
                Host.Init(this, "CartelRising", "Cartel Rising", "cr_", null, Loaded, Unloaded);
                var cfg = MelonPreferences.GetCategory("CartelRising");
                _cooldown = cfg.CreateEntry("HitCooldownHours", 24, "Hours between hits", "In-game hours your people lie low after a hit before the next one can go down (1-168).");
                _price    = cfg.CreateEntry("PriceMultiplier", 1f,  "Price multiplier",   "Multiplies what goons, wages, weapons and vests cost (1 = normal, 0 = free). The flag's shop price changes after a game restart.");
                Kit.PriceMultiplier = () => PriceScale;
                Kit.DevGiveKey = KeyCode.None;

                FortifyApi.SetNotifyIcon("m1911");
                // Writes the cartel into the game's save data just before each save.
                FortifyApi.BeforeSave += Cartel.Save;

                Catalog.Add(Flags.Spec());
                Kit.Use["cr_flag"] = Flags.TryUse;
                Kit.Created += Flags.Created;
                Kit.Busy = () => Book.IsOpen;
                Host.WhereToBuyNote = "Cartel Rising: open the Cartel app on your phone to found your cartel. Cartel Flags are at Dan's Hardware and Handy Hank's Hardware.";
                // Set last, so Ok is true only if every registration above succeeded.
                Ok = true;
                Host.Ok = true;
                Log.Msg("Cartel Rising loaded. Open the Cartel app on your phone to found your cartel.");
            }
            catch (Exception e)
            {
                Ok = false;
                Log.Error("Cartel Rising couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
            }
        }

        /// <summary>
        /// After a failed startup, entering the Main scene opens a 45-second window for the warning
        /// box.
        /// </summary>
        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        { if (!Ok && sceneName == "Main") _warnUntil = Time.unscaledTime + 45f; }

        private static void Loaded()
        {
            Cartel.Load();
            Links.Reset();
            Arms.FindMelee();
        }

        private static void Unloaded()
        {
            Book.Reset();
            War.Reset();
            Crew.Reset();
            Streets.Reset();
            Tags.Reset();
            Flags.Reset();
            Links.Reset();
            Cartel.Reset();
        }

        public override void OnUpdate()
        {
            // When Host.Update returns false, the whole frame is skipped.
            if (!Host.Update()) return;
            try
            {
                Book.Update();
                Cartel.UpdateShare();
                Streets.Update();
                Flags.Update();
                Tags.Update();
                // Crew, war and link logic waits for the save data to be ready, except for guests,
                // who run it straight away.
                if (FortifyApi.DataReady || FortifyApi.IsGuest)
                {
                    Crew.Update();
                    War.Update();
                    War.UpdateCleanup();
                    Links.Update();
                }
                CartelApp.Tick();
            }
            catch (Exception e)
            {
                // A fault that repeats every frame is logged at most once every 30 seconds.
                if (Time.unscaledTime - _warnedAt > 30f) { _warnedAt = Time.unscaledTime; Log.Warning("Cartel: " + e.Message); }
            }
        }

        public override void OnGUI()
        {
            if (!Ok)
            {
                // After a failed startup, only the warning is drawn, and only inside its window.
                if (Time.unscaledTime < _warnUntil)
                    try
                    {
                        var r = new Rect(Screen.width * 0.5f - 330, 120, 660, 54);
                        GUI.color = new Color(1f, 0.6f, 0.4f);
                        GUI.Box(r, "Cartel Rising couldn't start.\nIt needs S1API (Bars fork) 3.2.3 or newer. Details are in MelonLoader/Latest.log.");
                        GUI.color = Color.white;
                    }
                    catch { }
                return;
            }
            if (!FortifyApi.InGame) return;
            try
            {
                // While the book is open it takes over the GUI, and the banner and hint are
                // skipped.
                if (Book.IsOpen) { Book.Draw(); return; }
                if (!string.IsNullOrEmpty(War.Banner))
                {
                    var r = new Rect(Screen.width * 0.5f - 330, 86, 660, 34);
                    // A strap in the cartel's colours.
                    FortifyApi.UiFill(r, new Color(Cartel.Primary.r * 0.4f, Cartel.Primary.g * 0.4f, Cartel.Primary.b * 0.4f, 0.85f));
                    FortifyApi.UiFrame(r, Cartel.Primary, 2f);
                    FortifyApi.UiText(r, War.Banner, 18, Color.white, TextAnchor.MiddleCenter, true);
                }
                Host.DrawHint();
            }
            catch (Exception e)
            {
                if (Time.unscaledTime - _warnedAt > 30f) { _warnedAt = Time.unscaledTime; Log.Warning("Cartel: " + e.Message); }
            }
        }

        /// <summary>
        /// Starts at -100 so the first error is logged immediately.
        /// </summary>
        private static float _warnedAt = -100f;
    }
}
