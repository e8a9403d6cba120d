using System.Collections.Generic;
using FybCommon;
using S1API.GameTime;
using UnityEngine;

namespace CartelRising;

/// <summary>
/// Turf, patrols, and the Benzies. A goon on patrol keeps the Benzies from poaching your customers
/// in his town and can break up their deals there, which costs them influence. Towns left without a
/// patrol are open to poaching.
/// </summary>
internal static partial class Streets
{
    /// <summary> A town the cartel operates in: its dealer positions from the map. </summary>
    internal sealed class Hood
    {
        public int Region;
        public string Name;
        public Vector3 Centre;
        public List<Vector3> Spots = new List<Vector3>();
        public List<string> SpotNames = new List<string>();
    }

    public static readonly List<Hood> Hoods = new List<Hood>();
    /// <summary>
    /// Region to the Clock.Now time a Benzies deal was first seen there, or -1 once that deal has
    /// been acted on. The entry is removed when no deal is running, so the next deal starts a fresh
    /// timer.
    /// </summary>
    private static readonly Dictionary<int, int> DealSeen = new Dictionary<int, int>();
    /// <summary>
    /// Both timers run on unscaled time, so a changed time scale doesn't slow the checks.
    /// </summary>
    private static float _next;
    private static float _nextBuild;

    /// <summary> The map is not there on the very first frame of a save. </summary>
    public static bool Ready => Hoods.Count > 0;

    public static Benzies Status
    {
        get
        {
            // Any failure reading the cartel reports Unknown. Poach and BreakUpDeals treat Unknown
            // as "do nothing".
            try
            {
                var c = Crew.NetworkSingletonCartel();
                if (c == null) return Benzies.Unknown;
                // Only 1, 2 and 3 map to a known state. Every other value is Unknown.
                switch ((int)c.Status)
                {
                    case 1: return Benzies.Truced;
                    case 2: return Benzies.Hostile;
                    case 3: return Benzies.Defeated;
                    default: return Benzies.Unknown;
                }
            }
            catch { return Benzies.Unknown; }
        }
    }

    public enum Benzies { Unknown, Truced, Hostile, Defeated }

    /// <summary> A new save starts its street war from zero. </summary>
    public static void Reset()
    {
        // An empty Hoods makes Ready false, so the next Update rebuilds the towns from the new
        // save's map.
        Hoods.Clear();
        DealSeen.Clear();
        // Zeroed timers let the first Update after a reset run at once.
        _next = 0f;
        _nextBuild = 0f;
    }

    // --------------------------------------------------------------- building

    /// <summary>
    /// Where each town's deals happen, straight from the map's own delivery locations. Towns with
    /// no delivery spots are left out.
    /// </summary>
    private static void Build()
    {
        var map = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Map.Map>.Instance;
        if (map == null || map.Regions == null) return;
        // The list is cleared only after the map is confirmed present, so a failed read keeps the
        // previous towns.
        Hoods.Clear();
        for (int i = 0; i < map.Regions.Length; i++)
        {
            var rd = map.Regions[i];
            if (rd == null) continue;
            int region = (int)rd.Region;
            // Only regions 0 to 5 are kept, the same range RegionName has fallback names for.
            if (region < 0 || region > 5) continue;
            var h = new Hood { Region = region, Name = rd.Name };
            var locs = rd.RegionDeliveryLocations;
            Vector3 c = Vector3.zero;
            for (int j = 0; locs != null && j < locs.Length; j++)
            {
                var d = locs[j];
                if (d == null) continue;
                var p = d.CustomerStandPoint != null ? d.CustomerStandPoint.position : d.transform.position;
                h.Spots.Add(p);
                h.SpotNames.Add(d.LocationName);
                c += p;
            }
            // A town with no spots would divide by zero below and leave PatrolSpot nothing to pick
            // from.
            if (h.Spots.Count == 0) continue;
            // The centre is the plain mean: spots at (0,0,0) and (10,0,20) give (5,0,10).
            h.Centre = c / h.Spots.Count;
            Hoods.Add(h);
        }
        // Spots and SpotNames are filled together, so index i in one matches index i in the other.
        Hoods.Sort((a, b) => a.Region.CompareTo(b.Region));

        if (Hoods.Count > 0)
            CartelCore.Log.Msg("Streets: " + string.Join(", ", Hoods.ConvertAll(h =>
                $"{h.Name} ({h.Spots.Count} spots)")));
    }

