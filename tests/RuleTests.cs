/*
 * Checks, one rule at a time, what the jobs rest on: clock wording, look encoding and resolving,
 * the host-to-guest share, paying, hit planning, the daily street jobs, which flag is the HQ, the
 * Turf Wars link and the naming box. Guest checks run inside AsGuest, which joins a session of its
 * own and always quits and reloads at the end. Send briefly plays host to post a share line.
 */
using System;
using System.IO;
using Il2CppFishNet;
using Il2CppScheduleOne.Cartel;
using UnityEngine;
using Xunit;
using static CartelRising.Tests.Play;

namespace CartelRising.Tests;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void Clock_ReadsTheGameTimeAndWritesTimesAndSpans()
    {
        Fresh();
        G.Clock(2, 1430);
        // 14:30 is 870 minutes past midnight, so day 2 at 14:30 is 2 × 1440 + 870 = 3,750.
        Assert.Equal(2 * 1440 + 870, Clock.Now);
        Assert.Equal(("12:00 AM", "12:30 PM", "11:30 PM"), (Clock.TimeText(0), Clock.TimeText(750), Clock.TimeText(-30)));
        Assert.Equal("today 9:00 PM", Clock.When(2 * 1440 + 21 * 60));
        Assert.Equal("tomorrow 1:05 AM", Clock.When(3 * 1440 + 65));
        Assert.Equal("day 5, 7:00 AM", Clock.When(4 * 1440 + 420));
        Assert.Equal("today 7:00 AM", Clock.When(420));
        // Spans round: 90 minutes shows as 2 h, 47 hours stays in hours, and 60 hours, 2.5 days,
        // shows as 3 days.
        Assert.Equal(("now", "45 min", "2 h", "47 h", "3 days"), (Clock.Span(0), Clock.Span(45), Clock.Span(90), Clock.Span(47 * 60), Clock.Span(60 * 60)));
    }

    [Fact]
    public void Looks_EncodeAndDecodeALook_ShortStringsReadAsNone()
    {
        var look = new GoonLook { First = "Ri~co", Hair = "Mohawk", HairColor = 3, Beard = Looks.NoneKey, Height = 1.04f, Weight = 0.5f };
        // The round trip drops the ~ from the first name. Fields left unset come back as null or
        // -1, and the none key reads back as None.
        var back = Looks.Decode(Looks.Encode(look));
        Assert.Equal(("Rico", null, "Mohawk", 3, -1, "None", 1.04f, 0.5f), (back.First, back.Last, back.Hair, back.HairColor, back.TopColor, back.Beard, back.Height, back.Weight));
        // Three fields are too few, so decoding gives null. The longer string still decodes, and
        // the x where the hair colour goes reads as 0.
        Assert.Null(Looks.Decode("a~b~c"));
        Assert.Equal(0, Looks.Decode("~~~~x~~~~~~~~~~~~").HairColor);
    }

    [Fact]
    public void Looks_ResolveKeepsRequiredSlots_ClearsOptionalOnes_AndHoldsTheBuild()
    {
        var into = new Recruit();
        var d = Roster.Defaults[0];
        // An unknown hair falls back to the default, while an unknown jacket and the none-key neck
        // are cleared. Hair colour 99 falls back too, and height 2 is held to 1.1 while weight 0
        // is kept.
        Looks.Resolve(into, d, new GoonLook { Hair = "No such", Jacket = "No such", Neck = Looks.NoneKey, HairColor = 99, Height = 2f, Weight = 0f });
        Assert.Equal((d.Hair, null, null, d.HairColor, 1.1f, 0f), (into.Hair, into.Jacket, into.Neck, into.HairColor, into.Height, into.Weight));
    }

    [Fact]
    public void Looks_TheShareCarriesEightSlots_AndAGuestTakesThem()
    {
        Fresh();
        Cartel.S.Goons[2].Look = new GoonLook { Hair = "Afro" };
        var share = Looks.ToShare();
        // The share is eight ;-separated slots, all empty except goon 2's encoded look.
        Assert.Equal(";;" + Looks.Encode(Cartel.S.Goons[2].Look) + ";;;;;", share);
        AsGuest(session =>
        {
            // The first take changes the roster and returns true, while the same share again
            // returns false. Back on the host, the roster's hair is the default again.
            Assert.True(Looks.FromShare(share));
            Assert.False(Looks.FromShare(share));
            Assert.EndsWith("/Afro", Roster.All[2].Hair);
        });
        Assert.Equal(Roster.Defaults[2].Hair, Roster.All[2].Hair);
    }

    [Fact]
    public void Cartel_AGuestMirrorsTheHostsLine_ClampingItsNumbers_AndIgnoresAShortOne()
    {
        AsGuest(session =>
        {
            Send(session, "1|Los Lobos|15|-2|x|2 goons.");
            G.Wait(1.2f);
            // 15 is held to 11, -2 to 0, and the unreadable emblem reads as 0. The two-field line
            // that follows is ignored, so the name stays.
            Assert.Equal((true, "Los Lobos", 11, 0, 0, "2 goons."), (Cartel.Founded, Cartel.Name, Cartel.PrimaryIndex, Cartel.SecondaryIndex, Cartel.EmblemIndex, Cartel.GuestSummary));
            Send(session, "0|Broken");
            G.Wait(1.2f);
            Assert.Equal((true, "Los Lobos"), (Cartel.Founded, Cartel.Name));
        });
    }

    /// <summary>Runs the check on this machine joined as a guest to a session of its own.</summary>
    private static void AsGuest(Action<string> check)
    {
        var session = Directory.CreateTempSubdirectory("session").FullName;
        Fresh();
        G.Quit();
        InstanceFinder.Start(session, true);
        G.Load();
        try { check(session); }
        finally { G.Quit(); InstanceFinder.Start(null, false); G.Load(); }
    }

    /// <summary>The host's share puts a line in the session.</summary>
    private static void Send(string session, string line)
    {
        InstanceFinder.Start(session, false);
        FybCommon.FortifyApi.ShareState("cartelrising", line);
        InstanceFinder.Start(session, true);
    }

    [Fact]
    public void Cash_RefusesWhatItCantCover_AndLetsACentOfRoundingGo()
    {
        Fresh();
        Money.cashBalance = 100f; Money.onlineBalance = 50f;
        // 151 is more than 100 + 50, so nothing is taken. 99.995 is within a cent of 100, so that
        // spend goes through and leaves the bank untouched.
        Assert.False(Cash.Spend(151f, "too much"));
        Assert.Equal((100f, 50f), (Money.cashBalance, Money.onlineBalance));
        Money.cashBalance = 99.995f; Money.onlineBalance = 0f;
        Assert.True(Cash.Spend(100f, "a cent short"));
        Assert.Equal(0f, Money.onlineBalance);
    }

    [Fact]
    public void War_CanPlanSaysWhyNot()
    {
        Fresh();
        string why;
        Assert.False(War.CanPlan(out why)); Assert.Equal("Found your cartel first.", why);
        Found();
        Assert.False(War.CanPlan(out why)); Assert.StartsWith("The Benzies haven't made their move", why);
        G.SetBenzies(ECartelStatus.Defeated);
        Assert.False(War.CanPlan(out why)); Assert.StartsWith("The Benzies are finished.", why);
        G.SetBenzies(ECartelStatus.Hostile);
        Assert.False(War.CanPlan(out why)); Assert.Equal("Put at least one goon on the hit squad.", why);
        Hire(0); G.Click("Hit squad");
        Assert.True(War.CanPlan(out _));
        War.Plan(2, 22);
        Assert.False(War.CanPlan(out why)); Assert.Equal("A hit is already planned.", why);
        War.CallOff();
        Cartel.S.NextHit = Clock.Now + 90;
        Assert.False(War.CanPlan(out why)); Assert.Equal("Lie low first: the next hit can go down in 2 h.", why);
    }

    [Fact]
    public void War_AHitGoesTheNextTimeItsHourComes_HalfAnHourAheadAtLeast()
    {
        Fresh();
        G.SetBenzies(ECartelStatus.Hostile);
        Found();
        Hire(0); G.Click("Hit squad");
        G.Clock(3, 2150);
        // At 21:50 on day 3, 22:00 is only 10 minutes off, under half an hour, so the plan lands
        // on day 4: 4 × 1440 + 1320 = 7,080.
        War.Plan(2, 22);
        Assert.Equal(4 * 1440 + 22 * 60, Cartel.S.Plan.At);
    }

    [Fact]
    public void Streets_EachDailyJobRunsOnceADay_AndAGoonUnpaidTwiceMoreWalks()
    {
        Fresh();
        Found();
        Hire(0);
        Close();
        Money.cashBalance = 0f; Money.onlineBalance = 0f;
        G.Clock(1, 800);
        G.Wait(3f);
        // Day 1's unpaid run leaves loyalty at 45, and a second wait on the same day leaves it
        // there. He is still hired after day 2's unpaid run and gone after day 3's.
        Assert.Equal(45, Cartel.S.Goons[0].Loyalty);
        G.Wait(3f);
        Assert.Equal(45, Cartel.S.Goons[0].Loyalty);
        G.Clock(2, 800);
        G.Wait(3f);
        Assert.True(Cartel.S.Goons[0].Hired);
        G.Clock(3, 800);
        G.Wait(3f);
        Assert.False(Cartel.S.Goons[0].Hired);
        Assert.Contains(Notices(), n => n.EndsWith("walked out. Nobody works for free."));
    }

    [Fact]
    public void Flags_TheHqIsTheFlagAtTheSavedSpot_ElseTheFirst()
    {
        Fresh();
        Found();
        Plant(12f, 10f);
        Plant(32f, 10f);
        var (first, second) = (Flags.All[0], Flags.All[1]);
        Assert.Same(first, Flags.Hq);
        Cartel.S.Hq = new[] { 32f, 10f };
        Assert.Same(second, Flags.Hq);
        Cartel.S.Hq = new[] { 100f, 100f };
        // No flag stands at the saved spot, so the first flag is the HQ and the saved key is
        // rewritten to its spot.
        Assert.Same(first, Flags.Hq);
        Assert.Equal(Flags.Key(first), Cartel.S.Hq);
        G.Look(new Vector3(12.2f, 1.5f, 10f));
        G.Goto(10f, 10f);
        G.Look(new Vector3(12.2f, 1.5f, 10f));
        G.Press(1.5f, KeyCode.Mouse1);
        Assert.Same(second, Flags.Hq);
    }

    [Fact]
    public void Links_OurChangesGoToTurfWars_AndOnLoadOursWins()
    {
        Fresh();
        Found("Los Lobos");
        Cartel.Found("Los Lobos", 9, 7, 0);
        Assert.Equal(2, FortifyTurfWars.Turf.State.CrewColour);   // Royal Blue is nearest Turf Wars' purple
        G.Save();
        G.Quit();
        FortifyTurfWars.Turf.State.CrewName = "Night Owls";
        G.Load();
        G.Wait(3.5f);
        Assert.Equal("Los Lobos", FortifyTurfWars.Turf.State.CrewName);
    }

    [Fact]
    public void Book_TheNameSkipsLeadingAndDoubleSpaces_TakesBackspace_AndStopsAt22()
    {
        Fresh();
        G.OpenPhone();
        G.Tap("Found your cartel");
        G.Wait(0.6f);
        // Leading and double spaces are skipped, giving Los Lobos. A backspace and ! make Los
        // Lobo!, nine characters, so only 13 of the 21 letters typed later fit under the cap of
        // 22.
        G.Type("  Los  Lobos");
        Assert.True(Il2CppScheduleOne.GameInput.IsTyping);
        G.Press(0.1f, KeyCode.Backspace);
        G.Type("!");
        G.Press(0.1f, KeyCode.Return);
        Assert.Equal("Los Lobo!", Cartel.S.Name);
        Assert.False(Il2CppScheduleOne.GameInput.IsTyping);
        G.Click("Overview");
        G.Click("Change name, colours, emblem");
        G.Type("abcdefghijklmnopqrstu");
        G.Click("Save");
        Assert.Equal("Los Lobo!abcdefghijklm", Cartel.S.Name);
    }
}
