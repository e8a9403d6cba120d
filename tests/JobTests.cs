using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;
using WoodKit;
using Xunit;
using static CartelRising.Tests.Play;

namespace CartelRising.Tests;

/// <summary>One test a job, each through the mod as the game stand-in runs it.</summary>
public class JobTests
{
    private static Il2CppScheduleOne.NPCs.NPC Goon(int slot) => Crew.Npcs[slot].Native;

    [Fact]
    public void Start_PutsTheFlagInTheHardwareStoresAndGivesNoticesTheHandgunIcon()
    {
        Fresh();
        Assert.True(CartelCore.Ok);
        Assert.All(ShopInterface.AllShops.Where(s => s.ShopName.Contains("Hardware")), s => Assert.Contains(s.Listings, l => l.Item.ID == "cr_flag" && l.Price == 400f));
        Assert.DoesNotContain(ShopInterface.AllShops.Single(s => s.ShopName == "Gas-Mart").Listings, l => l.Item.ID == "cr_flag");
        Found();
        // The notice sent on founding is the newest one, and it must carry the very icon object of
        // the m1911 item, not an equal copy.
        Assert.Same(Registry.GetItem("m1911").Icon, NotificationsManager.Instance.Sent[^1].Icon);
    }

    [Fact]
    public void Start_AFailedStartShowsItsErrorOnScreen()
    {
        Fresh();
        // Ok is static and later tests read it, so the finally block sets it back to true even
        // when an assert fails.
        CartelCore.Ok = false;
        try
        {
            // The scene hook is called by hand for scene Main at index 1, so the mod starts again
            // while Ok is false. The frame then puts the error box in GUI.LastFrame.
            G.Mods.OfType<CartelCore>().Single().OnSceneWasInitialized(1, "Main");
            G.Frame();
            Assert.Contains(GUI.LastFrame, d => d.Kind == Drawn.Box && d.Text.StartsWith("Cartel Rising couldn't start."));
        }
        finally { CartelCore.Ok = true; }
    }

    [Fact]
    public void Save_TheCartelIsWrittenOnSaveReadOnLoadClearedOnLeavingAndFreshWhenUnreadable()
    {
        var dir = Fresh();
        Found("Los Lobos");
        // Quitting must clear the cartel, so after Save, Quit and Load the name can only have come
        // back from the save file.
        G.Save();
        G.Quit();
        Assert.False(Cartel.S.Founded);
        G.Load();
        Assert.Equal("Los Lobos", Cartel.S.Name);

        // The outer JSON is valid but the Cartel string inside it is not, so the load fails on the
        // inner text. It must then log the failure and leave the cartel unfounded.
        File.WriteAllText(Path.Combine(dir, "CartelRising.json"), "{\"Cartel\":\"{not json\"}");
        G.UseSave(dir);
        Assert.False(Cartel.S.Founded);
        Assert.Contains(Log, l => l.Contains("Couldn't read the saved cartel"));
    }

    [Fact]
    public void Phone_BriefsBeforeAndAfterFoundingAndItsButtonOpensTheBook()
    {
        Fresh();
        G.OpenPhone();
        Assert.True(Phone().Contains("START A CARTEL"), string.Join("\n", Log));
        G.Tap("Found your cartel");
        G.Wait(0.6f);
        Assert.True(Book.IsOpen);
        Assert.Equal("The player can't move: a menu is open.", G.Goto(0f, 0f));
        G.Type("Los Lobos");
        G.Press(0.1f, KeyCode.Return);
        Close();
        G.Wait(1.1f);
        Assert.Contains("LOS LOBOS", Phone());
        Assert.Contains(Phone(), t => t.Contains("No HQ yet"));
        G.Tap("Open the cartel book");
        Assert.True(Book.IsOpen);
    }

