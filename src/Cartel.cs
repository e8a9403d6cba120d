/*
 * Holds the cartel's identity and record. When solo or hosting it reads the persisted CartelSave;
 * when playing as a guest it reads a mirror filled from the host's shared state. Load pulls JSON
 * from the save store, repairs missing lists and pads the goon slots before anything reads them,
 * and Save writes the record back. Found sets the name, colours and emblem, logs the change and
 * pushes the new look out through Share. UpdateShare runs every frame but throttles the host's
 * broadcast to every two seconds and the guest's read to every second. LookVersion is bumped
 * whenever the visible identity changes.
 */
using System;
using System.Text.Json;
using UnityEngine;

namespace CartelRising
{
    /// <summary>
    /// Everything about your cartel: the player's own, or - when you play as a guest - the host's, mirrored across.
    /// </summary>
    internal static class Cartel
    {
        /// <summary>
        /// Key under which the serialized CartelSave is stored through FortifyApi.GetData and
        /// SetData.
        /// </summary>
        private const string SaveKey = "Cartel";
        public const int MaxName     = 22;
        /// <summary>
        /// Number of goon slots; Load and Reset pad S.Goons up to this count.
        /// </summary>
        public const int Slots       = 8;

        // The guest's mirror.
        private static bool   _guestFounded;
        private static string _guestName;
        /// <summary>
        /// Defaults match CartelSave's: primary 0 (Gold), secondary 7 (Black), emblem 0.
        /// </summary>
        private static int    _guestPrimary, _guestSecondary = 7, _guestEmblem;

        /// <summary>Bumped when the colours, name or a look change, so anything drawn in the cartel's colours
        /// redraws itself.</summary>
        public static int LookVersion;

        /// <summary>
        /// Channel name for the host-to-guest state used by Share and UpdateShare.
        /// </summary>
        private const string ShareKey = "cartelrising";
        /// <summary>
        /// Last line the host broadcast; Share skips the call when the new line is identical.
        /// </summary>
        private static string _lastShared;
        /// <summary>
        /// Unscaled-time deadlines that throttle UpdateShare, so the host shares at most every 2 s
        /// and a guest reads at most every 1 s.
        /// </summary>
        private static float  _nextShare, _nextRead;

        public static bool   Founded   => FybCommon.FortifyApi.IsGuest ? _guestFounded        : S.Founded;
        /// <summary>
        /// Guests see the host's name as sent. The host's own name is trimmed, and a blank one
        /// falls back to the same placeholder.
        /// </summary>
        public static string Name      => FybCommon.FortifyApi.IsGuest ? _guestName ?? "your cartel"
                                        : string.IsNullOrWhiteSpace(S.Name) ? "your cartel" : S.Name.Trim();

        /// <summary>Your colours, each with its name.</summary>
        public static readonly (string, Color)[] Palette =
        {
            ("Gold",       new Color(0.95f, 0.72f, 0.18f)),
            ("Orange",     new Color(1.00f, 0.45f, 0.08f)),
            ("Purple",     new Color(0.55f, 0.20f, 0.85f)),
            ("Pink",       new Color(1.00f, 0.30f, 0.65f)),
            ("Teal",       new Color(0.10f, 0.75f, 0.70f)),
            ("White",      new Color(0.92f, 0.92f, 0.92f)),
            ("Silver",     new Color(0.55f, 0.58f, 0.62f)),
            ("Black",      new Color(0.08f, 0.08f, 0.09f)),
            ("Red",        new Color(0.78f, 0.08f, 0.08f)),
            ("Royal Blue", new Color(0.12f, 0.28f, 0.85f)),
            ("Lime",       new Color(0.55f, 0.90f, 0.15f)),
            ("Brown",      new Color(0.42f, 0.26f, 0.13f)),
        };

        public static readonly string[] Emblems = { "Crown", "Star", "Diamond", "Bolt", "Spade", "Skull" };

