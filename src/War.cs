using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppFishNet.Object;
using Il2CppScheduleOne.AvatarFramework.Equipping;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Placed = WoodKit.Placement.Placed;
using Random = UnityEngine.Random;

namespace CartelRising;

/// <summary>The war with the Benzies.</summary>
/// <remarks>
/// <para><b>Planned.</b> You pick a region and the hour; the squad is every goon on hit duty when it goes down. You get a warning an hour before.</para>
/// <para><b>When it's the time.</b> If you're there, the fight's live: your squad goes for the other crew and the other crew comes at yours, with a banner up. If you're nowhere near, it resolves on the numbers. Either way it counts.</para>
/// <para><b>If you win</b> the Benzies' influence in that region goes down, you get the takings when you weren't there, and while they're hostile they may hit back later on.</para>
/// <para><b>When they hit back</b> they go for your HQ and it resolves on the goons there (live if you're close); with no HQ they lean on your customers instead.</para>
/// <para><b>If you lose</b> your squad comes back hurt and less loyal, and the Benzies gain ground there; you can go again after the cooldown.</para>
/// <para><b>The fight</b> spawns their crew (kit scaled off their influence) around the spot and sends your squad after them; the squad is borrowed for the fight.</para>
/// </remarks>
internal static class War
{
    /// <summary>At least this long between planning and the hit, so the squad can get there.</summary>
    public const int MinLead = 30;

    /// <summary>
    /// One fight at a time. Squad holds crew slot indexes, Enemies the other side's objects, and
    /// Spawned only those taken from the goon pool.
    /// </summary>
    private sealed class Fight
    {
        public FightKind Kind;
        public int Region;
        public Vector3 Site;
        public string Where;
        public float Start;
        public bool Engaged;
        public float NextOrders;
        public float Inf;                          // Benzies influence in the fight's hood, for gear
        public readonly List<int> Squad = [];
        public readonly List<GameObject> Enemies = [];
        public readonly List<CartelGoon> Spawned = [];
    }

    internal enum FightKind { Hit, Defend, Dealer }

    /// <summary>
    /// Each beaten goon with the unscaled time it was queued.
    /// </summary>
    private static readonly List<(CartelGoon, float)> Cleanup = [];

    private static Fight _fight;
    private static bool _warned;

    /// <summary>Where the planned hit goes down, or zero.</summary>
    public static Vector3 PlanSite => Cartel.S.Plan?.Site is { Length: >= 3 } s ? new Vector3(s[0], s[1], s[2]) : Vector3.zero;

    /// <summary>True while your squad is in a fight.</summary>
    public static bool Fighting => _fight != null;

    /// <summary>The line at the top of the screen while you're in a fight, or null.</summary>
    public static string Banner { get; private set; }

    /// <summary>Whether you can plan a hit, and why not if you can't.</summary>
    public static bool CanPlan(out string why)
    {
        why = null;
        Streets.Benzies s = Streets.Status;
        if (!Cartel.S.Founded) { why = "Found your cartel first."; return false; }
        if (s == Streets.Benzies.Unknown) { why = "The Benzies haven't made their move on town yet. Nobody to hit."; return false; }
        if (s == Streets.Benzies.Defeated) { why = "The Benzies are finished. Nobody left to hit."; return false; }
        // A plan with At of zero or less counts as none.
        if (Cartel.S.Plan is { At: > 0 }) { why = "A hit is already planned."; return false; }
        if (_fight != null) { why = "A fight is going on right now."; return false; }
        if (Cartel.S.NextHit > Clock.Now) { why = "Lie low first: the next hit can go down in " + Clock.Span(Cartel.S.NextHit - Clock.Now) + "."; return false; }
        if (Squad().Count == 0) { why = "Put at least one goon on the hit squad."; return false; }
        return true;
    }

    /// <summary>The goons on hit duty right now.</summary>
    public static List<int> Squad()
    {
        List<int> squad = [];
        // Every crew slot, the same range Defenders, Skirmish and Reset walk.
        for (int i = 0; i < Cartel.Slots; i++)
        {
            GoonSave save = Crew.Save(i);
            if (save != null && Crew.Ready(i) && save.Job == (int)Job.HitSquad) squad.Add(i);
        }
        return squad;
    }

    /// <summary>The Benzies' named spots in a region, falling back to the hood's own corners.</summary>
    public static List<(Vector3 Spot, string Name)> Sites(int region)
    {
        List<(Vector3, string)> spots = [];
        try
        {
            Il2CppReferenceArray<CartelRegionActivities> all = Crew.NetworkSingletonCartel()?.Activities?.RegionalActivities;
            for (int i = 0; all != null && i < all.Length; i++)
            {
                CartelRegionActivities activity = all[i];
                if (activity == null || (int)activity.Region != region || activity.AmbushLocations == null) continue;
                for (int j = 0; j < activity.AmbushLocations.Length; j++)
                {
                    CartelAmbushLocation spot = activity.AmbushLocations[j];
                    if (spot == null) continue;
                    Streets.Hood hood = Streets.Get(region);
                    string name = hood != null ? NearestSpotName(hood, spot.transform.position) : Streets.RegionName(region);
                    spots.Add((spot.transform.position, "their corner near " + name));
                }
            }
        }
        catch { }

        // Falls back to the hood's own corners when the game has no ambush spots for the region or
        // the lookup threw.
        if (spots.Count == 0)
        {
            Streets.Hood hood = Streets.Get(region);
            // Spots and SpotNames are read as parallel lists.
            if (hood != null) for (int i = 0; i < hood.Spots.Count; i++) spots.Add((hood.Spots[i], "their corner at " + hood.SpotNames[i]));
        }
        return spots;
    }

