/*
 * Runs the host-side behaviour of the hired goons, twice a second: it rebuilds one shared list of
 * nearby threats, then ticks every registered slot to redress him, stage him on the map, pick and
 * attack a threat, escort the player, walk to his post, or park him out of sight. All state lives
 * in static per-slot arrays indexed by slot, filled by Register and cleared by Reset, and the
 * first tick after a Reset parks every man. Guests skip all of this and only redress the goons
 * they render. Borrowed slots are still dressed and still count as on stage, but receive no orders
 * from here.
 */
namespace CartelRising
{
    using FybCommon;
    using MelonLoader;
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.IO;

    using UnityEngine;
    using Il2CppScheduleOne.Cartel;
    using Il2CppScheduleOne.AvatarFramework.Customization;
    using Il2CppScheduleOne.NPCs.Behaviour;
    using Il2CppScheduleOne.NPCs;
    using Il2CppScheduleOne.NPCs.Actions;
    using Il2CppScheduleOne.NPCs.Relation;
    using Il2CppScheduleOne.NPCs.Responses;
    using Il2CppScheduleOne.NPCs.Schedules;
    using Il2CppScheduleOne.PlayerScripts;
    using Il2CppScheduleOne.UI.Dialogue;
    using Il2CppScheduleOne.DevUtilities;

    using Il2CppInterop.Runtime;
    using Il2CppInterop.Runtime.Injection;
    using Il2CppInterop.Runtime.InteropTypes;
    using Il2CppInterop.Runtime.InteropTypes.Arrays;