        /// <summary>
        /// Clamped so a bad stored or shared value still indexes inside the arrays; a stored 15
        /// reads as 11 (Brown), and -2 reads as 0 (Gold).
        /// </summary>
        public static int PrimaryIndex   => Mathf.Clamp(FybCommon.FortifyApi.IsGuest ? _guestPrimary   : S.Primary,   0, Palette.Length - 1);
        public static int SecondaryIndex => Mathf.Clamp(FybCommon.FortifyApi.IsGuest ? _guestSecondary : S.Secondary, 0, Palette.Length - 1);
        public static int EmblemIndex    => Mathf.Clamp(FybCommon.FortifyApi.IsGuest ? _guestEmblem    : S.Emblem,    0, Emblems.Length - 1);
        public static Color Primary      => Palette[PrimaryIndex].Item2;
        public static Color Secondary    => Palette[SecondaryIndex].Item2;

        /// <summary>The name painted in the primary colour. A dark primary is unreadable on the black cartel book, so
        /// it leans further toward white.</summary>
        public static Color TextColour
        {
            // A dark colour, whose brightest channel is under 0.35, moves 60% toward white; others
            // move 12%. Black (max 0.08) becomes about 0.63 grey, while Gold's red barely moves
            // (0.95 to 0.956).
            get { var c = Primary; return Color.Lerp(c, Color.white, c.maxColorComponent < 0.35f ? 0.6f : 0.12f); }
        }

        /// <summary>
        /// The live record. Load and Reset replace it wholesale, so a reference taken before either
        /// call goes stale.
        /// </summary>
        public static CartelSave S = new CartelSave();

        public static void Load()
        {
            // Starts from defaults so a missing key or a failed read still leaves a usable record.
            S = new CartelSave();
            try
            {
                var raw = FybCommon.FortifyApi.GetData(SaveKey);
                // An absent or empty entry means no cartel yet and keeps the defaults; JSON that
                // deserializes to null is replaced as well.
                if (!string.IsNullOrEmpty(raw))
                    S = JsonSerializer.Deserialize<CartelSave>(raw) ?? new CartelSave();
            }
            catch (Exception e)
            {
                CartelCore.Log.Warning("Couldn't read the saved cartel (" + e.Message + "); starting fresh.");
                S = new CartelSave();
            }
            // An explicit null in the JSON overwrites the list initializers, so each list is
            // restored here and the goons are padded to Slots before anything indexes them.
            S.Goons ??= new System.Collections.Generic.List<GoonSave>();
            while (S.Goons.Count < Slots) S.Goons.Add(new GoonSave());
            S.Tags ??= new System.Collections.Generic.List<TagSave>();
            S.Log  ??= new System.Collections.Generic.List<string>();
            // Clears the guest side of Looks and calls Looks.Sync with true, then bumps
            // LookVersion so anything drawn in the cartel's colours redraws.
            Looks.ResetGuest();
            Looks.Sync(true);
            LookVersion++;
            CartelCore.Log.Msg(S.Founded
                ? $"Your cartel: {Name} ({Palette[PrimaryIndex].Item1} and {Palette[SecondaryIndex].Item1}), {HiredCount()} on the payroll."
                : "No cartel founded in this save yet. Open the Cartel app on your phone to found one.");
        }

        /// <summary>
        /// Serialization or storage errors are logged and swallowed, so a failure here doesn't
        /// throw into the save hook it runs from.
        /// </summary>
        public static void Save()
        {
            try { FybCommon.FortifyApi.SetData(SaveKey, JsonSerializer.Serialize(S)); }
            catch (Exception e) { CartelCore.Log.Warning("Couldn't save the cartel: " + e.Message); }
        }

        /// <summary>Start the next cartel with a clean slate.</summary>
        public static void Reset()
        {
            // Also returns the guest mirror to the same defaults as its field initializers.
            S = new CartelSave();
            while (S.Goons.Count < Slots) S.Goons.Add(new GoonSave());
            _guestFounded = false; _guestName = null; _guestPrimary = _guestEmblem = 0; _guestSecondary = 7;
            Looks.ResetGuest();
            Looks.Sync(true);
            LookVersion++;
        }

        /// <summary>
        /// Dismissed slots stay in the list but aren't counted; only slots with Hired set add to
        /// the total.
        /// </summary>
        public static int HiredCount()
        {
            int n = 0;
            foreach (var g in S.Goons) if (g.Hired) n++;
            return n;
        }