    /// <summary>The named corner closest to a point.</summary>
    private static string NearestSpotName(Streets.Hood h, Vector3 p)
    {
        // With no corners, the hood's own name is used.
        string best = h.Name;
        float bestD = float.MaxValue;
        for (int i = 0; i < h.Spots.Count; i++)
        {
            float d = (h.Spots[i] - p).sqrMagnitude;
            if (d < bestD) { bestD = d; best = h.SpotNames[i]; }
        }
        return best;
    }

    // ---------------------------------------------------------------- planning

    /// <summary>Plan a hit on the Benzies: the next time it's the given hour of the day, at a spot in that region.</summary>
    public static void Plan(int region, int hourOfDay)
    {
        // CanPlan is checked again here so callers can't plan past its rules.
        if (!CanPlan(out string why)) { FybCommon.FortifyApi.Notify(Cartel.Name, why); return; }
        List<(Vector3 Spot, string Name)> spots = Sites(region);
        if (spots.Count == 0) { FybCommon.FortifyApi.Notify(Cartel.Name, "Couldn't find a Benzies spot in " + Streets.RegionName(region) + "."); return; }
        (Vector3 spot, string name) = spots[Random.Range(0, spots.Count)];

        int now = Clock.Now;
        // Minutes from day zero. The loop moves the hit a day on until it is at least MinLead out.
        // Asking for 15:00 at 14:50 leaves only 10 minutes, so the hit goes at 15:00 the next day.
        int at = Clock.Day * 1440 + hourOfDay * 60;
        while (at < now + MinLead) at += 1440;
        List<int> squad = Squad();
        Cartel.S.Plan = new HitPlan { Region = region, At = at, Site = [spot.x, spot.y, spot.z], SiteName = name };
        // A new plan gets its own warning.
        _warned = false;
        FybCommon.FortifyApi.Notify(Cartel.Name, $"Hit planned: {Streets.RegionName(region)}, {name}, {Clock.When(at)}. {squad.Count} on the squad. Be there to join in.");
        Cartel.Note($"Planned a hit on the Benzies in {Streets.RegionName(region)} ({name}) for {Clock.When(at)}.");
    }

    /// <summary>Call the planned hit off.</summary>
    public static void CallOff()
    {
        if (Cartel.S.Plan != null)
        {
            Cartel.Note("Called off the hit on " + Streets.RegionName(Cartel.S.Plan.Region) + ".");
            Cartel.S.Plan = null;
        }
    }

    // ---------------------------------------------------------------- the day

    public static void Update()
    {
        if (FybCommon.FortifyApi.IsGuest || !Cartel.S.Founded) return;
        Player me = Player.Local;
        if (me == null) return;

        // While a fight runs, a due hit or strike waits. Starting another would overwrite _fight
        // and strand the goons borrowed for this one.
        if (_fight != null) { UpdateFight(me); return; }

        int now = Clock.Now;
        HitPlan p = Cartel.S.Plan;
        if (p is { At: > 0 })
        {
            // MinLead is under an hour, so a hit planned less than an hour ahead warns on the next
            // update.
            if (!_warned && now >= p.At - 60 && now < p.At)
            {
                _warned = true;
                FybCommon.FortifyApi.Notify(Cartel.Name, $"The hit in {Streets.RegionName(p.Region)} goes down in an hour ({p.SiteName}). Be there if you want in.");
            }
            if (now >= p.At) Go(me);
        }

        if (Cartel.S.RetaliateAt > 0 && now >= Cartel.S.RetaliateAt)
        {
            // This is cleared before HitBack runs, so the strike fires once even if HitBack
            // returns early or throws. A negative value is what Won reads as no strike pending.
            Cartel.S.RetaliateAt = -1;
            HitBack(me);
        }
    }

    /// <summary>The hit goes down: a live fight if you're there, the numbers if you're nowhere near.</summary>
    private static void Go(Player me)
    {
        HitPlan p = Cartel.S.Plan;
        // The plan is cleared and the cooldown and hit count charged before the checks below. A
        // hit that falls through still uses up the cooldown and can't fire again next frame.
        Cartel.S.Plan = null;
        List<int> squad = Squad();
        Cartel.S.Hits++;
        Cartel.S.NextHit = Clock.Now + CartelCore.CooldownHours * 60;

        // Status is checked again at go time because it can change after planning.
        if (Streets.Status == Streets.Benzies.Defeated || Streets.Status == Streets.Benzies.Unknown)
        {
            FybCommon.FortifyApi.Notify(Cartel.Name, "The hit's off: there's nobody left to hit.");
            return;
        }

        if (squad.Count == 0)
        {
            FybCommon.FortifyApi.Notify(Cartel.Name, "The hit's off: nobody on the squad was fit to go.");
            Cartel.Note("A hit fell through (no squad).");
            return;
        }

        // The truce breaks before the outcome is known, so even a lost hit starts the war.
        if (Streets.Status == Streets.Benzies.Truced) EndTruce();

        Vector3 site = p.Site is { Length: >= 3 } s ? new Vector3(s[0], s[1], s[2]) : Vector3.zero;
        float inf = Streets.Influence(p.Region);
        // Influence 0.5 gives 3 + 2 = 5 enemies, and the clamp holds the count to 3..7. Through
        // Theirs that is 5 × (14 + 7) = 105 strength.
        int enemies = Mathf.Clamp(3 + Mathf.RoundToInt(inf * 4f), 3, 7);

        // You're there: actually fight it. Otherwise (or if nothing could spawn) resolve it on the numbers.
        if (World.DistanceToPlayer(site) < 160f && StartFight(FightKind.Hit, p.Region, site, squad, enemies, p.SiteName)) return;

        ResolveHit(p.Region, squad, enemies, inf, p.SiteName, site, false);
    }