    /// <summary>
    /// Null for a region that was left out or before the map is built.
    /// </summary>
    public static Hood Get(int region) => Hoods.Find(h => h.Region == region);

    public static string RegionName(int region)
    {
        // The map's own name wins. The fixed names cover the time before Build and towns without
        // spots.
        var h = Get(region);
        if (h != null) return h.Name;
        switch (region) { case 0: return "Northtown"; case 1: return "Westville"; case 2: return "Downtown";
            case 3: return "Docks"; case 4: return "Suburbia"; case 5: return "Uptown"; default: return "town"; }
    }

    /// <summary> Which town a point is in, by its nearest delivery spot. </summary>
    public static int RegionOf(Vector3 p)
    {
        // -1 when no towns are built. Squared distances keep the same order without a square root.
        int best = -1;
        float bd = float.MaxValue;
        foreach (var h in Hoods)
            foreach (var s in h.Spots)
            {
                float d = (s - p).sqrMagnitude;
                if (d < bd) { bd = d; best = h.Region; }
            }
        return best;
    }

    public static float AverageInfluence()
    {
        // No towns gives 0 rather than a division by zero.
        if (Hoods.Count == 0) return 0f;
        float t = 0f;
        foreach (var h in Hoods) t += Influence(h.Region);
        return t / Hoods.Count;
    }

    public static string StatusLine()
    {
        switch (Status)
        {
            case Benzies.Defeated: return "The Benzies are finished. The streets are yours.";
            case Benzies.Truced: return "Truce with the Benzies. A hit would end it.";
            case Benzies.Hostile: return "At war with the Benzies.";
            default: return "The Benzies haven't made their move on town yet.";
        }
    }

    // ---------------------------------------------------------------- the streets

    /// <summary>
    /// True while a goon of yours is patrolling this town, or the turf is otherwise held. That is
    /// what lifts the poach risk off a town.
    /// </summary>
    public static bool Protected(int region)
    {
        // A goon counts only when ready, on patrol and assigned to this region.
        for (int i = 0; i < Cartel.Slots; i++)
        {
            var s = Crew.Save(i);
            if (s != null && Crew.Ready(i) && s.Job == (int)Job.Patrol && s.Region == region) return true;
        }
        // With no patrol, turf held through Links still protects the town.
        return Links.TurfHeld(region);
    }

    /// <summary> How many of your goons are working this town. </summary>
    public static int Patrols(int region)
    {
        int n = 0;
        for (int i = 0; i < Cartel.Slots; i++)
        {
            var s = Crew.Save(i);
            if (s != null && Crew.Ready(i) && s.Job == (int)Job.Patrol && s.Region == region) n++;
        }
        return n;
    }

    /// <summary>
    /// Where this patrolling goon should be standing right now. Returns false when the town's spots
    /// are too far from <paramref name="me"/>.
    /// </summary>
    public static bool PatrolSpot(int region, Vector3 me, int slot, int leg, bool onStage,
                                  Vector3 goonPos, out Vector3 spot)
    {
        spot = default;
        var hood = Get(region);
        if (hood == null) return false;

        float near = float.MaxValue;
        foreach (var s in hood.Spots)
            near = Mathf.Min(near, (s - me).sqrMagnitude);
        // A town is usable within 150 m on stage and 110 m off stage, compared squared.
        if (near > (onStage ? 150f * 150f : 110f * 110f)) return false;

        var order = new List<Vector3>(hood.Spots);
        order.Sort((a, b) => (a - me).sqrMagnitude.CompareTo((b - me).sqrMagnitude));
        // At least 1, because Build drops towns without spots.
        int choices = Mathf.Min(4, order.Count);

        if (!onStage)
        {
            // Off stage: the nearest spot more than 30 m away, or else the farthest one.
            foreach (var s in order)
                if ((s - me).sqrMagnitude > 30f * 30f) { spot = s + Offset(slot); return true; }
            // Every spot lies within 30 m, so the farthest is used.
            spot = order[order.Count - 1] + Offset(slot);
            return true;
        }

        // On stage: the goons rotate through the (up to four) nearest spots, moving on each leg.
        spot = order[(leg + slot) % choices] + Offset(slot);
        return true;
    }

    /// <summary> A small grid offset so goons sharing a spot don't stand on each other. </summary>
    private static Vector3 Offset(int slot)
    {
        // A 3 by 3 grid 1.8 m apart: slot 0 gives (-1.8, 0, -1.8), slot 4 gives (0, 0, 0) and slot
        // 8 gives (1.8, 0, 1.8).
        return new Vector3(((slot % 3) - 1) * 1.8f, 0f, ((slot / 3) - 1) * 1.8f);
    }