    [Fact]
    public void Founding_TakesTheTypedNameColoursAndEmblem_AndARenameCanBeCancelled()
    {
        Fresh();
        G.OpenPhone();
        G.Tap("Found your cartel");
        G.Wait(0.6f);
        G.Type("Los Lobos!");
        G.Click(Blank(2));        // main colour: Purple
        // A guest clamps a colour index of 15 to 11, so there are twelve colours, and blank 12 + 5
        // is second colour 5.
        G.Click(Blank(12 + 5));   // second colour: White
        G.Click("Star");
        // The preview is the last texture drawn this frame. It must match, pixel for pixel, the
        // banner Art builds for this name with main colour 2, second colour 5 and emblem 1, the
        // Star.
        var preview = (Texture2D)GUI.LastFrame.Last(d => d.Kind == Drawn.Texture).Texture;
        Assert.Equal(Art.Banner(320, 200, "Los Lobos!", 2, 5, 1).GetPixels32(), preview.GetPixels32());
        G.Click("Found the cartel");
        Assert.Equal(("Los Lobos!", 2, 5, 1), (Cartel.S.Name, Cartel.S.Primary, Cartel.S.Secondary, Cartel.S.Emblem));

        G.Click("Overview");
        G.Click("Change name, colours, emblem");
        G.Type("XY");
        G.Press(0.1f, KeyCode.Escape);
        Assert.Equal("Los Lobos!", Cartel.S.Name);
        Assert.True(Book.IsOpen);
    }

    [Fact]
    public void Overview_ShowsTheBannerTheHqAndTheTallies()
    {
        Fresh();
        Found();
        Plant(12f, 10f);
        OpenBook();
        G.Click("Overview");
        Assert.Contains(GUI.LastFrame, d => d.Kind == Drawn.Texture && d.Texture.width == 320);
        // A flag at (12, 10) lies in Downtown and, as the only flag, is the HQ; no hit has been
        // fought yet, so the tally reads 0 won of 0.
        Assert.Contains("Downtown (1 flag planted)", Screen());
        Assert.Contains("0 won of 0", Screen());
    }

    [Fact]
    public void Hire_PaysTheScaledPriceFromPocketsThenBank()
    {
        Fresh();
        Found();
        Money.cashBalance = 1000f; Money.onlineBalance = 4000f;
        Hire(0);   // $3,200: $1,000 cash and $2,200 from the bank
        Assert.True(Cartel.S.Goons[0].Hired);
        Assert.Equal((0f, 1800f), (Money.cashBalance, Money.onlineBalance));
        Hire(2);   // $2,400 is more than is left
        Assert.False(Cartel.S.Goons[2].Hired);
    }

    [Fact]
    public void Jobs_SendEachGoonWhereHisJobIs()
    {
        Fresh();
        Found();
        Hire(0);
        Hire(1);
        // Hire leaves the hired goon's page open, so Bodyguard goes to goon 1, while goon 0 keeps
        // the job that sends him to the HQ.
        G.Click("Bodyguard");
        Close();
        Plant(12f, 10f);
        G.Wait(12f);
        var hq = Flags.Hq;
        Assert.True((Goon(0).transform.position - Flags.StandSpot(hq, 0)).magnitude < 1.5f, "at the HQ");
        Assert.True((Goon(1).transform.position - Player.Local.transform.position).magnitude < 6f, "at the player's back");

        OpenBook();
        G.Click("Crew");
        G.Click(Roster.All[0].Display);
        G.Click("Patrol");
        // Downtown is region 2, which the Region check reads; the new destination must lie within
        // 3 m of one of its street spots.
        G.Click("Downtown 30%");
        Close();
        G.Wait(12f);
        Assert.Equal(2, Cartel.S.Goons[0].Region);
        Assert.Contains(Streets.Get(2).Spots, s => (s - Goon(0).Movement.Destination.Value).magnitude < 3f);
    }

    [Fact]
    public void Arms_ArmTheGoonAndAVestToughensHim()
    {
        Fresh();
        Found();
        Hire(0);
        G.Click("M1911 $1,200");
        G.Click("Bulletproof vest $1,500");
        Assert.Equal(("M1911", true), (Cartel.S.Goons[0].Arm, Cartel.S.Goons[0].Vest));
        Close();
        Plant(12f, 10f);
        G.Wait(3f);
        Assert.Equal("Avatar/Equippables/M1911", Goon(0).Avatar.CurrentEquippable.AssetPath);
        // With the vest on, the goon's maximum health must be 264, and the vest must appear among
        // his avatar's accessories.
        Assert.Equal(170 + 70 + 3 * 8, Goon(0).Health.MaxHealth);
        Assert.Contains(Goon(0).Avatar.CurrentSettings.AccessorySettings, l => l.Path.EndsWith("BulletProofVest"));
    }