    /// <summary>Breaking a truce with the Benzies: they turn hostile.</summary>
    private static void EndTruce()
    {
        try { S1API.Cartel.Cartel.Instance?.SetStatus(S1API.Cartel.CartelStatus.Hostile, true); } catch { }
        FybCommon.FortifyApi.Notify(Cartel.Name, "The truce with the Benzies is over. You started a war.");
        Cartel.Note("Broke the truce with the Benzies.");
    }

    /// <summary>Their side's strength: more of them, and more so the more the street is theirs.</summary>
    private static int Theirs(int enemies, float inf) => Mathf.RoundToInt(enemies * (14f + inf * 14f));

    // ---------------------------------------------------------------- resolution (the numbers)

    private static void ResolveHit(int region, List<int> squad, int enemies, float inf, string siteName, Vector3 site, bool live, bool youWereThere = false)
    {
        // squad must hold at least one goon because squad[0] names the boss. Go checks this before
        // calling.
        int power = 0;
        foreach (int k in squad) power += Crew.Power(k);
        int theirs = Theirs(enemies, inf);

        // The margin over twice the larger side lies between -0.5 and 0.5, so the raw chance runs
        // 0 to 1 before the clamp. Power 80 against theirs 105 gives 0.5 - 25/210 ≈ 0.38. The
        // clamp keeps an upset possible either way.
        float win = Mathf.Clamp(0.5f + (power - theirs) / (2f * Math.Max(Math.Max(power, theirs), 1)), 0.1f, 0.92f);
        bool won = Random.value < win;
        string regionName = Streets.RegionName(region);
        string boss = Roster.All[squad[0]].Short;          // whoever's first on the squad

        if (won)
        {
            Won(region, squad, inf, siteName, site, boss + " and the squad jumped the Benzies at " + siteName, false);
        }
        else
        {
            List<string> hurt = [];
            foreach (int k in squad)
            {
                if (Random.value < 0.55f)
                {
                    // Each goon has a 55% chance of 12 to 24 hours laid up, because Unity's int
                    // Range excludes the top.
                    Crew.Injure(k, Random.Range(12, 25) * 60);
                    hurt.Add(Roster.All[k].Short);
                }
            }

            foreach (int k in squad)
            {
                GoonSave save = Crew.Save(k);
                // Loyalty floors at 0 here and caps at 100 on a win.
                if (save != null) save.Loyalty = Mathf.Max(0, save.Loyalty - 5);
            }

            // A lost hit gives the Benzies 2 points in the region.
            Streets.ChangeInfluence(region, 0.02f);
            string hurtLine = hurt.Count > 0 ? " " + string.Join(", ", hurt) + " got hurt." : "";
            FybCommon.FortifyApi.Notify(Cartel.Name, $"The hit in {regionName} went bad. The Benzies were ready for {boss}'s crew.{hurtLine}");
            Cartel.Note($"Lost a hit in {regionName} ({power} vs {theirs}).{hurtLine}");
        }
    }

