// Stand-in for S1API, the modding library over the game: money, time, the rival cartel, phone apps, UI helpers.
// PhoneApp subclasses in loaded mods are found and built the way the library does it, when a save's scene loads.
using System;
using System.Collections.Generic;
using System.Reflection;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using MelonLoader;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace S1API.Money
{
    public static class Money
    {
        private static MoneyManager M => MoneyManager.Instance ?? throw new InvalidOperationException("No money manager yet.");
        public static float GetCashBalance() => M.cashBalance;
        public static float GetOnlineBalance() => M.onlineBalance;
        public static void ChangeCashBalance(float amount) => M.ChangeCashBalance(amount);
        public static void CreateOnlineTransaction(string name, float unitAmount, float quantity, string note) => M.CreateOnlineTransaction(name, unitAmount, quantity, note);
    }
}

namespace S1API.GameTime
{
    public static class TimeManager
    {
        private static Il2CppScheduleOne.GameTime.TimeManager T => Il2CppScheduleOne.GameTime.TimeManager.Instance ?? throw new InvalidOperationException("No time manager yet.");
        public static int CurrentTime => T.CurrentTime;
        public static int ElapsedDays => T.ElapsedDays;
        /// <summary>1430 becomes 870.</summary>
        public static int GetMinutesFrom24HourTime(int hhmm) => hhmm / 100 * 60 + hhmm % 100;
    }
}

namespace S1API.Cartel
{
    public enum CartelStatus { Unknown = 0, Truced = 1, Hostile = 2, Defeated = 3 }

    public sealed class Cartel
    {
        private readonly Il2CppScheduleOne.Cartel.Cartel _game;
        private Cartel(Il2CppScheduleOne.Cartel.Cartel game) { _game = game; }
        public static Cartel Instance => NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance is { } c ? new Cartel(c) : null;
        public void SetStatus(CartelStatus status, bool resetTimer) => _game.SetStatus((Il2CppScheduleOne.Cartel.ECartelStatus)(int)status, resetTimer);
    }
}

namespace S1API.Utils
{
    public static class EventHelper
    {
        public static void AddListener(Action listener, UnityEvent unityEvent) => unityEvent.AddListener(new UnityAction(listener));
    }
}

namespace S1API.UI
{
    public static class UIFactory
    {
        private static GameObject Node(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }

        public static GameObject Panel(string name, Transform parent, Color background)
        {
            var go = Node(name, parent);
            go.AddComponent<Image>().color = background;
            return go;
        }

        public static Text Text(string name, string content, Transform parent, int fontSize = 14, TextAnchor anchor = TextAnchor.UpperLeft, FontStyle style = FontStyle.Normal)
        {
            var t = Node(name, parent).AddComponent<Text>();
            t.text = content; t.fontSize = fontSize; t.alignment = anchor; t.fontStyle = style;
            return t;
        }

        public static (GameObject, Button, Text) ButtonWithLabel(string name, string label, Transform parent, Color background, float width, float height)
        {
            var go = Panel(name, parent, background);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            var button = go.AddComponent<Button>();
            var text = Text(name + "Label", label, go.transform, 16, TextAnchor.MiddleCenter);
            return (go, button, text);
        }
    }
}

namespace S1API.PhoneApp
{
    public abstract class PhoneApp
    {
        /// <summary>The apps built for the loaded save, with their screens.</summary>
        public static readonly List<(PhoneApp App, GameObject Screen)> Built = new();

        protected abstract string AppName { get; }
        protected abstract string AppTitle { get; }
        protected abstract string IconLabel { get; }
        protected abstract string IconFileName { get; }
        protected virtual Sprite IconSprite => null;
        public string Title => AppTitle;

        protected virtual void OnCreated() { }
        protected abstract void OnCreatedUI(GameObject container);

        /// <summary>When a save's scene loads: every PhoneApp subclass in the registered mods is built on the phone.</summary>
        public static void BuildAll(Transform phone)
        {
            Built.Clear();
            foreach (var type in Library.Subclasses<PhoneApp>())
            {
                var app = (PhoneApp)Activator.CreateInstance(type, true);
                var screen = new GameObject(app.AppName);
                screen.AddComponent<RectTransform>();
                screen.transform.SetParent(phone, false);
                _ = app.IconSprite;
                app.OnCreated();
                app.OnCreatedUI(screen);
                Built.Add((app, screen));
            }
        }
    }

    internal static class Library
    {
        internal static IEnumerable<Type> Subclasses<T>()
        {
            foreach (var melon in MelonBase.RegisteredMelons)
            {
                Type[] types;
                try { types = melon.MelonAssembly.Assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (var t in types)
                    if (!t.IsAbstract && typeof(T).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) != null) yield return t;
            }
        }
    }
}