        /// <summary>Found (or re-skin) the cartel.</summary>
        public static void Found(string name, int primary, int secondary, int emblem)
        {
            // Captured before Founded is set, so the log can tell a first founding from a re-skin.
            bool first = !S.Founded;
            S.Founded  = true;
            // A blank name becomes "The Syndicate"; any other name is trimmed before it is stored.
            S.Name     = string.IsNullOrWhiteSpace(name) ? "The Syndicate" : name.Trim();
            S.Primary  = primary;
            S.Secondary = secondary;
            S.Emblem   = emblem;
            // FoundedDay is set only while it is still -1, so re-skins keep the original day.
            if (S.FoundedDay < 0) S.FoundedDay = Clock.Day;
            LookVersion++;

            Note(first ? $"{S.Name} was founded." : $"New colours: {Palette[primary].Item1} and {Palette[secondary].Item1}.");
            // Errors pushing the look elsewhere are ignored, so the founding still reaches Share.
            try { Links.PushLookToTurfWars(); } catch { }
            Share();
        }

        /// <summary>Add a line to the log (newest first).</summary>
        public static void Note(string line)
        {
            // Clock.Day is zero-based, so the first day is logged as "Day 1".
            var when = $"Day {Clock.Day + 1} {Clock.TimeText(Clock.Minute)}";
            S.Log.Insert(0, when + "  " + line);
            // Index 0 is the newest entry, so trimming from the end keeps the 40 most recent.
            if (S.Log.Count > 40) S.Log.RemoveRange(40, S.Log.Count - 40);
            CartelCore.Log.Msg(line);
        }

        // -------- co-op: the host's cartel is the one that goes down; these put it somewhere both players can read --------

        /// <summary>The host's cartel, written for everyone connected. (The log stays on the host's own phone.)</summary>
        public static void Share()
        {
            // Only the host broadcasts; guests pick the line up in UpdateShare.
            if (FybCommon.FortifyApi.IsGuest) return;
            // Fields go in a fixed order (founded, name, primary, secondary, emblem, summary,
            // looks) that UpdateShare reads by index. Pipes inside the name and the summary become
            // slashes so they can't shift the fields.
            var line = string.Join("|",
                S.Founded ? 1 : 0, (S.Name ?? "").Replace("|", "/"), S.Primary, S.Secondary, S.Emblem,
                Streets.Summary().Replace("|", "/"), Looks.ToShare());
            if (line == _lastShared) return;
            _lastShared = line;
            FybCommon.FortifyApi.ShareState(ShareKey, line);
        }

        /// <summary>Host: keep the share current. Guest: pick up whatever the host set last.</summary>
        public static void UpdateShare()
        {
            if (!FybCommon.FortifyApi.IsGuest)
            {
                // Host path: every two seconds of unscaled time it refreshes the looks and
                // rebroadcasts, and Share drops the line if it is unchanged.
                if (Time.unscaledTime < _nextShare) return;
                _nextShare = Time.unscaledTime + 2f;
                Looks.Sync(false);
                Share();
                return;
            }
            if (Time.unscaledTime < _nextRead) return;
            // Guest path: polls once a second. An empty line, or one with fewer than six fields,
            // leaves the mirror as it was.
            _nextRead = Time.unscaledTime + 1f;

            var line = FybCommon.FortifyApi.SharedState(ShareKey);
            if (string.IsNullOrEmpty(line)) return;
            var p = line.Split('|');
            if (p.Length < 6) return;
            bool founded = p[0] == "1";
            // A field that fails to parse reads as 0, which means Gold or the first emblem.
            int.TryParse(p[2], out var primary);
            int.TryParse(p[3], out var secondary);
            int.TryParse(p[4], out var emblem);
            var name = string.IsNullOrWhiteSpace(p[1]) ? null : p[1];
            // LookVersion moves only when something visible changed, so a one-second poll doesn't
            // force a redraw each time.
            if (founded != _guestFounded || name != _guestName || primary != _guestPrimary || secondary != _guestSecondary || emblem != _guestEmblem)
            {
                _guestFounded = founded; _guestName = name; _guestPrimary = primary; _guestSecondary = secondary; _guestEmblem = emblem;
                LookVersion++;
            }
            GuestSummary = p[5];
            // The looks field is optional; a six-field line passes an empty string.
            Looks.FromShare(p.Length >= 7 ? p[6] : "");
        }

        /// <summary>Your cartel's turf and state, if you're playing as a guest and the host has started one.</summary>
        public static string GuestSummary { get; private set; }
    }
}