    private static void Won(int region, List<int> squad, float inf, string siteName, Vector3 site, string how, bool live)
    {
        string regionName = Streets.RegionName(region);

        // Being there for it is a fixed chunk; otherwise it scales with the squad, up to a cap.
        float drop = live
            ? 0.07f
            : Mathf.Min(0.08f, 0.035f + 0.01f * squad.Count);
        // Off site, 1 goon drops 4.5 points, 3 drop 6.5, 4 drop 7.5, and 5 or more hit the 8 cap.
        // Being there always drops 7.
        Streets.ChangeInfluence(region, -drop);

        // Takings only when you weren't there.
        int take = !live ? Mathf.RoundToInt(Random.Range(300f, 900f) * (1f + inf) / 10f) * 10 : 0;
        if (take > 0)
        {
            Cash.ToBank("Cartel: hit takings", take);
            Cartel.S.Loot += take;
        }

        Cartel.S.HitsWon++;
        List<string> hurt = [];
        foreach (int k in squad)
        {
            GoonSave save = Crew.Save(k);
            if (save == null) continue;
            // Being there earns double experience. Only off-site wins risk the 20% six-hour
            // injury.
            save.Xp += live ? 2 : 1;
            save.Loyalty = Mathf.Min(100, save.Loyalty + 6);
            if (!live && Random.value < 0.2f) { Crew.Injure(k, 6 * 60); hurt.Add(Roster.All[k].Short); }
        }
        string hurtLine = hurt.Count > 0 ? " " + string.Join(", ", hurt) + " took a hit." : "";
        string takeLine = take > 0 ? $" ${take:N0} taken off them (in the bank)." : "";
        FybCommon.FortifyApi.Notify(Cartel.Name, $"{how}. The Benzies lose ground in {regionName}.{takeLine}{hurtLine}");
        Cartel.Note($"Won a hit in {regionName}: Benzies influence down {Mathf.RoundToInt(drop * 100f)} points.{takeLine}{hurtLine}");

        // Your colours go up where it happened.
        try { Tags.Spray(site, region); }
        catch (Exception ex) { CartelCore.Log.Warning("Tag: " + ex.Message); }

        // While they're hostile they may hit back later on, in the evening or at night, unless a strike is already coming.
        if (Streets.Status == Streets.Benzies.Hostile && Cartel.S.RetaliateAt < 0 && Random.value < 0.65f)
        {
            int at = Clock.Now + Random.Range(10 * 60, 30 * 60);
            int mod = at % 1440;
            // Clock values are in minutes, 1440 to a day. A strike landing between 04:00 and 19:00
            // moves to that evening, 19:00 plus up to three hours. For example, a roll landing at
            // 10:00 (mod 600) moves to somewhere between 19:00 and 21:59 the same day.
            if (mod > 4 * 60 && mod < 19 * 60) at += 19 * 60 - mod + Random.Range(0, 180);
            // This catches what the line above lets through, 03:30 up to and including 04:00, and
            // moves it to 22:00 that day. Every strike therefore lands between 19:00 and 03:30.
            if (at % 1440 >= 210 && at % 1440 < 19 * 60) at = at / 1440 * 1440 + 22 * 60;
            Cartel.S.RetaliateAt = at;
            Cartel.S.RetaliateRegion = region;
            CartelCore.Log.Msg("The Benzies will hit back " + Clock.When(at) + ".");
        }
    }

    // ---------------------------------------------------------------- your turf under attack

    private static void HitBack(Player me)
    {
        // The strike was scheduled while they were hostile. If a truce or defeat came since, it is
        // dropped, since RetaliateAt is already cleared.
        if (Streets.Status != Streets.Benzies.Hostile) return;

        Placed hq = Flags.Hq;
        if (hq == null)
        {
            // no HQ to raid: lean on the customers where they hit instead
            int region = Cartel.S.RetaliateRegion;
            FybCommon.FortifyApi.Notify("The Benzies hit back", "They couldn't find your HQ, so they leaned on your customers in " + Streets.RegionName(region) + ".");
            Il2CppSystem.Collections.Generic.List<Customer> customers = Customer.UnlockedCustomers;
            try
            {
                int done = 0;
                // At most two customers are hit. Each one in the strike region is skipped half the
                // time, so fewer or none may be hit.
                for (int i = 0; customers != null && i < customers.Count && done < 2; i++)
                {
                    Customer c = customers[i];
                    if (c?.NPC == null || (int)c.NPC.Region != region || Random.value > 0.5f) continue;
                    c.NPC.RelationData?.ChangeRelationship(-0.4f, true);
                    done++;
                }
                // Only the customers actually hit are counted.
                Cartel.S.Poached += done;
            }
            catch { }
            Cartel.Note("The Benzies hit back by leaning on customers in " + Streets.RegionName(region) + ".");
            return;
        }

        Vector3 site = hq.Go.transform.position;
        int hqRegion = Streets.RegionOf(site);
        // This takes the larger of the HQ region's influence and the town average, so an HQ in a
        // quiet hood still faces the Benzies' general strength.
        float inf = Math.Max(Streets.Influence(hqRegion), Streets.AverageInfluence());
        // At most six attackers here, against seven for a hit: influence 1 gives 3 + 3 = 6.
        int enemies = Mathf.Clamp(3 + Mathf.RoundToInt(inf * 3f), 3, 6);

        // Who's at the HQ: HQ duty goons, collectors, the hit squad, and guards posted there.
        List<int> defenders = Defenders(hq);

        // You're there: the live version.
        if (World.DistanceToPlayer(site) < 150f && StartFight(FightKind.Defend, hqRegion, site, defenders, enemies, "your HQ")) return;

        // Otherwise: the numbers.
        int power = 0;
        foreach (int k in defenders) power += Crew.Power(k);
        int theirs = Theirs(enemies, inf);
        // Nobody at the HQ means a certain loss. The 0.55 base, against a hit's 0.5, gives
        // defenders the edge, and the cap is 0.95.
        float win = defenders.Count == 0 ? 0f : Mathf.Clamp(0.55f + (power - theirs) / (2f * Math.Max(Math.Max(power, theirs), 1)), 0.1f, 0.95f);

        if (Random.value < win)
        {
            Cartel.S.Defended++;
            Streets.ChangeInfluence(hqRegion, -0.02f);
            foreach (int k in defenders) { GoonSave save = Crew.Save(k); if (save != null) save.Xp++; }
            FybCommon.FortifyApi.Notify("The Benzies hit back", "They came for your HQ at " + Flags.Where(hq) + ". Your people ran them off.");
            Cartel.Note("Held the HQ against a Benzies attack.");
        }
        else
        {
            Cartel.S.Raided++;
            Streets.ChangeInfluence(hqRegion, 0.03f);
            foreach (int k in defenders) Crew.Injure(k, Random.Range(8, 20) * 60);

            FybCommon.FortifyApi.Notify("The Benzies hit back",
                defenders.Count == 0
                    ? "They shot up your HQ at " + Flags.Where(hq) + " and nobody was there to stop them. Keep goons at the HQ."
                    : $"They overran your HQ at {Flags.Where(hq)}. {defenders.Count} of your people are hurt.");
            Cartel.Note(defenders.Count == 0 ? "The Benzies shot up the empty HQ." : "The Benzies overran the HQ.");
        }
    }