    [Fact]
    public void LetGo_TakesASecondClick()
    {
        Fresh();
        Found();
        Hire(5);
        // The first click only arms the button, which then reads Sure? Click again; goon 5 is let
        // go only on the second click.
        G.Click("Let them go");
        Assert.True(Cartel.S.Goons[5].Hired);
        G.Click("Sure? Click again");
        Assert.False(Cartel.S.Goons[5].Hired);
    }

    [Fact]
    public void Customize_ChangesTheLookAndNames_RandomizeAndResetWork()
    {
        Fresh();
        Found();
        Hire(3);
        G.Click("Customize");
        G.Click(Blank(8));       // the first-name box
        // Five backspaces clear the default first name, Felix, before Rico is typed.
        for (int i = 0; i < 5; i++) G.Press(0.1f, KeyCode.Backspace);
        G.Type("Rico");
        G.Press(0.1f, KeyCode.Return);
        G.Click(">");            // hair: the next after Mohawk
        G.Click("Done");
        var look = Cartel.S.Goons[3].Look;
        Assert.Equal(("Rico", "Peaked"), (look.First, look.Hair));
        // The look is stored on the cartel and also applied to the roster, whose hair entry is a
        // path ending in the style name.
        Assert.Equal("Rico", Roster.All[3].First);
        Assert.EndsWith("Peaked", Roster.All[3].Hair);

        G.Click("Customize");
        G.Click("Randomize");
        Assert.Equal("Rico", Roster.All[3].First);
        // Reset to original drops the stored look entirely, so the roster goes back to the default
        // first name Felix.
        G.Click("Reset to original");
        G.Click("Done");
        Assert.Null(Cartel.S.Goons[3].Look);
        Assert.Equal("Felix", Roster.All[3].First);
    }

    [Fact]
    public void Flag_PlantedUsedAndPickedUp()
    {
        Fresh();
        Found();
        Close();
        var cash = Money.cashBalance;
        Plant(12f, 10f);
        Assert.Equal(cash - 400f, Money.cashBalance);
        Assert.Contains(Notices(), n => n.Contains("This is your HQ now"));
        Plant(32f, 10f);
        Assert.Contains(Notices(), n => n.Contains("Flag planted at"));
        var second = Flags.All[1];

        G.Look(new Vector3(32.2f, 1.5f, 10f));
        Assert.Contains(Screen(), t => t.Contains("[R] Make this the HQ"));
        G.Press(0.1f, KeyCode.R);
        Assert.Same(second, Flags.Hq);
        var banner = (Texture2D)second.Go.transform.Find("Cloth").GetComponent<Renderer>().sharedMaterial.mainTexture;
        Assert.Equal(Art.Banner(512, 320).GetPixels32(), banner.GetPixels32());
        // The vertices getter returns a copy, so this array keeps the cloth's shape from before
        // the half-second wait, and the inequality shows the cloth moved.
        var cloth = second.Go.transform.Find("Cloth").GetComponent<MeshFilter>().sharedMesh.vertices;
        G.Wait(0.5f);
        Assert.NotEqual(cloth, second.Go.transform.Find("Cloth").GetComponent<MeshFilter>().sharedMesh.vertices);

        // Holding the right button for 1.5 s picks the flag up. One flag is left in the world and
        // exactly one cartel flag is back in the inventory.
        G.Press(1.5f, KeyCode.Mouse1);
        Assert.Single(Flags.All);
        Assert.Equal(1, PlayerSingleton<PlayerInventory>.Instance.Slots.Sum(s => s.ItemInstance?.ID == "cr_flag" ? s.ItemInstance.Quantity : 0));

        G.Look(new Vector3(12.2f, 1.5f, 10f));
        G.Goto(11f, 10f);
        G.Look(new Vector3(12.2f, 1.5f, 10f));
        G.Press(0.1f, KeyCode.E);
        Assert.True(Book.IsOpen);
    }

    /// <summary>A hit on the Downtown Benzies with two goons on the squad and the player at the site: the fight is on.</summary>
    private static void LiveHit()
    {
        Fresh();
        G.SetBenzies(Il2CppScheduleOne.Cartel.ECartelStatus.Hostile);
        Found();
        Hire(0); G.Click("Hit squad");
        Hire(1); G.Click("Hit squad");
        G.Click("War");
        G.Click("Downtown");
        G.Click("Plan the hit");
        Close();
        // 21:59 on day 0 is one minute before the 22:00 the plan is made for. The player waits at
        // (0, -5), so the hit turns into a live fight there.
        G.Clock(0, 2159);
        G.Goto(0f, -5f);
        G.Wait(2f);
        Assert.True(War.Fighting);
    }

