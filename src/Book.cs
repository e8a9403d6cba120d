/*
 * Runs the cartel's in-game book: a centred panel drawn through FortifyApi with pages for the
 * overview, crew, war, log and dev tools, plus a form for naming and colouring the cartel. Open
 * queues the opening until the phone has slid away. Update runs that queued open and reads keys:
 * Escape, Enter and typed characters for the founding form and the goon editor's name fields. Draw
 * paints the panel and the current page. Update and Draw share static state: the open flag, the
 * tab, the founding text buffer and picks, and the editor's draft look and focused field.
 * FortifyApi's typing flag is switched on when the founding form or a name field starts and off
 * when it ends, so those calls must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using FybCommon;
using MelonLoader;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using UnityEngine;
using WoodKit;

namespace CartelRising
{
    /// <summary>
    /// All state is static, so the tab, selections and picks survive between openings until Reset
    /// clears some of them.
    /// </summary>
    internal static class Book
    {
        /// <summary>
        /// Set by OpenNow and cleared by Close; while it is false, Update only services a queued
        /// open and Draw paints nothing.
        /// </summary>
        public static bool IsOpen { get; private set; }
        /// <summary>
        /// Unscaled time at which a queued open fires, or -1 when none is queued. A positive value
        /// also makes Open ignore further calls until OpenNow clears it.
        /// </summary>
        private static float _openAt = -1f;

        /// <summary>
        /// Shared fills and text tints; Good and Bad colour status lines green and red across every
        /// page.
        /// </summary>
        private static readonly Color Panel = new Color(0.06f, 0.055f, 0.065f, 0.96f);
        private static readonly Color Row = new Color(0.13f, 0.12f, 0.14f, 0.95f);
        private static readonly Color Dim = new Color(0.72f, 0.70f, 0.68f);
        private static readonly Color Good = new Color(0.45f, 0.85f, 0.45f);
        private static readonly Color Bad = new Color(0.95f, 0.45f, 0.40f);

        /// <summary>
        /// Index into the tab list built in Draw: 0 Overview, 1 Crew, 2 War, 3 Log, and 4 Dev only
        /// while FortifyApi.DevKeys is on.
        /// </summary>
        private static int _tab;
        /// <summary>
        /// True while the name-and-colour form replaces the pages; the typing flag stays on for as
        /// long as it is true.
        /// </summary>
        private static bool _founding;
        /// <summary>
        /// Frame on which the book opened; Update skips key handling on that frame so a key read
        /// that same frame isn't also treated as book input.
        /// </summary>
        private static int _openFrame;
        /// <summary>
        /// Crew slot whose details are shown on the Crew page; row clicks set it, and Reset puts it
        /// back to 0.
        /// </summary>
        private static int _sel;
        // The 3D goon editor: which goon we're customising, and the choices so far.
        private static int _edit = -1;
        /// <summary>
        /// Working copy of the look being edited, or null outside the editor; it reaches the goon's
        /// save only when Done is pressed.
        /// </summary>
        private static GoonLook _draft;
        // The focused name field in the editor: 0 first, 1 last, 2 nickname, -1 none.
        private static int _field = -1;
        /// <summary>
        /// Live text of the focused name field. FocusName loads it from NameOf, TypeName edits it
        /// (capped at 14 characters), and CommitName writes it back.
        /// </summary>
        private static readonly System.Text.StringBuilder NameBuf = new System.Text.StringBuilder();
        /// <summary>
        /// Region chosen on the War page for a hit, or -1 until DrawWar defaults it to the region
        /// with the highest influence.
        /// </summary>
        private static int _region = -1;
        /// <summary>
        /// Hour of day (0 to 23) for the next planned hit; the War page arrows wrap it around
        /// midnight.
        /// </summary>
        private static int _hour = 22;
        /// <summary>
        /// Two-click firing: the slot armed by the first click, and the unscaled time when that
        /// arming lapses (3 seconds after it).
        /// </summary>
        private static int _confirmFire = -1;
        private static float _confirmUntil;
        /// <summary>
        /// Text of the cartel name typed into the founding form, limited by Update to
        /// Cartel.MaxName characters.
        /// </summary>
        private static readonly System.Text.StringBuilder Buf = new System.Text.StringBuilder();
        /// <summary>
        /// Footer message shown in place of the cash line until _flashUntil, which Flash sets 4
        /// seconds ahead.
        /// </summary>
        private static string _flash;
        private static float _flashUntil;
        /// <summary>
        /// Founding form picks: indexes into Cartel.Palette for the main and second colour rows and
        /// into Cartel.Emblems, loaded by BeginFounding and handed to Cartel.Found.
        /// </summary>
        private static int _p, _s, _e;
        /// <summary>
        /// Founding-form banner texture, cached against _previewKey so it is rebuilt only when the
        /// typed name or a pick changes.
        /// </summary>
        private static Texture2D _preview;
        private static string _previewKey;
        /// <summary>
        /// Overview banner texture, cached against Cartel.LookVersion; -1 forces the first build.
        /// </summary>
        private static Texture2D _bannerTex;
        private static int _bannerLook = -1;

        /// <summary>
        /// Queues or performs the opening, depending on whether the phone or gameplay menu had to
        /// be shut first.
        /// </summary>
        public static void Open()
        {
            if (IsOpen || _openAt > 0f) return; // Don't let external clicks stack another queued open.
            // Our own book and the phone share the middle of the screen: close the phone first, let it slide away, then
            // open ours.
            bool phoneClosed = ClosePhone();
            // With the phone shut, the real open waits 0.45 seconds and Update fires it. Otherwise
            // _openAt is set to the current time only briefly, because OpenNow runs at once and
            // resets it to -1.
            _openAt = Time.unscaledTime + (phoneClosed ? 0.45f : 0f);
            if (!phoneClosed) OpenNow();
        }

        /// <summary>Shuts the phone if it's up; true if it was.</summary>
        private static bool ClosePhone()
        {
            // Also becomes true when the gameplay menu was open, so that case gets the same delay
            // before the book appears.
            bool was = false;
            // Each lookup has its own try, so a failure reaching the phone still lets the menu be
            // closed; any exception simply counts as "not open".
            try
            {
                Phone ph = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Phone>.Instance;
                if (ph != null && ph.IsOpen) { was = true; ph.SetIsOpen(false); }
            }
            catch { }
            try
            {
                // After the phone closes, the last-used screen is often the gameplay pause menu. It paints full-screen and
                // would sit on top of the book, so it is closed here.
                GameplayMenu gm = Singleton<GameplayMenu>.Instance;
                // Close is called whether or not the menu reports itself open; IsOpen only affects
                // the return value.
                if (gm != null) { if (gm.IsOpen) was = true; gm.Close(); }
            }
            catch { }
            return was;
        }

        /// <summary>
        /// Does the actual opening, either straight from Open or later from Update once the queued
        /// time passes.
        /// </summary>
        private static void OpenNow()
        {
            _openAt = -1f;
            // Guards against a second open, since the queued path and a direct call can both reach
            // here.
            if (IsOpen) return;
            IsOpen = true;
            _openFrame = Time.frameCount;
            // Registers the menu with FortifyApi under MenuName; Close releases it under the same
            // name.
            FortifyApi.OpenMenu(MenuName);
            // Founding is a host job. Guests read the book but don't get the form.
            if (!Cartel.Founded && !FortifyApi.IsGuest) BeginFounding();
            else _founding = false;
            Arms.FindMelee();
        }

        /// <summary>
        /// The key passed to both OpenMenu and CloseMenu, so the two calls must keep using this
        /// same constant.
        /// </summary>
        private const string MenuName = "cartelrising_book";

        /// <summary>Keep the cursor free while our menu is up, since phones and sprays lock it. While typing, Fortify's
        /// flag mutes the game's keys.</summary>
        private static void Hold()
        {
            // Both settings are forced back every call, so anything that relocks or hides the
            // cursor is undone on the next Update or Draw.
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            if (!Cursor.visible) Cursor.visible = true;
            // Typing only matters while the founding form or an editor name field is active;
            // otherwise the cursor fix is all that runs.
            if (!_founding && _field < 0) return;
            // Typing is switched on again only when the game doesn't already report typing; a
            // failed read of GameInput is ignored.
            try { if (!Il2CppScheduleOne.GameInput.IsTyping) FortifyApi.Typing(true); } catch { }
        }

        /// <summary>
        /// Shuts the book and clears every mode, turning typing off first when a mode that enabled
        /// it is active.
        /// </summary>
        public static void Close()
        {
            if (!IsOpen) return;
            // Matches the places that turned typing on: BeginFounding and FocusName.
            if (_founding || _field >= 0) FortifyApi.Typing(false);
            // Clearing _edit abandons an open editor session without saving its draft.
            IsOpen = false; _founding = false; _field = -1; _edit = -1;
            FortifyApi.CloseMenu(MenuName);
        }

        // -------------------------------------------------------------------------------------------------
        // Founding

        private static void BeginFounding()
        {
            _founding = true; Buf.Clear();
            string cur = Cartel.S.Founded ? Cartel.S.Name : Links.TurfName();
            if (!string.IsNullOrWhiteSpace(cur)) Buf.Append(cur.Trim());
            // Links.TurfColour may return a negative value; Math.Max turns that into palette index
            // 0 so Cartel.Palette[_p] stays in range.
            _p = Cartel.S.Founded ? Cartel.S.Primary : Math.Max(0, Links.TurfColour());
            // A cartel that isn't yet founded starts with second colour index 7. DrawFounding also
            // compares against that entry when choosing the name's text colour.
            _s = Cartel.S.Founded ? Cartel.S.Secondary : 7;
            // The emblem always comes from the save, founded or not.
            _e = Cartel.S.Emblem;
            FortifyApi.Typing(true);
        }

        /// <summary>
        /// Shows a footer message for 4 seconds, replacing any message still showing.
        /// </summary>
        private static void Flash(string s) { _flash = s; _flashUntil = Time.unscaledTime + 4f; }

        /// <summary>Per-frame: hold the cursor, read typing from Fortify, handle Esc and Enter.</summary>
        public static void Update()
        {
            // Deferred open, waiting for the phone to close.
            if (_openAt > 0f && !IsOpen)
            {
                // While an open is queued, nothing else in Update runs, even after the open fires
                // this frame.
                if (Time.unscaledTime >= _openAt) OpenNow();
                return;
            }

            if (!IsOpen) return;
            Hold();
            // Skips input on the opening frame; Hold has already run, so the cursor is still
            // freed.
            if (Time.frameCount == _openFrame) return;

            // Escape unwinds one level: it leaves a rename form, or leaves the editor, or closes
            // the book. A first founding has no pages behind it, so Escape closes the book there.
            if (Keys.RawDown(KeyCode.Escape))
            {
                if (_founding && Cartel.S.Founded) { _founding = false; FortifyApi.Typing(false); }
                else if (_edit >= 0) EndEdit();
                else Close();
                return;
            }

            // The goon editor's name fields type too.
            if (_field >= 0) { TypeName(); return; }
            if (!_founding) return;

            // Enter saves the form through Found, exactly as the Save or Found button does.
            if (Keys.RawDown(KeyCode.Return) || Keys.RawDown(KeyCode.KeypadEnter)) { Found(); return; }

            bool shift = Keys.RawHeld(KeyCode.LeftShift) || Keys.RawHeld(KeyCode.RightShift);
            // Keys.Typed returns the characters typed this frame; each one is filtered below
            // before it reaches Buf.
            string typed = Keys.Typed(shift);
            for (int i = 0; i < typed.Length; i++)
            {
                char c = typed[i];
                // Backspace removes the last character and still works when the buffer is full.
                if (c == '\b') { if (Buf.Length > 0) Buf.Length--; continue; }
                if (c == '\r' || c == '\n') continue;
                // Characters beyond Cartel.MaxName are dropped, but later backspaces in the same
                // string still apply.
                if (Buf.Length >= Cartel.MaxName) continue;
                // Only letters, digits, space and the punctuation ' - . & ! are kept, and only
                // those Glyphs.CanShow accepts.
                if (!(char.IsLetterOrDigit(c) || " '-.&!".IndexOf(c) >= 0)) continue;
                if (!Glyphs.CanShow(c)) continue;
                // No leading space and no double spaces: typing "A", space, space, "B" leaves "A
                // B". A trailing space can remain.
                if (c == ' ' && (Buf.Length == 0 || Buf[Buf.Length - 1] == ' ')) continue;
                Buf.Append(c);
            }
        }

        /// <summary>
        /// Saves the form; guests can't found or rename, so for them it returns without doing
        /// anything.
        /// </summary>
        private static void Found()
        {
            if (FortifyApi.IsGuest) return;
            // Captured before Cartel.Found runs, because that call changes Cartel.S.Founded.
            bool first = !Cartel.S.Founded;
            Cartel.Found(Buf.ToString(), _p, _s, _e);
            _founding = false;
            FortifyApi.Typing(false);
            // Only the first founding sends the notification and jumps to the Crew tab (index 1);
            // a rename just returns to the current page.
            if (first)
            {
                // The hint depends on whether any Cartel Flag is already planted, since a planted
                // flag serves as the HQ.
                FortifyApi.Notify(Cartel.Name, Flags.All.Count > 0
                    ? "Founded. Your flag is your HQ. Hire your first goons in the Crew page."
                    : "Founded. Buy a Cartel Flag at Dan's Hardware or Handy Hank's and plant it: that's your HQ. Then hire your first goons.");
                _tab = 1;
            }
        }

        // -------------------------------------------------------------------------------------------------
        // Drawing

        private static Rect _r;

        /// <summary>
        /// Paints the whole book; it returns at once when the book is closed.
        /// </summary>
        public static void Draw()
        {
            if (!IsOpen) return;
            Hold();
            // At most 1120 by 680, with at least 20 pixels of margin on each side: a 1024 by 768
            // screen gives 984 by 680.
            float w = Mathf.Min(1120f, Screen.width - 40f), h = Mathf.Min(680f, Screen.height - 40f);
            _r = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);

            FortifyApi.UiFill(_r, Panel);
            // The frame takes the cartel's main colour once founded, and grey before that.
            FortifyApi.UiFrame(_r, Cartel.Founded ? Cartel.Primary : new Color(0.6f, 0.6f, 0.6f), 3f);

            // The founding form replaces the header, tabs and pages entirely.
            if (_founding) { DrawFounding(); return; }
            // Reached when the cartel isn't founded and no form is up, as for a guest, since
            // OpenNow starts the form for the host.
            if (!Cartel.Founded)
            {
                FortifyApi.UiText(new Rect(_r.x, _r.y + 40f, _r.width, 60f), "The host hasn't founded a cartel yet.", 20, Color.white, TextAnchor.MiddleCenter, true);
                if (FortifyApi.UiButton(new Rect(_r.center.x - 80f, _r.yMax - 70f, 160f, 44f), "Close", true, false, 17)) Close();
                return;
            }

            FortifyApi.UiText(new Rect(_r.x + 20f, _r.y + 10f, 520f, 36f), Cartel.Name.ToUpperInvariant(), 26, Cartel.TextColour, TextAnchor.MiddleLeft, true);

            string[] tabs = FortifyApi.DevKeys ? new[] { "Overview", "Crew", "War", "Log", "Dev" } : new[] { "Overview", "Crew", "War", "Log" };
            // Falls back to Overview if the Dev tab was showing when DevKeys was switched off.
            if (_tab >= tabs.Length) _tab = 0;
            float tx = _r.x + 20f;
            for (int i = 0; i < tabs.Length; i++)
            {
                if (FortifyApi.UiButton(new Rect(tx, _r.y + 52f, 130f, 34f), tabs[i], true, _tab == i, 16)) _tab = i;
                tx += 138f;
            }
            // Returns straight after Close so nothing more is painted for a book that is now shut.
            if (FortifyApi.UiButton(new Rect(_r.xMax - 150f, _r.y + 12f, 130f, 34f), "Close (Esc)", true, false, 15)) { Close(); return; }

            // The editor belongs to the Crew page; switching away puts the goon back as they were.
            if (_tab != 1 && _edit >= 0) EndEdit();

            Rect body = new Rect(_r.x + 20f, _r.y + 100f, _r.width - 40f, _r.height - 140f);
            // An exception in a page is shown as a message in the page area instead of escaping
            // Draw, so the footer still paints.
            try
            {
                switch (_tab)
                {
                    case 1: DrawCrew(body); break;
                    case 2: DrawWar(body); break;
                    case 3: DrawLog(body); break;
                    case 4: DrawDev(body); break;
                    default: DrawOverview(body); break;
                }
            }
            catch (Exception e) { FortifyApi.UiText(body, "Couldn't draw this page: " + e.Message, 15, Bad, TextAnchor.MiddleCenter, true); }

            // Footer precedence: a live flash message first, then the guest notice, then cash on
            // hand and in the bank.
            string foot = _flash != null && Time.unscaledTime < _flashUntil ? _flash
                : FortifyApi.IsGuest ? "Co-op: the host runs the cartel. You can read the book."
                : $"Cash ${Cash.OnHand:N0}   Bank ${Cash.Bank:N0}";
            FortifyApi.UiText(new Rect(_r.x + 20f, _r.yMax - 34f, _r.width - 40f, 24f), foot, 14, Dim, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Draws the name box, two colour rows, emblem buttons and a live banner preview. Save runs
        /// Found, and Cancel mirrors the Escape handling in Update.
        /// </summary>
        private static void DrawFounding()
        {
            Rect b = _r;
            FortifyApi.UiText(new Rect(b.x, b.y + 14f, b.width, 34f), Cartel.S.Founded ? "YOUR CARTEL'S NAME AND COLOURS" : "FOUND YOUR CARTEL", 24, Color.white, TextAnchor.MiddleCenter, true);

            Rect box = new Rect(b.x + 40f, b.y + 60f, b.width * 0.5f - 60f, 48f);
            FortifyApi.UiFill(box, new Color(0f, 0f, 0f, 0.6f));
            FortifyApi.UiFrame(box, new Color(1f, 1f, 1f, 0.25f), 1f);
            // Blinks the text cursor: the whole number of half-seconds alternates even and odd, so
            // the bar is on for half a second and off for half.
            bool cursor = (int)(Time.unscaledTime * 2f) % 2 == 0;
            string shown = Buf.Length > 0 ? Buf + (cursor ? "|" : " ") : (cursor ? "|" : "type a name");
            // The placeholder is 40% white. Typed text uses the main colour lightened 15% toward
            // white, or plain white when the main colour matches palette entry 7's colour.
            FortifyApi.UiText(box, shown, 22, Buf.Length == 0 ? new Color(1f, 1f, 1f, 0.4f) : (Cartel.Palette[_p].Item2 == Cartel.Palette[7].Item2 ? Color.white : Color.Lerp(Cartel.Palette[_p].Item2, Color.white, 0.15f)), TextAnchor.MiddleCenter, true);
            FortifyApi.UiText(new Rect(box.x, box.yMax + 2f, box.width, 20f), $"{Buf.Length}/{Cartel.MaxName}   Letters, numbers and ' - . & !", 13, Dim);
            if (Links.TurfWars) FortifyApi.UiText(new Rect(box.x, box.yMax + 22f, box.width, 20f), "Turf Wars is installed: your crew there takes this name and colour too.", 13, Dim);

            float y = b.y + 160f;
            y = Swatches(new Rect(b.x + 40f, y, box.width, 0f), "Main colour (shirts, banner)", ref _p);
            y = Swatches(new Rect(b.x + 40f, y + 10f, box.width, 0f), "Second colour (jackets, hats, trim)", ref _s);

            FortifyApi.UiText(new Rect(b.x + 40f, y + 10f, box.width, 24f), "Emblem", 16, Color.white, TextAnchor.MiddleLeft, true);
            float bx = b.x + 40f;
            for (int i = 0; i < Cartel.Emblems.Length; i++)
            {
                if (FortifyApi.UiButton(new Rect(bx, y + 38f, 84f, 34f), Cartel.Emblems[i], true, _e == i, 15)) _e = i;
                bx += 90f;
            }

            // Live preview of the banner.
            string key = Buf + "|" + _p + "|" + _s + "|" + _e;
            if (_preview == null || _previewKey != key)
            {
                if (_preview != null) UnityEngine.Object.Destroy(_preview);
                _preview = Art.Banner(320, 200, Buf.Length == 0 ? "YOUR CARTEL" : Buf.ToString(), _p, _s, _e);
                _previewKey = key;
            }
            // Height is width times 0.625 (200/320), keeping the preview at the banner texture's
            // aspect ratio.
            Rect pv = new Rect(b.x + b.width * 0.5f + 40f, b.y + 70f, b.width * 0.5f - 80f, (b.width * 0.5f - 80f) * 0.625f);
            Ui.Image(pv, _preview);
            FortifyApi.UiText(new Rect(pv.x, pv.yMax + 6f, pv.width, 22f), "Your flag, your tags and your goons' clothes use these.", 14, Dim, TextAnchor.MiddleCenter);

            float bw = 200f;
            if (FortifyApi.UiButton(new Rect(b.center.x - bw - 10f, b.yMax - 70f, bw, 46f), Cartel.S.Founded ? "Save" : "Found the cartel", true, false, 17)) { Found(); return; }
            if (FortifyApi.UiButton(new Rect(b.center.x + 10f, b.yMax - 70f, bw, 46f), "Cancel", true, false, 17))
            {
                // For a founded cartel, Cancel returns to the pages and turns typing off; before
                // founding it closes the book.
                if (Cartel.S.Founded) { _founding = false; FortifyApi.Typing(false); } else Close();
                return;
            }
            FortifyApi.UiText(new Rect(b.x, b.yMax - 20f, b.width, 16f), "Enter saves, Esc cancels", 12, new Color(0.6f, 0.6f, 0.6f), TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Draws a labelled row with one button per palette entry and writes a clicked index into
        /// pick. It returns the y just below the row so callers can stack rows.
        /// </summary>
        private static float Swatches(Rect at, string label, ref int pick)
        {
            FortifyApi.UiText(new Rect(at.x, at.y, at.width, 24f), label + ": " + Cartel.Palette[pick].Item1, 16, Color.white, TextAnchor.MiddleLeft, true);
            // The width leaves room for twelve swatches and eleven 6-pixel gaps (66 pixels),
            // capped at 40: a 500-pixel row gives (500 - 66) / 12 = about 36.
            float sw = Mathf.Min(40f, (at.width - 66f) / 12f), sx = at.x;
            for (int i = 0; i < Cartel.Palette.Length; i++)
            {
                Rect s = new Rect(sx, at.y + 30f, sw, 32f);
                // The button is 3 pixels larger on every side than the swatch painted over it, so
                // its selected highlight shows as a border.
                if (FortifyApi.UiButton(new Rect(s.x - 3, s.y - 3, s.width + 6, s.height + 6), "", true, i == pick, 17)) pick = i;
                FortifyApi.UiFill(s, Cartel.Palette[i].Item2);
                sx += sw + 6f;
            }
            return at.y + 72f;
        }

        // -------------------------------------------------------------------------------------------------
        // Overview

        private static void DrawOverview(Rect b)
        {
            // The banner (cached; remade when the name, colours or emblem change or when Turf Wars shares its look).
            if (_bannerTex == null || _bannerLook != Cartel.LookVersion)
            {
                if (_bannerTex != null) UnityEngine.Object.Destroy(_bannerTex);
                _bannerTex = Art.Banner(320, 200);
                _bannerLook = Cartel.LookVersion;
            }
            Rect card = new Rect(b.x, b.y, 320f, 200f);
            Ui.Image(card, _bannerTex);
            // Hosts can reopen the founding form from here; it loads the saved name and colours
            // because the cartel is founded.
            if (!FortifyApi.IsGuest && FortifyApi.UiButton(new Rect(b.x, card.yMax + 10f, 320f, 36f), "Change name, colours, emblem", true, false, 15)) BeginFounding();

            CartelSave s = Cartel.S;
            float px = b.x + 350f, pw = b.width - 350f;
            Rect panel = new Rect(px, b.y, pw, b.height - 40f);
            float y = panel.y;
            if (FortifyApi.IsGuest)
            {
                // Guests get only the summary text the host shares, or nothing if none has
                // arrived.
                FortifyApi.UiText(new Rect(px, y, pw, 60f), Cartel.GuestSummary ?? "", 17, Color.white, TextAnchor.UpperLeft);
                return;
            }
            var hq = Flags.Hq;
            Line(px, ref y, pw, "HQ", hq != null ? $"{Flags.Where(hq)} ({Flags.All.Count} flag{(Flags.All.Count == 1 ? "" : "s")} planted)" : "None yet. Buy a Cartel Flag at Dan's Hardware or Handy Hank's and plant it.", hq != null ? Color.white : Bad);
            // Each hired goon's wage is scaled and rounded separately, then summed: wages 100 and
            // 150 at a scale of 1.5 give 150 + 225 = 375.
            int payroll = 0; for (int i = 0; i < Cartel.Slots; i++) { GoonSave gs = Crew.Save(i); if (gs != null && gs.Hired) payroll += Mathf.RoundToInt(Roster.All[i].Wage * CartelCore.PriceScale); }
            Line(px, ref y, pw, "Crew", $"{Cartel.HiredCount()} of {Cartel.Slots} on the payroll, ${payroll:N0} a day in wages (paid at 7 AM)", Color.white);
            Line(px, ref y, pw, "Benzies", Streets.StatusLine(), Streets.Status == Streets.Benzies.Defeated ? Good : Color.white);
            Line(px, ref y, pw, "Their hold", $"{Mathf.RoundToInt(Streets.AverageInfluence() * 100f)}% of the town on average", Color.white);
            // Shows the planned hit when Plan.At is positive; otherwise the remaining lie-low time
            // if NextHit is still ahead; otherwise a prompt to plan one.
            Line(px, ref y, pw, "Next hit", s.Plan != null && s.Plan.At > 0 ? $"{Streets.RegionName(s.Plan.Region)}, {s.Plan.SiteName}, {Clock.When(s.Plan.At)}" : (s.NextHit > Clock.Now ? "None. Lying low for " + Clock.Span(s.NextHit - Clock.Now) + "." : "None planned. Plan one in the War page."), Color.white);
            if (s.RetaliateAt > 0) Line(px, ref y, pw, "Word is", "the Benzies want payback. Keep people at the HQ.", Bad);
            y += 10f;
            Line(px, ref y, pw, "Hits", $"{s.HitsWon} won of {s.Hits}", Color.white);
            Line(px, ref y, pw, "HQ attacks", $"{s.Defended} held, {s.Raided} lost", Color.white);
            Line(px, ref y, pw, "Their deals", $"{s.DealsBroken} broken up by your patrols", Color.white);
            Line(px, ref y, pw, "Customers", $"{s.Poached} poached by the Benzies", s.Poached > 0 ? Bad : Color.white);
            Line(px, ref y, pw, "Money", $"${s.Collected:N0} collected, ${s.Loot:N0} taken in hits, ${s.Wages:N0} paid in wages", Color.white);
            // InfluenceTaken is stored as a fraction and shown times 100 as points.
            Line(px, ref y, pw, "Ground taken", $"{Mathf.RoundToInt(s.InfluenceTaken * 100)} points of Benzies influence", Color.white);
            if (Links.TurfWars) Line(px, ref y, pw, "Turf Wars", "linked: same name and colours; blocks you hold there are protected here", Dim);

            FortifyApi.UiText(new Rect(b.x, card.yMax + 60f, 320f, 200f),
                "How it works:\n" +
                "- Hire goons, arm them, give them jobs.\n" +
                "- Patrols protect a neighbourhood from poaching and break up the Benzies' deals.\n" +
                "- Plan hits on the Benzies. Be there to join in.\n" +
                "- They hit back at your HQ. Keep people there.",
                13, Dim, TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Draws a label and value row (the label column is 150 pixels wide) and moves y down 28
        /// pixels through the ref so rows stack.
        /// </summary>
        private static void Line(float x, ref float y, float w, string k, string v, Color c)
        {
            FortifyApi.UiText(new Rect(x, y, 150f, 26f), k, 15, Dim, TextAnchor.MiddleLeft, true);
            FortifyApi.UiText(new Rect(x + 150f, y, w - 150f, 26f), v, 15, c, TextAnchor.MiddleLeft);
            y += 28f;
        }

        // -------------------------------------------------------------------------------------------------
        // Crew

        private static void DrawCrew(Rect b)
        {
            // Rows are 56 pixels high with a 4-pixel gap, so slot i starts 60 * i below the top.
            float list = 520f, row = 56f;
            for (int i = 0; i < Cartel.Slots; i++)
            {
                Recruit r = Roster.All[i];
                GoonSave s = Crew.Save(i);
                Rect rowRect = new Rect(b.x, b.y + i * (row + 4f), list, row);
                bool sel = (i == _sel);
                // The empty button is the row's click area and is painted over by the fill.
                // Picking a different goon ends an editor session for the previous one.
                if (FortifyApi.UiButton(rowRect, "", true, false, 17)) { _sel = i; if (_edit >= 0 && _edit != i) EndEdit(); }
                FortifyApi.UiFill(new Rect(rowRect.x + 2, rowRect.y + 2, rowRect.width - 4, rowRect.height - 4), sel ? new Color(0.24f, 0.20f, 0.12f, 0.98f) : Row);
                if (sel) FortifyApi.UiFrame(rowRect, Cartel.Primary, 2f);

                bool hired = s != null && s.Hired;
                FortifyApi.UiText(new Rect(rowRect.x + 12f, rowRect.y + 4f, list - 24f, 24f), r.Display + "   Lv " + Crew.Level(i), 16, hired ? Color.white : Dim, TextAnchor.MiddleLeft, true);
                // Hired goons show job, weapon, vest and loyalty, tinted red while hurt; unhired
                // ones show the scaled hire price and daily wage.
                FortifyApi.UiText(new Rect(rowRect.x + 12f, rowRect.y + 28f, list - 24f, 22f), hired ? $"{Crew.JobText(i)}   {Arms.Get(Arms.IndexOf(s.Arm)).Name}{(s.Vest ? " + vest" : "")}   Loyalty {s.Loyalty}" : $"For hire: ${Price(r.Price):N0}, then ${Price(r.Wage):N0} a day", 13, hired ? (Crew.Hurt(i) ? Bad : Cartel.TextColour) : Dim, TextAnchor.MiddleLeft);
            }

            float dx = b.x + list + 24f;
            Rect detail = new Rect(dx, b.y, b.width - list - 24f, b.height);
            // The editor only shows for the goon being edited when they are selected, the player
            // is the host, and the goon is still hired; otherwise any session ends.
            if (_edit >= 0 && _edit == _sel && !FortifyApi.IsGuest && (Crew.Save(_edit)?.Hired ?? false)) DrawEditor(detail, _edit);
            else { if (_edit >= 0) EndEdit(); DrawGoon(detail, _sel); }
        }

        /// <summary>Built-in prices, scaled by the cartel's price scale.</summary>
        private static int Price(int p) => Mathf.RoundToInt(p * CartelCore.PriceScale);

        private static void DrawGoon(Rect b, int i)
        {
            Recruit r = Roster.All[i];
            GoonSave s = Crew.Save(i);
            // A slot with no save entry draws nothing on the right.
            if (s == null) return;
            FortifyApi.UiFill(b, new Color(0.09f, 0.085f, 0.1f, 0.95f));

            float x = b.x + 14f, w = b.width - 28f, y = b.y + 10f;
            FortifyApi.UiText(new Rect(x, y, w, 28f), r.Display, 20, Cartel.TextColour, TextAnchor.MiddleLeft, true); y += 30f;
            FortifyApi.UiText(new Rect(x, y, w, 40f), r.Bio, 14, Dim, TextAnchor.UpperLeft); y += 42f;
            // Base health, plus 70 for a vest, plus 8 per level: base 100 with a vest at level 2
            // gives 186.
            int health = r.Health + (s.Vest ? 70 : 0) + Crew.Level(i) * 8;
            // Fight power shows whichever is higher: Crew.Power or 10 + 4 per level + base health
            // / 30 (integer division). At level 2 with base 100 that floor is 10 + 8 + 3 = 21.
            FortifyApi.UiText(new Rect(x, y, w, 22f), $"Level {Crew.Level(i)} ({s.Xp} fights won)   Health {health}   Fight power {Mathf.Max(Crew.Power(i), 10 + 4 * Crew.Level(i) + r.Health / 30)}", 14, Color.white, TextAnchor.MiddleLeft); y += 28f;

            // Guests see the details only; hiring, jobs, arms and firing are host actions.
            if (FortifyApi.IsGuest) return;
            if (!s.Hired)
            {
                int price = Price(r.Price);
                // The button is enabled only when the player can afford it, and Cash.Spend must
                // still succeed before the goon is hired.
                if (FortifyApi.UiButton(new Rect(x, y, w, 44f), $"Hire for ${price:N0}  (then ${Price(r.Wage):N0} a day)", Cash.Total >= price))
                    if (Cash.Spend(price, "Cartel: hired " + r.First))
                    {
                        // Hiring replaces the slot's save with a fresh one: HQ job, loyalty 75,
                        // fists.
                        Cartel.S.Goons[i] = new GoonSave { Hired = true, HiredDay = Clock.Day, Job = (int)Job.Headquarters, Loyalty = 75, Arm = "Fists" };
                        Cartel.Note("Hired " + r.Short + ".");
                        Flash(r.Short + " is on the payroll." + (Flags.Hq == null ? " Plant a Cartel Flag so they have an HQ to hang around." : " They'll be at the HQ."));
                    }
                return;
            }

            FortifyApi.UiText(new Rect(x, y, w, 22f), "Job", 15, Color.white, TextAnchor.MiddleLeft, true); y += 24f;
            // Button positions must match the Job enum values, because s.Job is compared with j
            // and (Job)j is passed to JobHelp; they are laid out three per row.
            string[] jobs = { "HQ", "Bodyguard", "Guard a flag", "Patrol", "Collector", "Hit squad" };
            float bw = (w - 12f) / 3f;
            for (int j = 0; j < jobs.Length; j++)
                if (FortifyApi.UiButton(new Rect(x + (j % 3) * (bw + 6f), y + (j / 3) * 38f, bw, 34f), jobs[j], true, s.Job == j, 15))
                {
                    // Only a real change reassigns the goon. A new patroller without a region gets
                    // the region with the highest influence. A guard whose post isn't within 4
                    // units of a flag is posted to the HQ flag, if there is one.
                    if (s.Job != j)
                    {
                        s.Job = j;
                        if (j == (int)Job.Patrol && s.Region < 0) s.Region = WorstRegion();
                        if (j == (int)Job.Guard && Flags.Near(s.Post, 4f) == null && Flags.Hq != null) s.Post = Flags.Key(Flags.Hq);
                        Crew.SendHome(i);
                        Flash(JobHelp((Job)j));
                    }
                }
            // Skips the two 38-pixel rows of job buttons plus a small gap.
            y += 80f;

            if (s.Job == (int)Job.Patrol)
            {
                float hw = (w - 10f) / 3f;
                for (int k = 0; k < Streets.Hoods.Count; k++)
                {
                    Streets.Hood hood = Streets.Hoods[k];
                    // Each button shows the region's influence as a percentage; choosing a region
                    // also sends the goon home so they take it up.
                    if (FortifyApi.UiButton(new Rect(x + (k % 3) * (hw + 5f), y + (k / 3) * 34f, hw, 30f), hood.Name + " " + Mathf.RoundToInt(Streets.Influence(hood.Region) * 100) + "%", true, s.Region == hood.Region, 13)) { s.Region = hood.Region; Crew.SendHome(i); }
                }
                y += 72f;
            }
            else if (s.Job == (int)Job.Guard)
            {
                var flags = Flags.All;
                if (flags.Count == 0) { FortifyApi.UiText(new Rect(x, y, w, 30f), "Plant a Cartel Flag first.", 14, Bad, TextAnchor.MiddleLeft); y += 34f; }
                // At most six flags are offered, three per row.
                for (int k = 0; k < flags.Count && k < 6; k++)
                {
                    WoodKit.Placement.Placed f = flags[k];
                    float hw = (w - 10f) / 3f;
                    // The highlighted flag is whichever one lies within 4 units of the goon's
                    // saved post.
                    bool sel = Flags.Near(s.Post, 4f) == f;
                    if (FortifyApi.UiButton(new Rect(x + (k % 3) * (hw + 5f), y + (k / 3) * 34f, hw, 30f), (f == Flags.Hq ? "HQ: " : "") + Flags.Where(f), true, sel, 13)) { s.Post = Flags.Key(f); Crew.SendHome(i); }
                }
                if (flags.Count > 0) y += flags.Count > 3 ? 72f : 38f;
            }

            FortifyApi.UiText(new Rect(x, y, w, 22f), "Armed with: " + Arms.Get(Arms.IndexOf(s.Arm)).Name + (s.Vest ? ", bulletproof vest" : ""), 15, Color.white, TextAnchor.MiddleLeft, true); y += 24f;
            float aw = (w - 10f) / 3f; int col = 0;
            foreach (var a in Arms.All)
            {
                // Weapons are matched by their index in Arms.All, with the saved name resolved
                // through Arms.IndexOf.
                bool sel = Arms.IndexOf(s.Arm) == Arms.All.IndexOf(a);
                int price = Price(a.Price);
                Rect ab = new Rect(x + (col % 3) * (aw + 5f), y + (col / 3) * 34f, aw, 30f);
                // A button is enabled when it is the current weapon or affordable. A click only
                // re-arms when it isn't the current one and Cash.Spend succeeds. Free and current
                // weapons show no price.
                if (FortifyApi.UiButton(ab, a.Price == 0 ? a.Name : (sel ? a.Name : a.Name + " $" + price.ToString("N0")), sel || Cash.Total >= price, sel, 13) && !sel && Cash.Spend(price, "Cartel: " + a.Name + " for " + r.First)) { s.Arm = a.Name; Crew.SendHome(i); Cartel.Note("Armed " + r.Short + " with " + (a.Price == 0 ? "nothing but fists" : "a " + a.Name) + "."); }
                col++;
            }
            // (col + 2) / 3 rounds the row count up: four weapons make two rows, or 68 pixels plus
            // 4.
            y += ((col + 2) / 3) * 34f + 4f;
            // The vest is offered only until bought, at 1500 before scaling.
            if (!s.Vest)
            {
                Rect vb = new Rect(x, y, aw * 2f, 30f);
                if (FortifyApi.UiButton(vb, "Bulletproof vest $" + Price(1500).ToString("N0"), Cash.Total >= Price(1500), false, 13))
                    if (Cash.Spend(Price(1500), "Cartel: vest for " + r.First)) { s.Vest = true; Cartel.Note("Bought " + r.Short + " a bulletproof vest."); }
            }

            if (FortifyApi.UiButton(new Rect(b.xMax - 340f, b.yMax - 44f, 156f, 34f), "Customize", true, false, 14)) BeginEdit(i);
            // Armed only for this slot and only within 3 seconds of the first click; after that
            // the button resets to its normal label.
            bool confirm = _confirmFire == i && Time.unscaledTime < _confirmUntil;
            if (FortifyApi.UiButton(new Rect(b.xMax - 170f, b.yMax - 44f, 156f, 34f), confirm ? "Sure? Click again" : "Let them go", true, confirm, 14))
            {
                // The second click fires the goon; the first click only arms the confirmation.
                if (confirm) { Streets.Fire(i, true); _confirmFire = -1; Flash(r.Short + " is off the payroll."); }
                else { _confirmFire = i; _confirmUntil = Time.unscaledTime + 3f; }
            }
        }

        // -------------------------------------------------------------------------------------------------
        // 3D goon editor: name, gender, skin, face, hair, beard, build, clothes.

        private static void BeginEdit(int i)
        {
            GoonLook look = Crew.Save(i)?.Look;
            _draft = look != null ? look.Copy() : new GoonLook();
            _edit = i; _field = -1;
        }

        /// <summary>
        /// Leaves the editor without saving, turning typing off if a name field was focused.
        /// </summary>
        private static void EndEdit()
        {
            if (_field >= 0) { _field = -1; FortifyApi.Typing(false); }
            _edit = -1; _draft = null;
        }

        // The name fields. The game has no keyboard text box, so these read Fortify's key stream while one is focused,
        // and the game is muted for the duration. Click the box to focus it, Enter or Tab moves on, Backspace edits.

        private static string NameOf(int f)
        {
            // Names are compared with Roster.Defaults, so "original" means the default recruit,
            // not any name shown from Roster.All.
            Recruit r = Roster.Defaults[_edit];
            return f == 0 ? (_draft.First ?? r.First) : f == 1 ? (_draft.Last ?? r.Last) : (_draft.Nick ?? r.Nick);
        }

        /// <summary>
        /// Commits any field already focused (which turns typing off), then focuses field f with
        /// its current name loaded and turns typing back on.
        /// </summary>
        private static void FocusName(int f)
        {
            CommitName();
            _field = f;
            NameBuf.Clear();
            NameBuf.Append(NameOf(f));
            FortifyApi.Typing(true);
        }

        /// <summary>Write the focused name back to the draft. Blank or unchanged means the original.</summary>
        private static void CommitName()
        {
            if (_field < 0 || _draft == null || _edit < 0) return;
            Recruit r = Roster.Defaults[_edit];
            string text = NameBuf.ToString().Trim();
            string original = _field == 0 ? r.First : _field == 1 ? r.Last : r.Nick;
            string value = text.Length == 0 || text == original ? null : text;
            if (_field == 0) _draft.First = value;
            else if (_field == 1) _draft.Last = value;
            else _draft.Nick = value;
            // Unfocuses the field and turns typing off; FocusName relies on this before switching
            // fields.
            _field = -1;
            FortifyApi.Typing(false);
        }

        private static void TypeName()
        {
            if (Keys.RawDown(KeyCode.Return) || Keys.RawDown(KeyCode.KeypadEnter) || Keys.RawDown(KeyCode.Tab))
            {
                // The next index is taken before CommitName resets _field to -1.
                int next = _field + 1;
                bool tab = Keys.RawDown(KeyCode.Tab);
                CommitName();
                // Tab moves on through first, last and nickname. Enter, or Tab on the nickname,
                // just commits and leaves no field focused.
                if (tab && next <= 2) FocusName(next);
                return;
            }
            bool shift = Keys.RawHeld(KeyCode.LeftShift) || Keys.RawHeld(KeyCode.RightShift);
            string typed = Keys.Typed(shift);
            for (int i = 0; i < typed.Length; i++)
            {
                char c = typed[i];
                if (c == '\b') { if (NameBuf.Length > 0) NameBuf.Length--; continue; }
                if (c == '\r' || c == '\n') continue;
                // Names are capped at 14 characters; backspace still works at the cap.
                if (NameBuf.Length >= 14) continue;
                // Allows letters and ' - . and space, but no digits, unlike the cartel name.
                if (!(char.IsLetter(c) || "'-. ".IndexOf(c) >= 0)) continue;
                if (c == ' ' && (NameBuf.Length == 0 || NameBuf[NameBuf.Length - 1] == ' ')) continue;
                NameBuf.Append(c);
            }
        }

        /// <summary>
        /// Draws one name box; clicking it while unfocused moves focus here. The focused box shows
        /// the live buffer with a blinking bar.
        /// </summary>
        private static void NameBox(Rect at, string label, int f)
        {
            FortifyApi.UiText(new Rect(at.x, at.y, at.width, 18f), label, 12, Dim, TextAnchor.MiddleLeft);
            Rect box = new Rect(at.x, at.y + 20f, at.width, 32f);
            bool focused = _field == f;
            // A click on the box that already has focus does nothing, so the buffer isn't reloaded
            // mid-typing.
            if (FortifyApi.UiButton(box, "", true, false, 17) && !focused) { FocusName(f); focused = true; }
            FortifyApi.UiFill(new Rect(box.x + 2, box.y + 2, box.width - 4, box.height - 4), new Color(0f, 0f, 0f, 0.75f));
            FortifyApi.UiFrame(box, focused ? Cartel.Primary : new Color(1f, 1f, 1f, 0.25f), focused ? 2f : 1f);
            bool cursor = (int)(Time.unscaledTime * 2f) % 2 == 0;
            string shown = focused ? NameBuf.ToString() + (cursor ? "|" : " ") : NameOf(f);
            FortifyApi.UiText(new Rect(box.x + 8f, box.y, box.width - 12f, box.height), shown, 16, Color.white, TextAnchor.MiddleLeft);
        }

        /// <summary>One click-to-change row: label, a swatch, the value, and < > to step through.</summary>
        private static int Cycler(float x, float y, float w, string label, string value, Color? swatch = null)
        {
            FortifyApi.UiText(new Rect(x, y, w, 18f), label, 12, Dim, TextAnchor.MiddleLeft);
            float r = y + 20f;
            int step = 0;
            if (FortifyApi.UiButton(new Rect(x, r, 34f, 28f), "<", true, false, 16)) step = -1;
            if (FortifyApi.UiButton(new Rect(x + w - 34f, r, 34f, 28f), ">", true, false, 16)) step = 1;
            Rect box = new Rect(x + 38f, r, w - 76f, 28f);
            FortifyApi.UiFill(box, Row);
            float tx = box.x;
            if (swatch != null)
            {
                FortifyApi.UiFill(new Rect(box.x + 6f, box.y + 6f, 16f, 16f), swatch.Value);
                FortifyApi.UiFrame(new Rect(box.x + 6f, box.y + 6f, 16f, 16f), new Color(1f, 1f, 1f, 0.35f), 1f);
                tx += 24f;
            }
            FortifyApi.UiText(new Rect(tx, box.y, box.xMax - tx, box.height), value, 13, Color.white, TextAnchor.MiddleCenter);
            return step;
        }

        /// <summary>
        /// A modulo that is always in 0 to n-1, even for negative input: Wrap(-1, 5) is 4 and
        /// Wrap(5, 5) is 0. n must be above zero.
        /// </summary>
        private static int Wrap(int i, int n) => ((i % n) + n) % n;

        /// <summary>Steps through a clothing list. Index 0 is the goon's original outfit.</summary>
        private static string OptCycle(float x, float y, float w, string label, Looks.Opt[] list, string key, string originalPath)
        {
            int idx = -1;
            // The scan doesn't stop early, so if keys repeat, the last match wins.
            if (key != null) for (int i = 0; i < list.Length; i++) if (list[i].Key == key) idx = i;
            if (idx < 0) idx = Looks.IndexOfPath(list, originalPath);
            string value = idx >= 0 ? list[idx].Key : "Original";
            int step = Cycler(x, y, w, label, value);
            if (step == 0) return key;
            // Stepping from "Original" goes to the first entry with > and to the last with <.
            if (idx < 0) idx = step > 0 ? 0 : list.Length - 1;
            else idx = Wrap(idx + step, list.Length);
            return list[idx].Key;
        }

        /// <summary>
        /// Matches only exact red, green and blue bytes, ignoring alpha; returns -1 when the colour
        /// isn't in the table.
        /// </summary>
        private static int SkinIndex(Color32 c)
        {
            for (int i = 0; i < Looks.SkinTones.Length; i++)
            {
                Color32 t = Looks.SkinTones[i].Item2;
                if (t.r == c.r && t.g == c.g && t.b == c.b) return i;
            }
            return -1;
        }

        /// <summary>
        /// Float colours are matched within 0.01 per channel, since exact float equality would
        /// seldom hold.
        /// </summary>
        private static int HairIndex(Color c)
        {
            for (int i = 0; i < Looks.HairColours.Length; i++)
            {
                Color t = Looks.HairColours[i].Item2;
                if (Mathf.Abs(t.r - c.r) < 0.01f && Mathf.Abs(t.g - c.g) < 0.01f && Mathf.Abs(t.b - c.b) < 0.01f) return i;
            }
            return -1;
        }

        /// <summary>
        /// Builds the editor from the default recruit plus the draft. Each row writes its choice
        /// straight into the draft, which reaches the save only through Done.
        /// </summary>
        private static void DrawEditor(Rect b, int i)
        {
            // Rebuilds the draft if it was lost while the editor stayed open.
            if (_draft == null) BeginEdit(i);
            Recruit r = Roster.Defaults[i];
            GoonLook d = _draft;
            Recruit now = new Recruit();
            Looks.Resolve(now, r, d); // where the current choices would put them
            FortifyApi.UiFill(b, new Color(0.09f, 0.085f, 0.1f, 0.95f));

            const float m = 51f; // row pitch
            float x = b.x + 14f, w = b.width - 28f, y = b.y + 8f;
            FortifyApi.UiText(new Rect(x, y, w, 28f), "Customize " + now.Display, 19, Cartel.TextColour, TextAnchor.MiddleLeft, true); y += 32f;

            // Name and nickname: click a box and type. Left blank (or put back to the original name) to keep theirs.
            float nw = (w - 16f) / 3f;
            NameBox(new Rect(x, y, nw, 52f), "First name", 0);
            NameBox(new Rect(x + nw + 8f, y, nw, 52f), "Last name", 1);
            NameBox(new Rect(x + (nw + 8f) * 2f, y, nw, 52f), "Nickname", 2);
            y += 62f;

            // Left column: face, hair, beard, build. Right column: clothes.
            float col = (w - 14f) / 2f, rx = x + col + 14f, cy = y;
            d.Hair = OptCycle(x, y, col, "Hair", Looks.Hair, d.Hair, r.Hair); y += m;
            // Hair colour uses the draft's index, or the original colour's match in the table. If
            // the original isn't in the table, any first step picks index 0.
            int hi = d.HairColor >= 0 ? d.HairColor : HairIndex(r.HairColor);
            int hstep = Cycler(x, y, col, "Hair colour", hi >= 0 ? Looks.HairColours[hi].Item1 : "Original", now.HairColor);
            if (hstep != 0) d.HairColor = hi < 0 ? 0 : Wrap(hi + hstep, Looks.HairColours.Length); y += m;
            int si = d.Skin >= 0 ? d.Skin : SkinIndex(r.Skin);
            int sstep = Cycler(x, y, col, "Skin tone", si >= 0 ? Looks.SkinTones[si].Item1 : "Original", now.Skin);
            if (sstep != 0) d.Skin = si < 0 ? 0 : Wrap(si + sstep, Looks.SkinTones.Length); y += m;
            d.Face = OptCycle(x, y, col, "Face", Looks.Faces, d.Face, r.Face); y += m;
            d.Beard = OptCycle(x, y, col, "Facial hair", Looks.Beards, d.Beard, r.Beard); y += m;
            int heightStep = Cycler(x, y, col, "Height", Mathf.RoundToInt(now.Height * 100f).ToString() + "%");
            // Height moves in 2% steps, rounded to the nearest 0.02 and clamped to the allowed
            // range: 1.00 becomes 1.02.
            if (heightStep != 0) d.Height = Mathf.Clamp(Mathf.Round((now.Height + 0.02f * heightStep) * 50f) / 50f, Looks.MinHeight, Looks.MaxHeight); y += m;
            // Build labels: under 0.3 is Slim, under 0.6 Average, under 0.85 Stocky, and anything
            // else Heavy.
            string bt = now.Weight < 0.3f ? "Slim" : now.Weight < 0.6f ? "Average" : now.Weight < 0.85f ? "Stocky" : "Heavy";
            int wstep = Cycler(x, y, col, "Build", $"{bt} ({Mathf.RoundToInt(now.Weight * 100f)})");
            // Weight moves in 0.1 steps, rounded to one decimal and clamped to 0 to 1.
            if (wstep != 0) d.Weight = Mathf.Clamp01(Mathf.Round((now.Weight + 0.1f * wstep) * 10f) / 10f);

            y = cy;
            d.Top = OptCycle(rx, y, col, "Shirt", Looks.Tops, d.Top, r.Top); y += m;
            int ti = d.TopColor; // -1 = the cartel's colour
            int tstep = Cycler(rx, y, col, "Shirt colour", ti >= 0 ? Cartel.Palette[ti].Item1 : "Cartel colour", ti >= 0 ? Cartel.Palette[ti].Item2 : Cartel.Primary);
            // Shifting by one folds "cartel colour" (-1) into the cycle. With a 12-entry palette,
            // stepping back from -1 gives Wrap(-1, 13) - 1 = 11, and stepping on from 11 gives
            // Wrap(13, 13) - 1 = -1.
            if (tstep != 0) { int len = Cartel.Palette.Length + 1; d.TopColor = Wrap(ti + 1 + tstep, len) - 1; } y += m;
            d.Jacket = OptCycle(rx, y, col, "Jacket", Looks.Jackets, d.Jacket, r.Jacket); y += m;
            d.Hat = OptCycle(rx, y, col, "Hat", Looks.Hats, d.Hat, r.Hat); y += m;
            d.Glasses = OptCycle(rx, y, col, "Glasses", Looks.Glasses, d.Glasses, r.Glasses); y += m;
            d.Neck = OptCycle(rx, y, col, "Chain", Looks.Chains, d.Neck, r.Neck); y += m;
            d.Pants = OptCycle(rx, y, col, "Pants", Looks.Pants, d.Pants, r.Pants);

            // Buttons along the bottom.
            float bw = (w - 16f) / 3f, by = b.yMax - 44f;
            // The focused field is committed first so typing mode ends before the draft is
            // replaced.
            if (FortifyApi.UiButton(new Rect(x, by, bw, 34f), "Randomize", true, false, 14)) { CommitName(); _draft = Looks.Random(_draft); return; }
            // Reset throws away any half-typed name without committing it, then starts from an
            // empty look.
            if (FortifyApi.UiButton(new Rect(x + bw + 8f, by, bw, 34f), "Reset to original", true, false, 14)) { if (_field >= 0) { _field = -1; FortifyApi.Typing(false); } _draft = new GoonLook(); return; }
            if (FortifyApi.UiButton(new Rect(x + (bw + 8f) * 2f, by, bw, 34f), "Done", true, false, 14))
            {
                CommitName();
                GoonSave s = Crew.Save(i);
                if (s != null)
                {
                    // Stores a Copy of the draft, or null when the draft holds no changes.
                    s.Look = (_draft == null || _draft.IsEmpty) ? null : _draft.Copy();
                    Looks.Sync(false);
                    Cartel.Share();
                    Recruit goon = Roster.All[i];
                    Cartel.Note("Gave " + goon.Short + " a new look.");
                    Flash(goon.Short + " is ready.");
                }
                EndEdit(); return;
            }
            FortifyApi.UiText(new Rect(x, by - 20f, w, 16f), "Click a name to type, Enter or Tab to move on. Esc cancels.", 12, new Color(0.6f, 0.6f, 0.6f), TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Returns the region with the highest influence; ties keep the earlier one, and with no
        /// regions it returns 0.
        /// </summary>
        private static int WorstRegion()
        {
            int best = 0; float highest = -1f;
            foreach (Streets.Hood h in Streets.Hoods)
            {
                float v = Streets.Influence(h.Region);
                if (v > highest) { highest = v; best = h.Region; }
            }
            return best;
        }

        private static string JobHelp(Job j)
        {
            switch (j)
            {
                case Job.Bodyguard: return "Bodyguard: walks at your back and fights anyone who comes at you. Waits while you drive.";
                case Job.Guard: return "Guard: stands by the flag you pick and fights anyone who comes at it.";
                case Job.Patrol: return "Patrol: keeps the Benzies from poaching customers there and breaks up their deals. Walks the streets when you're around.";
                case Job.Collector: return "Collector: every evening at 6 PM, collects the cash from all your dealers and brings it to you.";
                case Job.HitSquad: return "Hit squad: goes on the next hit you plan in the War page. Waits at the HQ till then.";
                default: return "HQ: hangs around your HQ flag and defends it.";
            }
        }

        // -------------------------------------------------------------------------------------------------
        // War

        private static void DrawWar(Rect b)
        {
            CartelSave s = Cartel.S;
            FortifyApi.UiText(new Rect(b.x, b.y, b.width, 24f), Streets.StatusLine(), 17, Streets.Status == Streets.Benzies.Hostile ? Bad : Color.white, TextAnchor.MiddleLeft, true);

            float list = 520f, y0 = b.y + 34f;
            // The first visit picks the region with the highest influence.
            if (_region < 0 && Streets.Hoods.Count > 0) _region = WorstRegion();
            foreach (Streets.Hood h in Streets.Hoods)
            {
                float inf = Streets.Influence(h.Region);
                Rect row = new Rect(b.x, y0, list, 52f);
                if (FortifyApi.UiButton(row, "", true, false, 17)) _region = h.Region;
                FortifyApi.UiFill(new Rect(row.x + 2, row.y + 2, row.width - 4, row.height - 4), _region == h.Region ? new Color(0.24f, 0.20f, 0.12f, 0.98f) : Row);
                FortifyApi.UiText(new Rect(row.x + 12f, row.y + 4f, 180f, 24f), h.Name, 16, Color.white, TextAnchor.MiddleLeft, true);
                Rect bar = new Rect(row.x + 190f, row.y + 10f, 200f, 12f);
                FortifyApi.UiFill(bar, new Color(0.2f, 0.2f, 0.2f));
                // The bar fills in proportion to influence, clamped so values outside 0 to 1 stay
                // inside the bar.
                FortifyApi.UiFill(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01(inf), bar.height), new Color(0.15f, 0.55f, 0.2f));
                FortifyApi.UiText(new Rect(row.x + 400f, row.y + 4f, 110f, 22f), "Benzies " + Mathf.RoundToInt(inf * 100f) + "%", 13, Dim, TextAnchor.MiddleLeft);
                int p = Streets.Patrols(h.Region);
                // A protected region is green; otherwise influence of at least 25% is flagged red
                // as at risk.
                FortifyApi.UiText(new Rect(row.x + 12f, row.y + 28f, list - 24f, 20f), (p > 0 ? p + " on patrol" : "No patrol") + (Streets.Protected(h.Region) ? "   Protected" : inf >= 0.25f ? "   Customers at risk" : "") + (Links.TurfHeld(h.Region) ? "   Your Turf Wars block" : ""), 13, Streets.Protected(h.Region) ? Good : inf >= 0.25f ? Bad : Dim, TextAnchor.MiddleLeft);
                y0 += 56f;
            }

            // Right side: plan the hit (or the one on).
            Rect panel = new Rect(b.x + list + 24f, b.y + 34f, b.width - list - 24f, b.height - 34f);
            FortifyApi.UiFill(panel, new Color(0.09f, 0.085f, 0.1f, 0.95f));
            float px = panel.x + 14f, pw = panel.width - 28f, y = panel.y + 10f;

            // A hit already planned replaces the planning form with its details and a call-off
            // button.
            if (s.Plan != null && s.Plan.At > 0)
            {
                FortifyApi.UiText(new Rect(px, y, pw, 28f), "THE HIT", 20, Cartel.TextColour, TextAnchor.MiddleLeft, true); y += 32f;
                FortifyApi.UiText(new Rect(px, y, pw, 70f), Streets.RegionName(s.Plan.Region) + ": " + s.Plan.SiteName + ".\nGoes down " + Clock.When(s.Plan.At) + " (in " + Clock.Span(s.Plan.At - Clock.Now) + ").\nBe within a block of it to join in; otherwise your squad handles it.", 15, Color.white, TextAnchor.UpperLeft); y += 80f;
                SquadList(px, ref y, pw);
                if (!FortifyApi.IsGuest && FortifyApi.UiButton(new Rect(px, panel.yMax - 54f, 200f, 40f), "Call it off", true)) War.CallOff();
                return;
            }

            FortifyApi.UiText(new Rect(px, y, pw, 28f), "PLAN A HIT", 20, Cartel.TextColour, TextAnchor.MiddleLeft, true); y += 32f;
            FortifyApi.UiText(new Rect(px, y, pw, 24f), "Where: " + Streets.RegionName(_region) + " (pick on the left)", 15, Color.white); y += 30f;

            FortifyApi.UiText(new Rect(px, y, 80f, 32f), "When:", 15, Color.white);
            // Adding 23 and taking mod 24 steps back one hour, wrapping 0 to 23.
            if (FortifyApi.UiButton(new Rect(px + 80f, y, 40f, 32f), "<", true)) _hour = (_hour + 23) % 24;
            FortifyApi.UiText(new Rect(px + 124f, y, 110f, 32f), Clock.TimeText(_hour * 60), 17, Color.white, TextAnchor.MiddleCenter, true);
            if (FortifyApi.UiButton(new Rect(px + 238f, y, 40f, 32f), ">", true)) _hour = (_hour + 1) % 24;
            // Times are minutes from day 0. The candidate moves a day at a time until it is at
            // least 30 minutes ahead: at 21:50 on day 3 (5630), 22:00 (5640) is too soon, so it
            // becomes 7080, which is 22:00 on day 4.
            int next = Clock.Day * 1440 + _hour * 60;
            while (next < Clock.Now + 30) next += 1440;
            FortifyApi.UiText(new Rect(px + 290f, y, pw - 290f, 32f), Clock.When(next), 14, Dim);
            y += 42f;

            SquadList(px, ref y, pw);
            float hitInf = Streets.Influence(_region);
            // The expected count grows with influence from 3 to 7: influence 0.5 gives 3 + 2 = 5.
            int expect = Mathf.Clamp(3 + Mathf.RoundToInt(hitInf * 4f), 3, 7);
            // Each enemy counts as 14 plus 14 times influence: 5 enemies at 0.5 give 5 * 21 = 105.
            int hardness = Mathf.RoundToInt(expect * (14f + hitInf * 14f));
            int strength = 0;
            foreach (int who in War.Squad()) strength += Crew.Power(who);
            if (strength > 0)
            {
                // Against a hardness of 105, strength above 136.5 is good odds, above 89.25 about
                // even, and anything lower against you.
                string odds = strength > hardness * 1.3f ? "good odds" : strength > hardness * 0.85f ? "about even" : "against you";
                FortifyApi.UiText(new Rect(px, y, pw, 40f), "Expect about " + expect + " of them. Your squad's strength " + strength + " against their " + hardness + ": " + odds + " (better if you're there).", 14, strength > hardness * 0.85f ? Good : Bad, TextAnchor.UpperLeft); y += 44f;
            }
            string why;
            bool can = War.CanPlan(out why);
            if (!can) FortifyApi.UiText(new Rect(px, y, pw, 40f), why, 14, Bad, TextAnchor.UpperLeft);
            else if (Streets.Status == Streets.Benzies.Truced) FortifyApi.UiText(new Rect(px, y, pw, 40f), "You have a truce with the Benzies. This hit ends it.", 14, Bad, TextAnchor.UpperLeft);
            // The button needs the plan check to pass and a region chosen, and only hosts see it.
            if (!FortifyApi.IsGuest && FortifyApi.UiButton(new Rect(px, panel.yMax - 54f, 220f, 40f), "Plan the hit", can && _region >= 0)) War.Plan(_region, _hour);
            FortifyApi.UiText(new Rect(px + 230f, panel.yMax - 54f, pw - 230f, 40f), "After a hit your people lie low for " + CartelCore.CooldownHours + " hours.", 13, Dim);
        }

        /// <summary>
        /// Lists the hit squad with each member's power and moves y down 48 pixels.
        /// </summary>
        private static void SquadList(float x, ref float y, float w)
        {
            List<int> squad = War.Squad();
            string who = squad.Count == 0 ? "nobody (set a goon's job to Hit squad in the Crew page)" : string.Join(", ", squad.ConvertAll(i => Roster.All[i].Short + " (" + Crew.Power(i) + ")").ToArray());
            FortifyApi.UiText(new Rect(x, y, w, 44f), "Squad: " + who, 14, squad.Count == 0 ? Bad : Color.white, TextAnchor.UpperLeft);
            y += 48f;
        }

        // -------------------------------------------------------------------------------------------------
        // Log

        private static void DrawLog(Rect b)
        {
            List<string> log = Cartel.S.Log;
            if (log.Count == 0) { FortifyApi.UiText(b, "Nothing yet.", 16, Dim, TextAnchor.UpperLeft); return; }
            // Shows only as many entries as fit at 24 pixels each, starting from index 0, which is
            // drawn in white.
            int n = Mathf.Min(log.Count, Mathf.FloorToInt(b.height / 24f));
            for (int i = 0; i < n; i++)
                FortifyApi.UiText(new Rect(b.x, b.y + i * 24f, b.width, 22f), log[i], 14, i == 0 ? Color.white : Dim, TextAnchor.MiddleLeft);
        }

        // -------------------------------------------------------------------------------------------------
        // Dev (Test keys on)

        private static void DrawDev(Rect b)
        {
            float x = b.x, y = b.y, first = 300f;
            // Both test buttons close the book straight after triggering, so the effect plays out
            // in the world.
            if (FortifyApi.UiButton(new Rect(x, y, first, 38f), "Hit goes down now (nearest spot)", true)) { War.DevHitNow(); Close(); return; }
            if (FortifyApi.UiButton(new Rect(x + first + 10f, y, first, 38f), "Benzies hit back now", true)) { War.DevHitBack(); Close(); return; }
            y += 46f;
            // Hires every unhired slot free of charge. Weapons cycle through Arms.All after index
            // 0: with four arms, slots 0 to 3 get 1, 2, 3 and 1.
            if (FortifyApi.UiButton(new Rect(x, y, first, 38f), "Hire everyone (free)", true)) { for (int i = 0; i < Cartel.Slots; i++) if (!Cartel.S.Goons[i].Hired) Cartel.S.Goons[i] = new GoonSave { Hired = true, HiredDay = Clock.Day, Loyalty = 80, Arm = Arms.All.Count > 1 ? Arms.All[1 + i % (Arms.All.Count - 1)].Name : "Fists" }; Flash("Everyone hired (dev)."); }
            if (FortifyApi.UiButton(new Rect(x + first + 10f, y, first, 38f), "Heal everyone, no cooldown", true)) { foreach (GoonSave gs in Cartel.S.Goons) gs.HurtUntil = -1; Cartel.S.NextHit = -1; Flash("Healed, cooldown cleared (dev)."); }
            y += 46f;
            if (FortifyApi.UiButton(new Rect(x, y, first, 38f), "Spray a tag here", true)) { var pl = Player.Local; if (pl != null) Tags.Spray(pl.transform.position, Streets.RegionOf(pl.transform.position)); Flash("Tag sprayed (if there's a wall close by)."); }
            // Clearing the last-run days lets each daily event run again once its time of day has
            // passed.
            if (FortifyApi.UiButton(new Rect(x + first + 10f, y, first, 38f), "Wages, poaching, collection now", true)) { Cartel.S.LastWageDay = -1; Cartel.S.LastPoachDay = -1; Cartel.S.LastCollectDay = -1; Flash("Daily events will run in a moment (only those whose time of day has passed)."); }
            y += 46f;
            // Drawn in a third column on the previous row, hence y - 46.
            if (FortifyApi.UiButton(new Rect(x + 2f * (first + 10f), y - 46f, first, 38f), "Give me Cartel Flags", true)) { WoodKit.Placement.DevGive(); Flash("Flags in your pockets (dev)."); }
            if (FortifyApi.UiButton(new Rect(x, y, first, 38f), "Everyone: bodyguard", true)) { for (int i = 0; i < Cartel.Slots; i++) if (Cartel.S.Goons[i].Hired) { Cartel.S.Goons[i].Job = (int)Job.Bodyguard; Crew.SendHome(i); } }
            if (FortifyApi.UiButton(new Rect(x + first + 10f, y, first, 38f), "Everyone: hit squad", true)) { for (int i = 0; i < Cartel.Slots; i++) if (Cartel.S.Goons[i].Hired) { Cartel.S.Goons[i].Job = (int)Job.HitSquad; Crew.SendHome(i); } }
            y += 56f;
            var sb = new StringBuilder();
            for (int i = 0; i < Cartel.Slots; i++)
            {
                GoonNpc g = Crew.Npcs[i];
                string pos = "-";
                // Reading the NPC's position is wrapped in a try; if it fails, the line shows "-".
                try { if (Crew.Alive(g)) { var p = g.Transform.position; pos = $"({p.x:0},{p.y:0},{p.z:0}) {(g.IsConscious ? "up" : "down")} vis {g.IsVisible}"; } } catch { }
                sb.AppendLine($"{i} {Roster.All[i].Short}: {(Crew.Alive(g) ? "spawned" : "missing")} {pos} stage {Crew.OnStage(i)} job {Crew.JobText(i)}");
            }
            sb.AppendLine($"Benzies status {Streets.Status}, avg influence {Streets.AverageInfluence():0.00}, fight {War.Fighting}, retaliate {(Cartel.S.RetaliateAt > 0 ? Clock.When(Cartel.S.RetaliateAt) : "-")}, arms {Arms.All.Count}");
            FortifyApi.UiText(new Rect(x, y, b.width, b.yMax - y), sb.ToString(), 13, Dim, TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Closes the book if open and clears the queued open, War region, Crew selection and tab;
        /// founding picks and cached textures stay as they are.
        /// </summary>
        public static void Reset()
        {
            if (IsOpen) Close();
            _openAt = -1f;
            _region = -1; _sel = 0; _tab = 0;
        }
    }
}