    // ---------------------------------------------------------------- the day

    public static void Update()
    {
        if (!Ready)
        {
            // The map is read every few seconds until the world is ready to give it up.
            if (Time.unscaledTime < _nextBuild) return;
            // The map is retried every 3 seconds while it is missing.
            _nextBuild = Time.unscaledTime + 3f;
            Build();
            return;
        }

        // Only the host runs the day, and only once the cartel is founded.
        if (FortifyApi.IsGuest || !Cartel.S.Founded) return;
        if (Time.unscaledTime < _next) return;
        // The daily checks run at most every 2 seconds.
        _next = Time.unscaledTime + 2f;

        int day = Clock.Day;
        int now = Clock.Minute;
        // Minutes since midnight, so 7 * 60 is 7am. The day is stamped before the work, so each
        // job runs at most once a day, even when a save loads after the hour.
        if (now >= 7 * 60 && Cartel.S.LastWageDay < day) { Cartel.S.LastWageDay = day; Wages(); }
        // The poach runs once a day, from 10am.
        if (now >= 10 * 60 && Cartel.S.LastPoachDay < day) { Cartel.S.LastPoachDay = day; Poach(); }
        // Someone needs to be up to knock on the dealers' doors at closing time.
        if (now >= 18 * 60 && Cartel.S.LastCollectDay < day) { Cartel.S.LastCollectDay = day; Collect(); }

        // This runs on every check, at any hour.
        BreakUpDeals();
    }

    /// <summary>
    /// The bill, every morning. Pay and they stay loyal; miss it and loyalty drops until they walk.
    /// </summary>
    private static void Wages()
    {
        float paid = 0f;
        int outfits = 0;
        List<string> walked = new List<string>();
        for (int i = 0; i < Cartel.Slots; i++)
        {
            var s = Crew.Save(i);
            // A goon hired today skips his first wage.
            if (s == null || !s.Hired || s.HiredDay == Clock.Day) continue;
            // Wages scale with the price level.
            float w = Roster.All[i].Wage * CartelCore.PriceScale;
            if (Cash.Spend(w, "Cartel wages"))
            {
                paid += w;
                outfits++;
                s.Loyalty = Mathf.Min(100, s.Loyalty + 4);
            }
            else
            {
                // Each missed payday costs 30 loyalty. A goon at 60 walks on the second miss.
                s.Loyalty -= 30;
                if (s.Loyalty <= 0)
                {
                    walked.Add(Roster.All[i].Short);
                    // No note here, because the quit note is written after the loop together with
                    // the notice.
                    Fire(i, note: false);
                }
                else FortifyApi.Notify(Cartel.Name, "You couldn't pay " + Roster.All[i].Short +
                    " today. Pay day missed twice more and they walk.");
            }
        }
        Cartel.S.Wages += paid;
        if (outfits > 0)
            FortifyApi.Notify(Cartel.Name, $"Payday: ${paid:N0} to {outfits} goon{(outfits == 1 ? "" : "s")}.");
        foreach (var n in walked)
        {
            FortifyApi.Notify(Cartel.Name, n + " walked out. Nobody works for free.");
            Cartel.Note(n + " quit over unpaid wages.");
        }
    }

    public static void Fire(int i, bool note = true)
    {
        if (Crew.Save(i) == null) return;
        if (note) Cartel.Note(Roster.All[i].Short + " was let go.");
        // A fresh GoonSave empties the slot before the looks are synced and the goon is sent home.
        Cartel.S.Goons[i] = new GoonSave();
        Looks.Sync(false);
        Crew.SendHome(i);
    }

    // ------------------------------------------------------------------ the poach