    [Fact]
    public void TheDay_WagesAt7_PoachingAt10_CollectionAt6()
    {
        Fresh();
        Found();
        Hire(5);
        G.Click("Collector");
        Close();
        G.SetBenzies(Il2CppScheduleOne.Cartel.ECartelStatus.Truced);
        for (int r = 0; r < 6; r++) G.SetInfluence(r, 1f);
        var cash = Money.cashBalance;
        // Set one minute before the 7:00 wage run, so it fires during the wait. Goon 5's $100 a
        // day comes out of cash, and his loyalty reads 79 after it.
        G.Clock(1, 659);
        G.Wait(4f);
        Assert.Equal(cash - 100f, Money.cashBalance);
        Assert.Equal(79, Cartel.S.Goons[5].Loyalty);
        // One minute before 18:00, when collection takes $1,300 from the player's dealers. Every
        // dealer is left with 0 cash, and the player's cash rises by the same amount.
        G.Clock(1, 1759);
        G.Wait(4f);
        Assert.Equal(1300f, Cartel.S.Collected);
        Assert.Equal(cash - 100f + 1300f, Money.cashBalance);
        Assert.All(Il2CppScheduleOne.Economy.Dealer.AllPlayerDealers, d => Assert.Equal(0f, d.Cash));
        // Each unpatrolled town is a one-in-five chance a day at full influence under a truce.
        for (int day = 2; day < 12 && Cartel.S.Poached == 0; day++) { G.Clock(day, 1000); G.Wait(3f); }
        Assert.Contains(Notices(), n => n.StartsWith("Poached: The Benzies got to"));
        Assert.Contains(Il2CppScheduleOne.Economy.Customer.UnlockedCustomers, c => c.NPC.RelationData.RelationDelta < 2.5f);
    }

    [Fact]
    public void Patrol_BreaksUpTheBenziesDeal_OnTheOddsOrInALiveChase()
    {
        Fresh();
        G.SetBenzies(Il2CppScheduleOne.Cartel.ECartelStatus.Hostile);
        Found();
        Hire(2);
        G.Click("Patrol");
        G.Click("Docks 70%");
        Close();
        // Dealer 3 works Docks, where goon 2 patrols. With the player far off, the deal is settled
        // on the odds, which either break it up or hurt goon 2.
        G.Deal(3, true);
        G.Wait(30f);
        Assert.True(Cartel.S.DealsBroken == 1 || Crew.Hurt(2), "settled on the odds");

        G.Deal(3, false);
        // The first deal is over and goon 2's injury is cleared, so he patrols again. The player
        // then goes to (200, -40), so the next deal turns into a live chase.
        Cartel.S.Goons[2].HurtUntil = -1;
        G.Wait(2.5f);
        G.Goto(200f, -40f);
        G.Deal(3, true);
        G.Wait(30f);
        Assert.True(War.Fighting);
        G.KnockOut("benzies_dealer_3");
        Assert.False(War.Fighting);
        Assert.Contains(Notices(), n => n.Contains("caught the Benzies' dealer working Docks"));
    }

    [Fact]
    public void Hit_PlannedCalledOffAndGoingDownOnTheNumbers()
    {
        Fresh();
        G.SetBenzies(Il2CppScheduleOne.Cartel.ECartelStatus.Hostile);
        Found();
        Hire(0); G.Click("Hit squad");
        G.Click("War");
        G.Click("Plan the hit");
        Assert.Equal(22 * 60, Cartel.S.Plan.At);
        G.Click("Call it off");
        Assert.Null(Cartel.S.Plan);
        G.Click("Plan the hit");
        Close();
        // The warning comes at 21:00, an hour ahead. The hit then falls at 22:00 with no player
        // present: it is counted, the plan is cleared and the next hit is held off 168 hours,
        // giving 1,320 + 10,080 = 11,400.
        G.Clock(0, 2059);
        G.Wait(2f);
        Assert.Contains(Notices(), n => n.Contains("goes down in an hour"));
        G.Clock(0, 2159);
        G.Wait(2f);
        Assert.Equal(1, Cartel.S.Hits);
        Assert.Null(Cartel.S.Plan);
        Assert.Equal(22 * 60 + 168 * 60, Cartel.S.NextHit);
        // A hit settled on the numbers can go either way, so either Docks notice passes.
        Assert.Contains(Notices(), n => n.Contains("The Benzies lose ground in Docks") || n.Contains("The hit in Docks went bad"));
    }