    using Il2CppFishNet;
    using Il2CppFishNet.Object;
    using Il2CppFishNet.Object.Synchronizing;
    using Il2CppFishNet.Managing.Object;
    using Il2CppFishNet.Serializing;
    using Il2CppFishNet.Broadcast;
    using Il2CppFishNet.Connection;
    using WoodKit;
    /// <summary>
    /// Drives the hired goons: stages each one by his job, picks threats for him to fight,
    /// and parks him out of sight when he is off duty.
    /// </summary>
    internal static class Crew
    {
        /// <summary>
        /// All per-slot arrays are indexed by slot and hold Cartel.Slots entries.
        /// </summary>
        public static readonly GoonNpc[] Npcs = new GoonNpc[Cartel.Slots];
        /// <summary>
        /// Last look key applied to each slot; -1 forces a redress on the next tick. On the host
        /// the key is LookVersion * 2 plus 1 with a vest, on a guest it is LookVersion alone.
        /// </summary>
        private static readonly int[] Dressed = { -1, -1, -1, -1, -1, -1, -1, -1 };
        /// <summary>
        /// True while the man has been brought onto the map by Tick; Park clears it.
        /// </summary>
        private static readonly bool[] Stage = new bool[Cartel.Slots];
        /// <summary>
        /// Earliest unscaled time a new move or attack order may be sent, so orders are not
        /// repeated every pass.
        /// </summary>
        private static readonly float[] NextOrder = new float[Cartel.Slots];
        /// <summary>
        /// Threat last ordered; picking a different one re-orders at once.
        /// </summary>
        private static readonly GameObject[] Target = new GameObject[Cartel.Slots];
        /// <summary>
        /// Leg counter handed to Streets.PatrolSpot; raised each pass the man is within 2.5 m of
        /// his current spot.
        /// </summary>
        private static readonly int[] PatrolLeg = new int[Cartel.Slots];
        /// <summary>
        /// Unscaled time he was first seen unconscious while staged; 0 means not down.
        /// </summary>
        private static readonly float[] DownSince = new float[Cartel.Slots];
        /// <summary>
        /// False until the first tick after Reset, which parks him instead of driving him.
        /// </summary>
        private static readonly bool[] Settled = new bool[Cartel.Slots];
        /// <summary>
        /// _next limits Update to one pass per 0.5 s; _nextThreats is also 0.5 s but is only
        /// checked inside a pass that got through.
        /// </summary>
        private static float _next, _nextThreats;
        /// <summary>True while any goon has been fighting within the last few seconds.</summary>
        public static bool Busy => Time.unscaledTime - _lastFight < 4f;
        /// <summary>
        /// Starts far in the past so Busy is false until the first fight.
        /// </summary>
        private static float _lastFight = -100f;
        /// <summary>
        /// Rebuilt on each scan by FindThreats and read by every slot's Tick.
        /// </summary>
        private static readonly List<GameObject> Threats = new List<GameObject>();
        /// <summary>Slots currently lent out: not driven by us.</summary>
        public static readonly bool[] Borrowed = new bool[Cartel.Slots];
        /// <summary>
        /// Keyed by the native pointer of a ranged weapon so Tune changes each weapon once;
        /// repeated Attack calls would otherwise keep adding to its hit chance.
        /// </summary>
        private static readonly Dictionary<nint, bool> Tuned = new Dictionary<nint, bool>();
        /// <summary>
        /// ID prefixes whose fighting NPCs count as threats whoever they are fighting.
        /// </summary>
        private static readonly string[] HostileIds = { "htf_benzie_", "turf_rojo_", "turf_tide_" };
        public static void Register(GoonNpc n)
        {
            // Slots outside the arrays are ignored; resetting Dressed makes the next tick dress
            // the new object.
            if (n != null && n.Slot >= 0 && n.Slot < Npcs.Length) { Npcs[n.Slot] = n; Dressed[n.Slot] = -1; }
        }
        public static void Reset()
        {
            // PatrolLeg, NextOrder and Npcs keep their values across a reset.
            for (int i = 0; i < Cartel.Slots; i++)
            { Dressed[i] = -1; Stage[i] = false; Target[i] = null; Borrowed[i] = false; DownSince[i] = 0; Settled[i] = false; }
            Threats.Clear();
        }
        public static bool Alive(GoonNpc n)
        { try { return n != null && n.gameObject != null; } catch { return false; } }
        /// <summary>
        /// Null for a slot beyond the saved goon list, which every caller treats as not hired.
        /// </summary>
        public static GoonSave Save(int slot) => slot >= 0 && slot < Cartel.S.Goons.Count ? Cartel.S.Goons[slot] : null;
        /// <summary>
        /// HurtUntil is compared with Clock.Now in the same units Injure adds.
        /// </summary>
        public static bool Hurt(int slot) { GoonSave g = Save(slot); return g != null && g.HurtUntil > Clock.Now; }
        public static bool Ready(int slot) { GoonSave g = Save(slot); return g != null && g.Hired && !Hurt(slot); }
        public static int Level(int slot)
        {
            int xp = Save(slot)?.Xp ?? 0;
            // Xp gives 0 to 3 bonus levels at 2, 6 and 12; e.g. roster level 2 with 7 xp gives 2 +
            // 2 = 4.
            return Roster.All[slot].Level + (xp >= 12 ? 3 : xp >= 6 ? 2 : xp >= 2 ? 1 : 0);
        }
        /// <summary>A single fight score: arms, level, vest and build.</summary>
        public static int Power(int slot)
        {
            GoonSave g = Save(slot);
            if (g == null || !g.Hired) return 0;
            // Example: level 4, an arm of power 5, a vest and roster health 150 give 10 + 16 + 5 +
            // 6 + 150 / 30 = 42; the health term uses integer division.
            return 10 + 4 * Level(slot) + Arms.Get(Arms.IndexOf(g.Arm)).Power + (g.Vest ? 6 : 0) + Roster.All[slot].Health / 30;
        }
        /// <summary>His status line on the crew page.</summary>
        public static string JobText(int slot)
        {
            GoonSave g = Save(slot);
            if (g == null || !g.Hired) return "Not hired";
            if (Hurt(slot)) return "Recovering (" + Clock.Span(g.HurtUntil - Clock.Now) + ")";
            string w;
            switch ((Job)g.Job)
            {
                case Job.Bodyguard: w = "Bodyguard"; break;
                case Job.Guard: w = "Guarding a flag"; break;
                case Job.Patrol: w = "Patrolling " + Streets.RegionName(g.Region); break;
                case Job.Collector: w = "Collector"; break;
                case Job.HitSquad: w = "Hit squad"; break;
                default: w = "At the HQ"; break;
            }
            return w;
        }
        public static void Update()
        {
            // Guests never run the threat scan or give orders.
            if (FortifyApi.IsGuest) { GuestLook(); return; }
            // Times are unscaled, so the throttle runs the same under any time scale.
            Player me = Player.Local; if (me == null || Time.unscaledTime < _next) return; _next = Time.unscaledTime + 0.5f;
            if (Time.unscaledTime >= _nextThreats) { _nextThreats = Time.unscaledTime + 0.5f; FindThreats(me); }
            for (int i = 0; i < Npcs.Length; i++)
            {
                GoonNpc n = Npcs[i];
                if (!Alive(n)) continue;
                // One slot's exception does not stop the others; it is logged only on frames
                // divisible by 900, so most are silent.
                try { Tick(i, n, me); }
                catch (Exception x) { if (Time.frameCount % 900 == 0) CartelCore.Log.Warning($"Goon {i}: {x.Message}"); }
            }
        }
        /// <summary>Guests only dress the goons they render, once per look version.</summary>
        private static void GuestLook()
        {
            for (int i = 0; i < Cartel.Slots; i++)
            {
                GoonNpc n = Npcs[i]; if (!Alive(n)) continue;
                // Guests key only on LookVersion and never apply a vest.
                if (Dressed[i] != Cartel.LookVersion)
                { Dressed[i] = Cartel.LookVersion; n.Dress(Cartel.Primary, Cartel.Secondary, false, apply: true); }
            }
        }
        private static void Tick(int i, GoonNpc n, Player me)
        {
            // Without a native NPC or a save entry the slot is skipped entirely.
            GoonSave g = Save(i); NPC nat = n.Native; if (nat == null || g == null) return;
            // Redress whenever the cartel look or the vest changes.
            int look = Cartel.LookVersion * 2 + (g.Vest ? 1 : 0);
            // Example: LookVersion 3 with a vest gives key 7. SetHealth runs after the dress
            // because the vest changes maximum health.
            if (Dressed[i] != look) { Dressed[i] = look; n.Dress(Cartel.Primary, Cartel.Secondary, g.Vest, true); SetHealth(i, nat); }
            // A lent-out man is dressed here but otherwise left alone.
            if (Borrowed[i]) return;
            // First tick after a load: send everyone home.
            if (!Settled[i]) { Settled[i] = true; Park(i, n, nat); return; }
            // Every job is off until the cartel is founded, and while he is hired but hurt.
            bool on = g.Hired && !Hurt(i) && Cartel.S.Founded;
            Vector3 spot = default; bool escort = false; bool patrol = false;
            if (on)
            {
                // Collector, HitSquad and any other value fall to the default and stand at the HQ.
                switch ((Job)g.Job)
                {
                    // A bodyguard goes off duty while the player is in a vehicle or down, which
                    // sends him through Leave.
                    case Job.Bodyguard: escort = true; on = !InVehicle(me) && !World.PlayerDown(); break;
                    // A guard uses the flag within 4 m of his saved post, else the HQ; with
                    // neither he is off duty.
                    case Job.Guard: Placement.Placed f = Flags.Near(g.Post, 4f) ?? Flags.Hq; on = f != null; if (on) spot = Flags.StandSpot(f, i); break;
                    // PatrolSpot both decides whether the patrol runs and writes the spot to walk
                    // to.
                    case Job.Patrol: patrol = true; on = Streets.PatrolSpot(g.Region, me.transform.position, i, PatrolLeg[i], Stage[i], n.Transform.position, out spot); break;
                    default: Placement.Placed hq = Flags.Hq; on = hq != null; if (on) spot = Flags.StandSpot(hq, i); break;
                }
            }
            // A man out for the count too long, or far from the player for a while, is
            // shipped off to recover and parked.
            if (Stage[i] && !n.IsConscious)
            {
                // Stamped once, when he is first seen down.
                if (DownSince[i] <= 0) DownSince[i] = Time.unscaledTime;
                float downFor = Time.unscaledTime - DownSince[i];
                // Example: down 30 s and 35 m from the player, he is parked; down 30 s but 10 m
                // away, he waits until 90 s.
                if ((downFor > 25f && (me.transform.position - n.Transform.position).sqrMagnitude > 30f * 30f) || downFor > 90f)
                {
                    // Injure is skipped if already hurt, avoiding a second loyalty loss and note.
                    if (!Hurt(i)) Injure(i, 360, "got knocked out and is recovering");
                    Park(i, n, nat);
                }
                // An unconscious staged man gets no other orders.
                return;
            }
            DownSince[i] = 0f;
            if (!on)
            {
                // A man who was never staged stays parked; a staged one walks off first.
                if (Stage[i]) Leave(i, n, nat, me);
                return;
            }
            // Stage: bring him onto the map behind the player or at his post.
            Vector3 p0 = me.transform.position;
            if (!Stage[i])
            {
                // An escort appears 9 m behind the player; other jobs start at their spot.
                Vector3 spawn = escort ? Behind(me, 9f) : spot;
                if (!escort)
                {   // A post close to the player is swapped for a point further out, so he walks in.
                    Vector3 further;
                    // Example: a post 10 m from the player is replaced by a ring point 18 to 26 m
                    // out; patrols and a failed RingPoint keep the original point.
                    if ((spawn - p0).sqrMagnitude < 25f * 25f && !patrol && World.RingPoint(spawn, 18f, 26f, p0, out further))
                        spawn = further;
                }
                // NavPoint's out value replaces spawn whatever it returns.
                World.NavPoint(spawn, 6f, out spawn); n.Movement.Warp(spawn);
                // Armed as he is staged, so the weapon is set before any attack.
                Show(n, nat, true); Stage[i] = true; Arm(i, nat, g);
            }
            // Pick the nearest threat within watch of whatever he is minding.
            Vector3 p = n.Transform.position;
            // An escort watches 28 m around the player, a patrol 20 m around himself, everyone
            // else 20 m around his spot.
            float watch = escort ? 28f : 20f;
            Vector3 centre = escort ? p0 : patrol ? p : spot;
            GameObject pick = null; float pickD = float.MaxValue;
            foreach (GameObject t in Threats)
            {
                if (t == null) continue;
                // Threats are filtered by the watched centre but ranked by distance to the man
                // himself.
                if ((t.transform.position - centre).sqrMagnitude > watch * watch) continue;
                float d = (t.transform.position - p).sqrMagnitude;
                if (d < pickD) { pickD = d; pick = t; }
            }
            if (pick != null)
            {
                // Any pick keeps Busy true for the next 4 s.
                _lastFight = Time.unscaledTime;
                // A new target is ordered at once; the same target is re-ordered only if combat
                // has dropped and 1.2 s have passed.
                if (Target[i] != pick || (!Fighting(nat) && Time.unscaledTime >= NextOrder[i]))
                {
                    NextOrder[i] = Time.unscaledTime + 1.2f;
                    Target[i] = pick; Attack(i, n, nat, g, pick);
                }
                return;
            }
            // Combat is disabled once, when the last threat disappears.
            if (Target[i] != null) { Target[i] = null; StandDown(nat); }
            // Escort: a man far behind and out of view is warped close; otherwise he walks to his slot.
            if (escort)
            {
                float gap = (p - p0).magnitude;
                // Over 60 m and unseen, he is warped 7 m behind the player; if NavPoint fails he
                // gets no order this pass.
                if (gap > 60f && !Seen(p, p0))
                { Vector3 f; if (World.NavPoint(Behind(me, 7f), 5f, out f)) { n.Movement.Warp(f); return; } }
                else if (gap > 4.5f && Time.unscaledTime >= NextOrder[i])
                { NextOrder[i] = Time.unscaledTime + 0.8f; n.Movement.SetDestination(Beside(me, i)); }
                return;
            }
            // At post: walk to the spot, or warp there when very far and unseen. A patrol takes
            // the next leg once close enough; a man standing at his post faces out.
            float d2 = (p - spot).sqrMagnitude;
            // 6.25 is 2.5 m squared.
            if (patrol && d2 < 6.25f) PatrolLeg[i]++;
            // He counts as arrived within 1.2 m; walk orders repeat at most every 2 s.
            if (d2 > 1.2f * 1.2f && Time.unscaledTime >= NextOrder[i])
            {
                NextOrder[i] = Time.unscaledTime + 2f;
                // Warping needs over 120 m and not Seen, so the jump is not visible.
                if (d2 > 120f * 120f && !Seen(p, p0)) n.Movement.Warp(spot);
                else n.Movement.SetDestination(spot);
            }
            else if (!patrol && d2 <= 1.2f * 1.2f && Time.frameCount % Cartel.Slots == i)
            {
                // He faces a point 6 m in front of the HQ flag, or the player when there is no HQ;
                // this only runs on passes whose frame count modulo Slots equals his slot.
                Face(n, Flags.Hq != null ? Flags.Hq.Go.transform.position + Flags.Hq.Go.transform.forward * 6f : p0);
            }
        }
        /// <summary>
        /// A failed check counts as not in a vehicle.
        /// </summary>
        private static bool InVehicle(Player me) { try { return me.CurrentVehicle != null; } catch { return false; } }
        /// <summary>Close to, or in view of, the player.</summary>
        private static bool Seen(Vector3 p, Vector3 me)
        {
            float dist = (p - me).magnitude;
            // Within 25 m always counts as seen.
            if (dist < 25f) return true;
            try
            {
                Camera c = Camera.main; if (c == null) return dist < 60f;
                Vector3 vp = c.WorldToViewportPoint(p + Vector3.up);
                // In front of the camera, inside the viewport with a 10% margin, aimed 1 m above
                // the feet, and under 90 m; without a camera or on error, anything under 60 m
                // counts.
                return vp.z > 0f && vp.x > -0.1f && vp.x < 1.1f && vp.y > -0.1f && vp.y < 1.1f && dist < 90f;
            }
            catch { return dist < 60f; }
        }
        /// <summary>A point the given distance behind the player, off to a side a little.</summary>
        private static Vector3 Behind(Player me, float dist)
        {
            Transform t = me.transform;
            // The random sideways offset of up to 2 m keeps men from arriving on one exact point.
            return t.position - t.forward * dist + t.right * UnityEngine.Random.Range(-2f, 2f);
        }
        /// <summary>An escort's slot beside and behind the player: alternating sides, staggered.</summary>
        private static Vector3 Beside(Player me, int i)
        {
            Transform t = me.transform;
            // Example: slot 0 sits 1.6 m right and 2.2 m back; slot 3 sits 2.3 m left and 3.0 m
            // back.
            float side = (i % 2 == 0 ? 1f : -1f) * (1.6f + (i / 2) * 0.7f);
            return t.position - t.forward * (2.2f + (i / 2) * 0.8f) + t.right * side;
        }
        private static void Face(GoonNpc n, Vector3 p)
        { try { var d = p - n.Transform.position; d.y = 0; if (d.sqrMagnitude > 0.01f) n.Movement.FacePoint(p); } catch { } }
        public static void Show(GoonNpc n, NPC nat, bool on)
        {
            // KeepDrawn is only called when showing; the collider follows visibility so a hidden
            // man does not block anything.
            try { if (on) FortifyApi.KeepDrawn(nat); nat.SetVisible(on, FortifyApi.IsHost); } catch { }
            Solid(nat, on);
        }
        public static void Solid(NPC nat, bool on)
        {
            // The collider is written only when its state differs.
            try { CapsuleCollider cc = nat?.Movement?._capsuleCollider; if (cc != null && cc.enabled != on) cc.enabled = on; } catch { }
        }
        public static void Park(int i, GoonNpc n, NPC nat)
        {
            // Each step has its own guard so one failure does not stop the rest; he is revived
            // before the warp so he can be staged again, and Stage is cleared last so the next
            // on-duty tick stages him afresh.
            StandDown(nat);
            try { if (!n.IsConscious || n.IsDead) n.Revive(); } catch { }
            try { n.Movement.Warp(n.Holding); } catch { }
            Show(n, nat, false);
            Stage[i] = false; Target[i] = null;
        }
        /// <summary>A job's over: walk away from the player, then leave the scene.</summary>
        private static void Leave(int i, GoonNpc n, NPC nat, Player me)
        {
            Vector3 p = n.Transform.position;
            // Out of view, or down: park him straight away.
            if (!Seen(p, me.transform.position) || !n.IsConscious) { Park(i, n, nat); return; }
            if (Time.unscaledTime >= NextOrder[i])
            {
                // Re-ordered every 3 s toward a point 40 m straight away from the player, snapped
                // within 10 m.
                NextOrder[i] = Time.unscaledTime + 3f;
                Vector3 away; if (World.NavPoint(p + (p - me.transform.position).normalized * 40f, 10f, out away)) n.Movement.SetDestination(away);
            }
        }
        public static void SendHome(int i)
        {
            // Parks the slot now whatever his job; Tick will stage him again on its next pass if
            // he is still on duty.
            GoonNpc n = Npcs[i]; if (!Alive(n)) return; NPC nat = n.Native; if (nat != null) Park(i, n, nat);
        }
        public static void Injure(int i, int minutes, string what = null)
        {
            GoonSave g = Save(i); if (g == null) return;
            // Max means a shorter injury never cuts an existing one short.
            g.HurtUntil = Mathf.Max(g.HurtUntil, Clock.Now + minutes);
            // Every call costs 4 loyalty, floored at 0.
            g.Loyalty = Mathf.Max(0, g.Loyalty - 4);
            if (!string.IsNullOrEmpty(what)) Cartel.Note(Roster.All[i].Short + " " + what + ".");
        }
        // Health follows the build, the vest and the level.
        private static void SetHealth(int i, NPC nat)
        {
            try
            {
                NPCHealth h = nat.Health; if (h == null) return;
                int basis = Roster.All[i].Health; GoonSave g = Save(i);
                // Example: roster health 100 with a vest at level 4 wants 100 + 70 + 32 = 202.
                // Only a gap over 1 rewrites it, and RestoreHealth then refills him to full.
                float want = basis + (g != null && g.Vest ? 70 : 0) + Level(i) * 8f;
                if (Mathf.Abs(h.MaxHealth - want) > 1f) { h.MaxHealth = want; h.RestoreHealth(); }
            }
            catch { }
        }
        private static Il2CppScheduleOne.Combat.CombatBehaviour Combat(NPC nat)
        {
            try { return nat != null && nat.Behaviour != null ? nat.Behaviour.CombatBehaviour : null; } catch { return null; }
        }
        public static bool Fighting(NPC nat) { try { var c = Combat(nat); return c != null && c.Active; } catch { return false; } }
        /// <summary>
        /// Disabled only when combat is active or enabled.
        /// </summary>
        public static void StandDown(NPC nat) { try { var c = Combat(nat); if (c != null && (c.Active || c.Enabled)) c.Disable(); } catch { } }
        public static void Arm(int i, NPC nat, GoonSave g)
        {
            Arms.Arm a = Arms.Get(Arms.IndexOf(g?.Arm));
            var combat = Combat(nat); if (combat == null) return;
            // An arm with no path clears the weapon instead.
            try { if (a.Path != null) combat.SetWeapon(Arms.Resolve(a.Path)); else combat.ClearWeapon(); }
            catch { }
        }
        public static void Attack(int i, GoonNpc n, NPC nat, GoonSave g, GameObject target)
        {
            var combat = Combat(nat);
            // The give-up range, hit count and search time are raised so he keeps pursuing.
            try { if (combat != null) { combat.GiveUpRange = 45f; combat.GiveUpAfterSuccessfulHits = 1000; combat.DefaultSearchTime = 10f; } }
            catch { }
            Arm(i, nat, g);
            try
            {
                NetworkObject net = target.GetComponent<NetworkObject>();
                // A target without a NetworkObject is never engaged, though Target still holds it.
                if (net != null && combat != null) combat.SetTargetAndEnable_Server(net);
            }
            catch { }
            // Tune runs after Arm so it sees the weapon just equipped.
            Tune(nat, Level(i));
        }
        private static void Tune(NPC nat, int level)
        {
            try
            {
                var w = nat?.Avatar?.CurrentEquippable?.TryCast<Il2CppScheduleOne.AvatarFramework.Equipping.AvatarRangedWeapon>();
                if (w == null || Tuned.ContainsKey(w.Pointer)) return;
                Tuned[w.Pointer] = true;
                // Example: an AimTime_Min of 0.3 becomes 0.4; the maximum then stays between min +
                // 0.2 and 1.2.
                w.AimTime_Min = Mathf.Clamp(w.AimTime_Min, 0.4f, 0.7f);
                w.AimTime_Max = Mathf.Clamp(w.AimTime_Max, w.AimTime_Min + 0.2f, 1.2f);
                // At level 4 the close-range hit chance gains 0.16, capped at 1.
                w.HitChance_MinRange = Mathf.Clamp01(w.HitChance_MinRange + 0.04f * level);
                w.HitChance_MaxRange = Mathf.Clamp01(w.HitChance_MaxRange + 0.03f * level);
                w.CanShootWhileMoving = true;
            }
            catch { }
        }
        /// <summary>
        /// Everything alive the crew may fight: rival cartel goons that are fighting or at war
        /// with us, and any other NPC that is fighting with a hostile id or against the player
        /// or one of ours. Police are never counted.
        /// </summary>
        private static void FindThreats(Player me)
        {
            Threats.Clear();
            // Native pointers of our own men, so they are never counted as threats.
            var crew = new System.Collections.Generic.HashSet<nint>();
            foreach (GoonNpc n in Npcs)
            { NPC nat = Alive(n) ? n.Native : null; if (nat != null) crew.Add(nat.Pointer); }
            // Only trouble near the player or near one of ours counts.
            Vector3 p = me.transform.position;
            // Zero when the player has no NetworkObject.
            nint mine = IntPtr.Zero; try { mine = me.NetworkObject != null ? me.NetworkObject.Pointer : IntPtr.Zero; } catch { }
            // Rival cartel goons: those fighting or at war with us.
            try
            {
                var pool = NetworkSingletonCartel()?.GoonPool;
                var spawned = pool?.spawnedGoons;
                for (int ri = 0; spawned != null && ri < spawned.Count; ri++)
                {
                    var rival = spawned[ri];
                    if (rival == null || !rival.IsConscious || !rival.isVisible) continue;
                    // Rivals count within 160 m of the player, other NPCs within 120 m, or
                    // anywhere within 40 m of a staged or borrowed goon.
                    if ((rival.transform.position - p).sqrMagnitude > 160f * 160f && !NearAnyGoon(rival.transform.position)) continue;
                    var rc = Combat(rival); if ((rc != null && rc.Active) || CartelRising.War.IsEnemy(rival.gameObject)) Threats.Add(rival.gameObject);
                }
            }
            catch { }
            try
            {
                var all = Il2CppScheduleOne.NPCs.NPCManager.NPCRegistry;
                for (int j = 0; all != null && j < all.Count; j++)
                {
                    NPC c = all[j]; if (c == null || crew.Contains(c.Pointer) || !c.isVisible || !c.IsConscious) continue;
                    if ((c.transform.position - p).sqrMagnitude > 120f * 120f && !NearAnyGoon(c.transform.position)) continue;
                    if (c.TryCast<Il2CppScheduleOne.Cartel.CartelGoon>() != null) continue; // rival goons handled above
                    var b = Combat(c); if (b == null || !b.Active) continue;
                    // A null ID matches no prefix.
                    string id = c.ID ?? ""; bool hostile = false;
                    foreach (string h in HostileIds) if (id.StartsWith(h, StringComparison.Ordinal)) { hostile = true; break; }
                    if (!hostile)
                    {
                        try
                        {
                            // Hostile if he is fighting the local player's network object or one
                            // of our crew.
                            var net = b.Target == null ? null : b.Target.NetworkObject;
                            if (net != null && net.Pointer == mine) hostile = true;
                            else { var tn = net == null ? null : net.GetComponent<NPC>(); if (tn != null && crew.Contains(tn.Pointer)) hostile = true; }
                        }
                        catch { }
                    }
                    if (!hostile || IsCop(c)) continue; // never turn on the police
                    Threats.Add(c.gameObject);
                }
            }
            catch { }
        }
        /// <summary>Whether the NPC is a police officer.</summary>
        private static bool IsCop(NPC n)
        {
            try { return n.TryCast<Il2CppScheduleOne.Police.PoliceOfficer>() != null; } catch { return false; }
        }
        private static bool NearAnyGoon(Vector3 p)
        {
            for (int i = 0; i < Cartel.Slots; i++)
            {
                // Only men out on the map, staged or borrowed, can pull in distant trouble.
                if (!Stage[i] && !Borrowed[i]) continue;
                GoonNpc n = Npcs[i];
                try { if (Alive(n) && (n.Transform.position - p).sqrMagnitude < 40f * 40f) return true; } catch { }
            }
            return false;
        }

        public static Il2CppScheduleOne.Cartel.Cartel NetworkSingletonCartel()
        {
            // Null when the singleton lookup throws.
            try { return Il2CppScheduleOne.DevUtilities.NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance; }
            catch { return null; }
        }

        /// <summary>Whether a slot's man is out on the map, staged by us or lent out.</summary>
        public static bool OnStage(int i) { return Stage[i] || Borrowed[i]; }

        /// <summary>Record a slot's staging without touching its pose, so Park finds him too.</summary>
        public static void MarkStage(int i, bool on) { Stage[i] = on; }
    }
}