    /// <summary>The goons who'd be at the HQ if it came to it: HQ duty, collectors, the hit squad, and guards posted there.</summary>
    private static List<int> Defenders(Placed hq)
    {
        List<int> result = [];
        for (int i = 0; i < Cartel.Slots; i++)
        {
            GoonSave save = Crew.Save(i);
            if (save == null || !Crew.Ready(i)) continue;
            Job job = (Job)save.Job;
            if (job == Job.Headquarters || job == Job.Collector || job == Job.HitSquad) { result.Add(i); continue; }
            if (job == Job.Guard && ReferenceEquals(Flags.Near(save.Post, 4f) ?? hq, hq)) result.Add(i);
        }
        return result;
    }

    // ---------------------------------------------------------------- the fight

    /// <summary>Whether a GameObject is one of the other side in a fight that's engaged.</summary>
    public static bool IsEnemy(GameObject go) => _fight != null && _fight.Engaged && go != null && _fight.Enemies.Contains(go);

    /// <summary>
    /// Weapons already softened, by native pointer.
    /// </summary>
    private static readonly HashSet<nint> Softened = [];

    /// <summary>Spawn the other crew around the site and send your squad after them, if there are goons left to spawn.</summary>
    private static bool StartFight(FightKind kind, int region, Vector3 site, List<int> squad, int enemies, string where)
    {
        GoonPool pool = Crew.NetworkSingletonCartel()?.GoonPool;
        if (pool == null || pool.UnspawnedGoonCount <= 0) return false;

        Fight f = new() { Kind = kind, Region = region, Site = site, Where = where, Start = Time.unscaledTime, Inf = Streets.Influence(region) };

        Player me = Player.Local;
        Vector3 anchor = me != null ? me.transform.position : site;
        for (int i = 0; i < enemies; i++)
        {
            // The pool can run dry partway through, so fewer than asked may spawn.
            if (pool.UnspawnedGoonCount <= 0) break;
            Vector3 pos;
            if (kind == FightKind.Hit)
            {
                // Enemies stand evenly round the site, 360/enemies degrees apart (120 for three),
                // 1.5 to 4 out. Both callers clamp enemies to at least 3, so there is no zero
                // divide.
                pos = site + Quaternion.Euler(0, i * (360f / enemies), 0) * Vector3.forward * Random.Range(1.5f, 4f);
                World.NavPoint(pos, 3f, out pos);
            }
            else if (!World.RingPoint(site, 26f, 38f, anchor, out pos))
            {
                // Defence attackers come from a ring 26 to 38 out from the HQ. If no ring point is
                // found, they start 30 to one side.
                pos = site + Vector3.right * 30f;
            }

            CartelGoon g = null;
            try { g = pool.SpawnGoon(pos); } catch { }
            if (g == null) continue;
            // the pool spawns them where it likes: put them where the ground search said to
            try { g.Movement?.Warp(pos); } catch { }
            try { g.Health?.RestoreHealth(); } catch { }
            Gear(g, f.Inf, i);
            f.Spawned.Add(g);
            f.Enemies.Add(g.gameObject);
        }
        // If nothing could spawn, this bails before any squad goon is borrowed, so the caller's
        // fallback to the numbers has nothing to undo.
        if (f.Enemies.Count == 0) return false;

        // Your squad: borrowed, moved in and armed.
        foreach (int k in squad)
        {
            GoonNpc goon = Crew.Npcs[k];
            if (!Crew.Alive(goon)) continue;
            NPC nat = goon.Native;
            if (nat == null) continue;

            f.Squad.Add(k);
            // The goon stays borrowed until EndFight or Reset clears it.
            Crew.Borrowed[k] = true;
            // Hit squads always come in 28 to 38 from the site, clear of enemies standing within
            // 4. At the HQ, only goons not already on stage are brought in, to 6 to 12 out.
            if (kind == FightKind.Hit || !Crew.OnStage(k))
            {
                // bring them in a little off the site
                if (!World.RingPoint(site, kind == FightKind.Hit ? 28f : 6f, kind == FightKind.Hit ? 38f : 12f, anchor, out Vector3 there)) there = site + Vector3.back * 30f;
                goon.Movement.Warp(there);
            }
            Crew.Show(goon, nat, true);
            Crew.MarkStage(k, true);
            try { nat.Health?.RestoreHealth(); } catch { }
            Crew.Arm(k, nat, Crew.Save(k));
        }

        // _fight is set only once both sides are in place, so Fighting and IsEnemy stay false
        // during setup.
        _fight = f;
        string what = kind == FightKind.Hit
            ? $"The hit is on: {where}, {Streets.RegionName(region)}. Your squad is moving in."
            : $"The Benzies are hitting {where}. Defend it!";
        FybCommon.FortifyApi.Notify(Cartel.Name, what);
        CartelCore.Log.Msg($"Fight: {kind} at {where} ({Streets.RegionName(region)}), {f.Squad.Count} of ours against {f.Enemies.Count}.");
        return true;
    }