    [Fact]
    public void HitBack_LeansOnCustomersWithoutAnHq_AndIsFoughtAtTheHq()
    {
        Fresh();
        G.SetBenzies(Il2CppScheduleOne.Cartel.ECartelStatus.Hostile);
        Found();
        Hire(0);
        Close();
        // RetaliateAt one minute ahead makes the Benzies hit back during the wait. Region 2 is
        // Downtown, the town named in the notice.
        Cartel.S.RetaliateAt = Clock.Now + 1; Cartel.S.RetaliateRegion = 2;
        G.Wait(3f);
        Assert.Contains(Notices(), n => n.Contains("They couldn't find your HQ, so they leaned on your customers in Downtown."));

        // With a flag planted there is an HQ, so the next hit back is fought there. Knocking the
        // Benzies out counts one defence and gives goon 0 one XP.
        Plant(12f, 10f);
        Cartel.S.RetaliateAt = Clock.Now + 1;
        G.Wait(3f);
        Assert.True(War.Fighting);
        Assert.Contains(Notices(), n => n.Contains("The Benzies are hitting your HQ. Defend it!"));
        G.KnockOut("benzies");
        Assert.Equal(1, Cartel.S.Defended);
        Assert.Equal(1, Cartel.S.Goons[0].Xp);
    }

    [Fact]
    public void Crew_FightsThreatsNearThePlayer_AndAManOutTooLongGoesHomeHurt()
    {
        LiveHit();
        OpenBook();
        G.Click("Crew");
        Hire(2);
        G.Click("Bodyguard");
        Close();
        G.Wait(8f);
        var target = Goon(2).Behaviour.CombatBehaviour.Target as Component;
        Assert.IsType<Il2CppScheduleOne.Cartel.CartelGoon>(target);

        // Goon 2 is Boris "Tank". Knocked out and left behind as the player moves far away, he
        // must be home hurt and hidden within 27 s, with his recovery logged.
        G.KnockOut("cr_goon_2");
        G.Goto(-150f, -150f);
        G.Wait(27f);
        Assert.True(Crew.Hurt(2));
        Assert.False(Goon(2).isVisible);
        Assert.Contains(Log, l => l.Contains("Boris \"Tank\" got knocked out and is recovering."));
    }

    [Fact]
    public void Tags_GoUpAfterAWonHit_ComeBackOnLoad_AndTakeANewLook()
    {
        LiveHit();
        G.KnockOut("benzies");
        Assert.Single(Cartel.S.Tags);
        var tag = GameObject.All.Single(g => g.name == "CR_Tag");
        G.Save();
        G.Quit();
        G.Load();
        G.Wait(1f);
        tag = GameObject.All.Single(g => g.name == "CR_Tag");
        var before = tag.GetComponent<Renderer>().sharedMaterial.mainTexture;
        Cartel.Found("Los Lobos", 4, 7, 0);
        G.Wait(0.2f);
        Assert.NotSame(before, tag.GetComponent<Renderer>().sharedMaterial.mainTexture);
    }

    [Fact]
    public void LogPage_ListsWhatHappenedNewestFirst()
    {
        Fresh();
        Found();
        Hire(5);
        G.Click("Log");
        // Only day 1 entries are kept. The newest, the hire, comes first and the founding after
        // it.
        var lines = Screen().Where(t => t.StartsWith("Day 1 ")).ToList();
        Assert.EndsWith("Hired Jerome \"Deuce\".", lines[0]);
        Assert.EndsWith("Los Lobos was founded.", lines[1]);
    }