    /// <summary>
    /// In a town with no patrol where the Benzies hold enough sway, they may get to one of your
    /// customers there, souring the customer's relationship with you.
    /// </summary>
    private static void Poach()
    {
        var status = Status;
        // Poaching needs a known truce or war.
        if (status == Benzies.Defeated || status == Benzies.Unknown) return;
        var all = Il2CppScheduleOne.Economy.Customer.UnlockedCustomers;
        if (all == null || all.Count == 0) return;

        foreach (var hood in Hoods)
        {
            float influence = Influence(hood.Region);
            if (influence < 0.25f || Protected(hood.Region)) continue;
            // At influence 0.5 the daily chance is 0.225 while hostile and 0.1 under truce.
            float rate = influence * (status == Benzies.Truced ? 0.2f : 0.45f);
            // At most one customer per town per day.
            if (UnityEngine.Random.value > rate) continue;

            // Every unlocked customer in this town.
            var pool = new List<Il2CppScheduleOne.Economy.Customer>();
            for (int i = 0; i < all.Count; i++)
            {
                var c = all[i];
                // Each customer is tried on his own, so one failing NPC doesn't drop the rest of
                // the town.
                try
                {
                    if (c == null || c.NPC == null) continue;
                    if ((int)c.NPC.Region != hood.Region) continue;
                    pool.Add(c);
                }
                catch { }
            }
            if (pool.Count == 0) continue;

            var who = pool[UnityEngine.Random.Range(0, pool.Count)];
            try
            {
                who.NPC.RelationData?.ChangeRelationship(-0.6f, true);
                Cartel.S.Poached++;
                string name = who.NPC.FullName;
                FortifyApi.Notify("Poached", $"The Benzies got to {name} in {hood.Name}. Put a goon on patrol there to stop it.");
                Cartel.Note($"The Benzies poached {name} in {hood.Name} (they like you less now).");
            }
            catch (System.Exception e) { CartelCore.Log.Warning("Poach: " + e.Message); }
        }
    }

    // ------------------------------------------------------------------- collect

    /// <summary>
    /// The end of the day: goons on collection do the rounds and empty your recruited dealers' cash
    /// into your pocket.
    /// </summary>
    private static void Collect()
    {
        var riders = new List<int>();
        for (int i = 0; i < Cartel.Slots; i++)
        {
            var s = Crew.Save(i);
            if (s != null && Crew.Ready(i) && s.Job == (int)Job.Collector) riders.Add(i);
        }
        // Without a collector, the dealers keep their cash.
        if (riders.Count == 0) return;

        float total = 0f;
        int dealers = 0;
        try
        {
            var all = Il2CppScheduleOne.Economy.Dealer.AllPlayerDealers;
            for (int i = 0; all != null && i < all.Count; i++)
            {
                var d = all[i];
                if (d == null || !d.IsRecruited) continue;
                float c = d.Cash;
                // Dealers holding less than 1 are left alone.
                if (c < 1f) continue;
                // The dealer is emptied before the amount is counted. If a later dealer throws,
                // the cash already taken is still paid out below.
                d.SetCash(0f);
                total += c;
                dealers++;
            }
        }
        catch (System.Exception e) { CartelCore.Log.Warning("Collect: " + e.Message); }

        string list = Roster.All[riders[0]].Short +
                      (riders.Count > 1 ? $" and {riders.Count - 1} more" : "");
        if (dealers == 0)
        {
            FortifyApi.Notify(Cartel.Name, list + " did the rounds. Your dealers had nothing to hand over.");
            return;
        }

        // A lone collector can be jumped while the Benzies are hostile; two ride safe.
        float risk = riders.Count == 1 ? AverageInfluence() * 0.3f : 0f;
        if (Status == Benzies.Hostile && UnityEngine.Random.value < risk)
        {
            // An ambush: they take a cut of the money and the goon is laid up for a while.
            float took = Mathf.Round(total * 0.35f);
            total -= took;
            Crew.Injure(riders[0], 10 * 60, $"got jumped by the Benzies on the rounds and lost ${took:N0}");
            FortifyApi.Notify(Cartel.Name, $"The Benzies jumped {Roster.All[riders[0]].Short} on the rounds: ${took:N0} gone. Send two next time.");
        }

        // Only what is left after any ambush is paid out.
        Cash.GiveCash(total);
        Cartel.S.Collected += total;
        FortifyApi.Notify(Cartel.Name, $"{list} collected ${total:N0} from {dealers} dealer{(dealers == 1 ? "" : "s")}. It's in your pocket.");
        Cartel.Note($"Collection: ${total:N0} from {dealers} dealer(s).");
    }

    // ------------------------------------------------------------------ the breakup