    /// <summary>Your patrol came across one of the Benzies' dealers: send the patrol goons in that region after him.</summary>
    public static bool Skirmish(int region, GameObject target, string what)
    {
        if (_fight != null || target == null) return false;
        Player me = Player.Local;
        // Inf stays 0 and Spawned stays empty, so the dealer is never geared or queued for
        // despawn.
        Fight f = new() { Kind = FightKind.Dealer, Region = region, Site = target.transform.position, Where = what, Start = Time.unscaledTime };
        f.Enemies.Add(target);
        for (int k = 0; k < Cartel.Slots; k++)
        {
            GoonSave save = Crew.Save(k);
            if (save == null || !Crew.Ready(k) || save.Job != (int)Job.Patrol || save.Region != region) continue;
            GoonNpc goon = Crew.Npcs[k];
            if (!Crew.Alive(goon) || goon.Native == null) continue;
            f.Squad.Add(k);
            Crew.Borrowed[k] = true;
            // 2500 is 50 squared. Patrol goons more than 50 out, or off stage, are warped to 18 to
            // 26 from the dealer.
            if (!Crew.OnStage(k) || (goon.Transform.position - f.Site).sqrMagnitude > 2500f)
            {
                if (!World.RingPoint(f.Site, 18f, 26f, me != null ? me.transform.position : f.Site, out Vector3 there)) there = f.Site + Vector3.forward * 20f;
                goon.Movement.Warp(there);
            }
            Crew.Show(goon, goon.Native, true);
            Crew.MarkStage(k, true);
            Crew.Arm(k, goon.Native, save);
        }
        if (f.Squad.Count == 0) return false;
        _fight = f;
        FybCommon.FortifyApi.Notify(Cartel.Name, $"Your patrol spotted the Benzies' dealer working {Streets.RegionName(region)}. They're going after him.");
        return true;
    }

    /// <summary>Kit one of their people out to match the hood: the higher their influence, the likelier a gun.</summary>
    private static void Gear(CartelGoon g, float inf, int k)
    {
        try
        {
            CombatBehaviour b = g.Behaviour?.CombatBehaviour;
            if (b == null) return;
            // Influence 0 gives a 35% chance of a gun, influence 1 gives 85%.
            float gunChance = 0.35f + inf * 0.5f;
            if (Random.value < gunChance)
            {
                // every third one carries a revolver, the rest an M1911; sometimes something nicer
                Arms.Arm gun = Arms.All.Find(a => a.Path != null && !a.Melee && (k % 3 == 2 ? a.Path.Contains("Revolver") : a.Path.Contains("M1911"))) ?? Arms.All[0];
                List<Arms.Arm> nicer = Arms.All.FindAll(a => a.Path != null && a.Path.StartsWith("WoodArsenal/"));
                if (nicer.Count > 0 && Random.value < 0.4f) gun = nicer[Random.Range(0, nicer.Count)];
                if (gun.Path != null) b.SetWeapon(Arms.Resolve(gun.Path));
            }
            else
            {
                // the rest go in with melee
                List<Arms.Arm> irons = Arms.All.FindAll(a => a.Melee && a.Path != null);
                // k hands the melee weapons out in turn across the list.
                Arms.Arm iron = irons.Count > 0 ? irons[k % irons.Count] : Arms.All[0];
                if (iron.Path != null) b.SetWeapon(Arms.Resolve(iron.Path));
            }
            b.GiveUpRange = 60f;
            b.GiveUpAfterSuccessfulHits = 1000;
            b.DefaultSearchTime = 20f;
        }
        catch { }

        // Some cash on them.
        try
        {
            NPCInventory inv = g.Inventory;
            // Four in five carry cash.
            if (inv != null && Random.value < 0.8f) inv.AddRandomCashInstance();
        }
        catch { }
    }

    /// <summary>Make one of their guns slower to aim, less accurate and half as hard-hitting, once per weapon.</summary>
    private static void Soften(NPC n)
    {
        try
        {
            AvatarRangedWeapon g = n?.Avatar?.CurrentEquippable?.TryCast<AvatarRangedWeapon>();
            if (g == null) return;
            // Keyed on the native pointer because orders come round every second, and each pass
            // would otherwise halve the damage again. Damage 40 becomes 20 once and stays there.
            // Reset clears the set.
            if (!Softened.Add(g.Pointer)) return;
            g.AimTime_Min = Mathf.Max(g.AimTime_Min, 0.7f);
            g.AimTime_Max = Mathf.Max(g.AimTime_Max, g.AimTime_Min + 0.5f);
            g.HitChance_MinRange = Mathf.Min(g.HitChance_MinRange, 0.5f);
            g.HitChance_MaxRange = Mathf.Min(g.HitChance_MaxRange, 0.2f);
            g.Damage *= 0.5f;
        }
        catch { }
    }

    private static bool Up(GameObject go)
    {
        // Any exception, such as from an object already gone, counts as down.
        try
        {
            NPC n = go != null ? go.GetComponent<NPC>() : null;
            return n != null && n.IsConscious && n.Health != null && !n.Health.IsDead && !n.Health.IsKnockedOut;
        }
        catch { return false; }
    }

