using System.Collections.Generic;
using System.IO;
using System.Linq;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI;
using S1API.PhoneApp;
using StandIn;
using UnityEngine;
using Xunit;

// The mod's state is static, as it is in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CartelRising.Tests;

/// <summary>The game stand-in with the mod loaded, started once for the whole run as the game starts a mod once.</summary>
internal static class Play
{
    public static readonly List<string> Log = new();
    public static readonly Game G;
    public static MoneyManager Money => MoneyManager.Instance;
    private static int _seen;

    static Play()
    {
        var dir = Directory.CreateTempSubdirectory("cartel").FullName;
        // Out of range on purpose: the mod holds it to 168.
        File.WriteAllText(Path.Combine(dir, "prefs.cfg"), "[CartelRising]\nHitCooldownHours = 500\n");
        G = Game.Boot(new GameOptions { Save = Path.Combine(dir, "first"), Prefs = Path.Combine(dir, "prefs.cfg"), TurfWars = true }, Log.Add);
    }

    /// <summary>A new game in a save folder of its own; returns the folder.</summary>
    public static string Fresh()
    {
        var dir = Directory.CreateTempSubdirectory("save").FullName;
        // Turf Wars keeps a crew of its own per save: a new game has none.
        FortifyTurfWars.Turf.State = new FortifyTurfWars.TurfSave { CrewColour = -1 };
        FortifyTurfWars.Turf.Blocks.Clear();
        G.UseSave(dir);
        // The phone app refreshes once a second.
        G.Wait(1.1f);
        Log.Clear();
        _seen = NotificationsManager.Instance.Sent.Count;
        return dir;
    }

    /// <summary>The notices since the save was made.</summary>
    public static List<string> Notices() => NotificationsManager.Instance.Sent.Skip(_seen).Select(n => n.Title + ": " + n.Text).ToList();

    public static IEnumerable<string> Screen() => GUI.LastFrame.Where(d => d.Text != null).Select(d => d.Text);

    public static List<string> Phone() => PhoneApp.Built.SelectMany(a => a.Screen.GetComponentsInChildren<UnityEngine.UI.Text>()).Select(t => t.text).ToList();

    /// <summary>Founds the cartel from the phone, as a new player does; the book stays open on the Crew page.</summary>
    public static void Found(string name = "Los Lobos")
    {
        G.OpenPhone();
        G.Tap("Found your cartel");
        G.Wait(0.6f);
        G.Type(name);
        G.Press(0.1f, KeyCode.Return);
    }

    /// <summary>On the Crew page: picks the goon and hires him.</summary>
    public static void Hire(int slot)
    {
        G.Click(Roster.All[slot].Display);
        G.Click("Hire for");
    }

    public static void OpenBook()
    {
        G.OpenPhone();
        G.Wait(1.1f);
        G.Tap("Open the cartel book");
        G.Wait(0.6f);
    }

    public static void Close() { if (Book.IsOpen) G.Press(0.1f, KeyCode.Escape); }

    /// <summary>Buys a flag and plants it at a point, from two metres off.</summary>
    public static void Plant(float x, float z)
    {
        Close();
        G.Buy("Cartel Flag", 1);
        G.Equip("Cartel Flag");
        G.Goto(x - 2f, z);
        G.Look(new Vector3(x, 0f, z));
        G.Press(0.1f, KeyCode.Mouse0);
    }

    /// <summary>The middle of the n-th button without a label on the last frame (swatches, rows).</summary>
    public static string Blank(int n)
    {
        var b = GUI.LastFrame.Where(d => d.Kind == Drawn.Button && string.IsNullOrEmpty(d.Text)).ElementAt(n);
        return $"{b.Rect.center.x} {b.Rect.center.y}";
    }
}