    /// <summary>
    /// Watch the Benzies' deals going down in each town. A deal that keeps running in a town your
    /// goons patrol gets noticed: the patrol goes after their dealer, and either lays him out or
    /// takes a beating.
    /// </summary>
    private static void BreakUpDeals()
    {
        var status = Status;
        // Under truce, deals are still tracked and cleared, but a fight is never started.
        if (status != Benzies.Hostile && status != Benzies.Truced) return;
        var cartel = Crew.NetworkSingletonCartel();
        var regions = cartel?.Activities?.RegionalActivities;
        if (regions == null) return;
        int now = Clock.Now;

        for (int i = 0; i < regions.Length; i++)
        {
            var ca = regions[i];
            if (ca == null) continue;
            int region = (int)ca.Region;

            bool benzies = false;
            try
            {
                var act = ca.CurrentActivity;
                benzies = act != null && act.IsActive && act.TryCast<Il2CppScheduleOne.Cartel.CartelCustomerDeal>() != null;
            }
            catch { }

            if (!benzies) { DealSeen.Remove(region); continue; }
            if (Patrols(region) == 0 || status == Benzies.Truced) continue;   // nobody home, not worth a fight

            // A deal is handled once it has run 25 units of Clock.Now since it was first seen.
            // After that, the -1 keeps the same deal from being handled again.
            if (!DealSeen.TryGetValue(region, out int since)) DealSeen[region] = now;
            else if (since >= 0 && now - since >= 25)   // a deal that has been running a while
            {
                // The deal is marked before the dealer check, so a deal with no dealer is not
                // retried either.
                DealSeen[region] = -1;
                var dealer = ca.CartelDealer;
                if (dealer == null) continue;

                // Close to the player it plays out as a real fight; otherwise it is settled by the odds.
                bool close = false;
                try { close = World.DistanceToPlayer(dealer.transform.position) < 120f; } catch { }
                // When Skirmish takes the fight, the odds below are skipped.
                if (close && War.Skirmish(region, dealer.gameObject, "the Benzies' dealer")) continue;

                // The stronger the patrol, the better the odds it goes.
                int power = 0;
                for (int s = 0; s < Cartel.Slots; s++)
                {
                    var save = Crew.Save(s);
                    if (save != null && Crew.Ready(s) && save.Job == (int)Job.Patrol && save.Region == region)
                        power += Crew.Power(s);
                }
                // Power 30 gives 0.45 + 0.25 = 0.70. From power 60 up, the chance stays at 0.95.
                float chance = Mathf.Clamp(0.45f + power / 120f, 0.45f, 0.95f);

                if (UnityEngine.Random.value < chance)
                {
                    DealBroken(region, dealer);
                }
                else
                {
                    // They got there first; the goon took the beating instead.
                    for (int s = 0; s < Cartel.Slots; s++)
                    {
                        var save = Crew.Save(s);
                        if (save != null && Crew.Ready(s) && save.Job == (int)Job.Patrol && save.Region == region)
                        {
                            Crew.Injure(s, 8 * 60, "tried to run the Benzies' dealer out of " + RegionName(region) + " and took a beating");
                            break;
                        }
                    }
                    FortifyApi.Notify(Cartel.Name, "Your patrol in " + RegionName(region) +
                        " went after the Benzies' dealer and got beaten.");
                }
            }
        }
    }

    /// <summary>
    /// A dealer caught working the corner goes down, knocked out, and the Benzies' hold on the town
    /// drops.
    /// </summary>
    public static void DealBroken(int r, Il2CppScheduleOne.Cartel.CartelDealer dealer)
    {
        try
        {
            var npc = dealer as Il2CppScheduleOne.NPCs.NPC;
            // Only a dealer still standing is knocked out. The influence drops even if this fails.
            if (npc != null && npc.Health != null && !npc.Health.IsKnockedOut && !npc.Health.IsDead)
                npc.Health.KnockOut();
        }
        catch { }

        ChangeInfluence(r, -0.03f);
        Cartel.S.DealsBroken++;
        FortifyApi.Notify(Cartel.Name, "Your patrol caught the Benzies' dealer working " + RegionName(r) +
            " and laid him out. The Benzies lose ground there.");
        Cartel.Note("Patrol broke up a Benzies deal in " + RegionName(r) + ".");
    }

    // ---------------------------------------------------------------- for the phone

    public static string Summary()
    {
        if (!Cartel.S.Founded) return "";
        // A plan counts only when At is above 0.
        string hits = Cartel.S.Plan != null && Cartel.S.Plan.At > 0
            ? "Hit on " + RegionName(Cartel.S.Plan.Region) + " " + Clock.When(Cartel.S.Plan.At)
            : "No hit planned";
        // Influence is shown as a percent, so 0.42 reads 42%.
        return $"{Cartel.HiredCount()} goons. Benzies hold {Mathf.RoundToInt(AverageInfluence() * 100f)}% of town. {hits}.";
    }
}