    private static void UpdateFight(Player me)
    {
        Fight f = _fight;
        float now = Time.unscaledTime;

        int enemiesUp = 0;
        foreach (GameObject e in f.Enemies) if (Up(e)) enemiesUp++;
        int squadUp = 0;
        foreach (int k in f.Squad) { GoonNpc goon = Crew.Npcs[k]; if (Crew.Alive(goon) && goon.IsConscious) squadUp++; }

        float dist = Vector3.Distance(me.transform.position, f.Site);
        string tag = Cartel.Name.ToUpperInvariant();
        Banner = f.Kind == FightKind.Hit
            ? $"HIT  {Streets.RegionName(f.Region)}:  {tag} {squadUp}  vs  BENZIES {enemiesUp}"
            : f.Kind == FightKind.Defend
                ? $"DEFEND THE HQ:  {tag} {squadUp}  vs  BENZIES {enemiesUp}"
                : $"{tag} vs THE BENZIES' DEALER";
        // Past 220 the banner is hidden, but the fight keeps running until the loss rules or the
        // timer end it.
        if (dist > 220f) Banner = null;

        // Your side goes for the nearest Benzies.
        if (now >= f.NextOrders)
        {
            // Orders go out at most once a second.
            f.NextOrders = now + 1f;
            foreach (int k in f.Squad)
            {
                GoonNpc goon = Crew.Npcs[k];
                if (!Crew.Alive(goon) || !goon.IsConscious) continue;
                NPC nat = goon.Native;
                if (nat == null) continue;
                GameObject target = null;
                float best = float.MaxValue;
                foreach (GameObject en in f.Enemies)
                {
                    if (!Up(en)) continue;
                    float d = (en.transform.position - goon.Transform.position).sqrMagnitude;
                    if (d >= best) continue;
                    best = d;
                    target = en;
                }
                if (target == null) continue;
                // After the first two seconds, a goon already in combat keeps its own target.
                // Before that, orders are reissued every second even mid-fight.
                if (Crew.Fighting(nat) && now - f.Start >= 2f) continue;     // leave them to it
                Crew.Attack(k, goon, nat, Crew.Save(k), target);
            }

            // Their side comes for yours: the nearest of your squad, or you if you're closer.
            if (f.Kind != FightKind.Hit || f.Engaged || now - f.Start > 6f)
            {
                // For a hit, their side holds off for the first six seconds so the squad, warped
                // in 28 to 38 out, can close. Defence and dealer fights engage at once. Once set
                // this stays set, and IsEnemy only reports enemies from here on.
                f.Engaged = true;
                foreach (CartelGoon g in f.Spawned)
                {
                    if (g == null || !g.IsConscious) continue;
                    try
                    {
                        CombatBehaviour b = g.Behaviour?.CombatBehaviour;
                        if (b == null) continue;

                        Soften(g);                              // their guns go easier on yours

                        if (b.Active) continue;                 // they're committed, let them work

                        GameObject target = null;
                        float best = float.MaxValue;
                        foreach (int k in f.Squad)
                        {
                            GoonNpc goon = Crew.Npcs[k];
                            if (!Crew.Alive(goon) || !goon.IsConscious) continue;
                            float d = (goon.Transform.position - g.transform.position).sqrMagnitude;
                            if (d >= best) continue;
                            best = d;
                            target = goon.gameObject;
                        }
                        float toMe = (me.transform.position - g.transform.position).sqrMagnitude;
                        // You become the target when you're up and closer than any squad goon.
                        if (!World.PlayerDown() && toMe < best) target = me.gameObject;

                        // The server call needs a NetworkObject. A target without one leaves this
                        // goon's orders unchanged.
                        NetworkObject t = target != null ? target.GetComponent<NetworkObject>() : null;
                        if (t != null) b.SetTargetAndEnable_Server(t);
                    }
                    catch { }
                }
            }
        }

        // Resolve.
        if (enemiesUp == 0) { EndFight(true); return; }
        bool lost = World.PlayerDown() || dist > 180f;
        // Enemies are checked first, so both sides dropping together counts as a win. A loss needs
        // the whole squad down and you either down or more than 180 out. While you are up and
        // near, the fight goes on with you alone.
        if (squadUp == 0 && lost) { EndFight(false); return; }
        // Dealer chases run out after 180 seconds, hits and defences after 420. Running out counts
        // as a loss with the held-on message.
        if (now - f.Start > (f.Kind == FightKind.Dealer ? 180f : 420f))
        {
            EndFight(false, true);      // ran the clock out: they held on
        }
    }