    [Fact]
    public void DevPage_ShowsWithTestKeysAndItsToolsWork()
    {
        Fresh();
        Found();
        Assert.DoesNotContain("Dev", Screen());
        // TestKeys is a shared setting, so the finally block turns it back off. G.Frame redraws
        // the book so the Dev page appears.
        FybCommon.Host.TestKeys.Value = true;
        try
        {
            G.Frame();
            G.Click("Dev");
            G.Click("Hire everyone (free)");
            Assert.Equal(8, Cartel.HiredCount());
            G.Click("Give me Cartel Flags");
            Assert.Equal(3, PlayerSingleton<PlayerInventory>.Instance.Slots.Sum(s => s.ItemInstance?.ID == "cr_flag" ? s.ItemInstance.Quantity : 0));
        }
        finally { FybCommon.Host.TestKeys.Value = false; }
    }

    [Fact]
    public void CoOp_TheGuestMirrorsTheHostsCartel()
    {
        var session = Directory.CreateTempSubdirectory("session").FullName;
        Fresh();
        // The game starts as host and founds with Teal, colour 4, then quits. It comes back as
        // guest in the same session folder and must show the host's name, colour and briefing,
        // with goon 0's shirt in the palette's Teal.
        Il2CppFishNet.InstanceFinder.Start(session, false);
        try
        {
            G.OpenPhone(); G.Tap("Found your cartel"); G.Wait(0.6f);
            G.Type("Los Lobos");
            G.Click(Blank(4));       // Teal
            G.Press(0.1f, KeyCode.Return);
            G.Wait(2.5f);
            G.Quit();
            Il2CppFishNet.InstanceFinder.Start(session, true);
            G.Load();
            G.Wait(2.5f);
            Assert.Equal(("Los Lobos", 4), (Cartel.Name, Cartel.PrimaryIndex));
            Assert.Contains("LOS LOBOS", Phone());
            Assert.Contains(Goon(0).Avatar.CurrentSettings.BodyLayerSettings, l => l.Slot == "Shirts" && l.Color == Cartel.Palette[4].Item2);
        }
        finally
        {
            G.Quit();
            Il2CppFishNet.InstanceFinder.Start(null, false);
        }
    }

    [Fact]
    public void TurfWars_NameAndColourKeptInStep_AndHeldBlocksProtect()
    {
        Fresh();
        Found("Los Lobos");
        Assert.Equal(("Los Lobos", 0), (FortifyTurfWars.Turf.State.CrewName, FortifyTurfWars.Turf.State.CrewColour));
        G.Turf("name", null, null);   // a blank crew name is not taken, so nothing is said to be
        G.Wait(3.5f);
        Assert.DoesNotContain(Log, l => l.Contains("Took the Turf Wars crew's look"));
        // A name and colour 3 set in Turf Wars are taken up within a few seconds. Holding block 4
        // makes that block protected.
        G.Turf("name", "Night Owls", null);
        G.Turf("colour", "3", null);
        G.Wait(3.5f);
        Assert.Equal(("Night Owls", 3), (Cartel.S.Name, Cartel.S.Primary));
        Assert.False(Streets.Protected(4));
        G.Turf("block", "4", "0");
        Assert.True(Streets.Protected(4));
    }

    [Fact]
    public void Screen_ShowsTheFightBannerAndTheUseHint()
    {
        LiveHit();
        Assert.Contains(Screen(), t => t.StartsWith("HIT  Downtown:  LOS LOBOS 2  vs  BENZIES "));
        G.KnockOut("benzies");
        Assert.DoesNotContain(Screen(), t => t.StartsWith("HIT  "));
        Plant(12f, 10f);
        G.Look(new Vector3(12.2f, 1.5f, 10f));
        Assert.Contains("Los Lobos HQ    [E] Cartel book    [Hold Right Click] Pick up", Screen());
    }

    [Fact]
    public void Preferences_CooldownHeldTo168_PriceMultiplierScalesWhatGoonsCost()
    {
        Fresh();
        Assert.Equal(168, CartelCore.CooldownHours);
        var price = MelonLoader.MelonPreferences.GetCategory("CartelRising");
        Found();
        var entry = price.CreateEntry("PriceMultiplier", 1f);
        entry.Value = 2f;
        try
        {
            G.Click(Roster.All[5].Display);
            // At double price, goon 5 costs $1,800 and $200 a day, twice the $100 wage paid in the
            // day test.
            Assert.Contains("Hire for $1,800  (then $200 a day)", Screen());
        }
        finally { entry.Value = 1f; }
    }
}