    private static void EndFight(bool won, bool timedOut = false)
    {
        Fight f = _fight;
        // Cleared first so Won and the rest see no fight running.
        _fight = null;
        Banner = null;

        foreach (int k in f.Squad)
        {
            GoonNpc goon = Crew.Npcs[k];
            // Released even for dead goons, so none stays borrowed.
            Crew.Borrowed[k] = false;
            if (!Crew.Alive(goon)) continue;
            Crew.StandDown(goon.Native);
            // Goons still down at the end are laid up 6 hours after a win, 14 after a loss.
            if (!goon.IsConscious) Crew.Injure(k, (won ? 6 : 14) * 60);
        }

        foreach (CartelGoon g in f.Spawned)
        {
            if (g == null) continue;
            try { g.Behaviour?.CombatBehaviour?.Disable(); } catch { }
            Cleanup.Add((g, Time.unscaledTime));        // despawned when you walk off, or on a timer
        }

        string regionName = Streets.RegionName(f.Region);

        switch (f.Kind)
        {
            case FightKind.Hit:
                if (won) Won(f.Region, f.Squad, f.Inf, f.Where, f.Site, "You and the squad took " + f.Where + " apart", true);
                else
                {
                    Streets.ChangeInfluence(f.Region, 0.02f);
                    foreach (int k in f.Squad) { GoonSave save = Crew.Save(k); if (save != null) save.Loyalty = Mathf.Max(0, save.Loyalty - 5); }
                    FybCommon.FortifyApi.Notify(Cartel.Name, timedOut ? "The Benzies held " + f.Where + ". Regroup and try again." : $"The hit in {regionName} failed. Your squad is down.");
                    Cartel.Note($"Lost a hit in {regionName} (live).");
                }
                break;

            case FightKind.Defend:
                if (won)
                {
                    Cartel.S.Defended++;
                    Streets.ChangeInfluence(f.Region, -0.03f);
                    foreach (int k in f.Squad) { GoonSave save = Crew.Save(k); if (save != null) save.Xp++; }
                    FybCommon.FortifyApi.Notify(Cartel.Name, "You held the HQ. The Benzies won't forget that.");
                    Cartel.Note("Held the HQ against a Benzies attack (live).");
                }
                else
                {
                    Cartel.S.Raided++;
                    Streets.ChangeInfluence(f.Region, 0.03f);
                    FybCommon.FortifyApi.Notify(Cartel.Name, "The Benzies overran your HQ.");
                    Cartel.Note("The Benzies overran the HQ (live).");
                }
                break;

            default:        // a Benzies dealer you caught working
                if (won)
                {
                    CartelDealer dealer = null;
                    try { dealer = f.Enemies[0]?.GetComponent<CartelDealer>(); } catch { }
                    Streets.DealBroken(f.Region, dealer);
                    foreach (int k in f.Squad) { GoonSave save = Crew.Save(k); if (save != null) save.Xp++; }
                }
                else FybCommon.FortifyApi.Notify(Cartel.Name, $"The Benzies' dealer in {regionName} got away from your patrol.");
                break;
        }

        CartelCore.Log.Msg($"Fight over: {f.Kind} at {f.Where}, {(won ? "won" : "lost")}.");
    }

    /// <summary>Despawn the beaten and the ones you've walked away from. Call every frame.</summary>
    public static void UpdateCleanup()
    {
        if (Cleanup.Count == 0) return;
        Player me = Player.Local;
        // Walks backwards so RemoveAt doesn't skip entries.
        for (int i = Cleanup.Count - 1; i >= 0; i--)
        {
            (CartelGoon g, float time) = Cleanup[i];
            if (g == null) { Cleanup.RemoveAt(i); continue; }
            // keep them while you're close and it hasn't been long; otherwise despawn
            if ((me != null && Vector3.Distance(me.transform.position, g.transform.position) < 70f && Time.unscaledTime - time < 240f)) continue;
            // With no local player, every queued goon is despawned at once.
            try { if (g.IsGoonSpawned) g.Despawn(); } catch { }
            Cleanup.RemoveAt(i);
        }
    }

    /// <summary>Drop any fight and give the borrowed goons back.</summary>
    public static void Reset()
    {
        _fight = null;
        Banner = null;
        _warned = false;
        Cleanup.Clear();
        Softened.Clear();
        for (int k = 0; k < Cartel.Slots; k++) Crew.Borrowed[k] = false;
    }

    /// <summary>Dev tool: the planned hit goes now, near where you're standing.</summary>
    public static void DevHitNow()
    {
        Player me = Player.Local;
        if (me == null) return;
        if (Cartel.S.Plan == null)
        {
            // hit whatever's nearest the player
            int region = Streets.RegionOf(me.transform.position);
            // Outside any region, region 0 is used.
            if (region < 0) region = 0;
            List<(Vector3 Spot, string Name)> spots = Sites(region);
            if (spots.Count == 0) { CartelCore.Log.Msg("Dev: no Benzies spot nearby."); return; }
            spots.Sort((a, b) => (a.Spot - me.transform.position).sqrMagnitude.CompareTo((b.Spot - me.transform.position).sqrMagnitude));
            (Vector3 spot, string name) = spots[0];
            Cartel.S.Plan = new HitPlan { Region = region, At = Clock.Now, Site = [spot.x, spot.y, spot.z], SiteName = name };
        }
        // At set to now makes the next Update fire the hit.
        Cartel.S.Plan.At = Clock.Now;
        Cartel.S.NextHit = -1;
        CartelCore.Log.Msg("Dev: hit at " + Cartel.S.Plan.SiteName + " now.");
    }

    /// <summary>Dev tool: make the Benzies hit back now, at the HQ or on the customers if there's no HQ.</summary>
    public static void DevHitBack()
    {
        Cartel.S.RetaliateAt = Clock.Now;
        Cartel.S.RetaliateRegion = Math.Max(0, Streets.RegionOf(Player.Local.transform.position));
        CartelCore.Log.Msg("Dev: the Benzies hit back now.");
    }
}
