/*
 * Builds the phone app's screen, which briefs the player on their cartel and offers a button that
 * opens the cartel book. OnCreatedUI lays out a dark panel with a colour band, a heading, a
 * rich-text body and the button, then Fill writes their contents. OnCreated stores the instance,
 * so the static Tick, called from the mod's per-frame update, can refill the screen once a second.
 * Fill picks one state in order: mod not running, no save loaded, no cartel founded, guest view of
 * the host's summary, or the host's full status. The icon is drawn pixel by pixel on first request
 * and cached.
 */
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using S1API.PhoneApp;
using S1API.UI;
using S1API.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CartelRising
{
    /// <summary>
    /// The Cartel app on the phone: a briefing on your cartel, drawn in its colours, and the button that opens the cartel book.
    /// </summary>
    public sealed class CartelApp : PhoneApp
    {
        /// <summary>
        /// Built by IconSprite on first request and kept for the rest of the session.
        /// </summary>
        private static Sprite _icon;
        /// <summary>
        /// Null until Build assigns them; Fill returns early while the heading or body is missing.
        /// </summary>
        private Text _head, _body;
        private Image _band;
        private Text _btnLabel;

        protected override string AppName      => "CartelRising_Cartel";
        protected override string AppTitle     => "Cartel";
        protected override string IconLabel    => "Cartel";
        protected override string IconFileName => "CartelRising_Cartel.png";
        /// <summary>
        /// Creates the icon the first time it is asked for, then reuses it.
        /// </summary>
        protected override Sprite IconSprite   => _icon ?? (_icon = MakeIcon());

        protected override void OnCreatedUI(GameObject container)
        {
            // Build errors are logged instead of thrown into the phone UI; the logging call is
            // guarded too.
            try { Build(container); }
            catch (Exception e) { try { CartelCore.Log?.Warning("Cartel app: couldn't build its screen (" + e.Message + ")."); } catch { } }
        }

        private void Build(GameObject container)
        {
            var panel = UIFactory.Panel("CartelPanel", container.transform, new Color(0.06f, 0.055f, 0.065f));

            // A band in the cartel's primary colour along the top, so the screen reads as theirs.
            var bandGo = new GameObject("Band");
            bandGo.transform.SetParent(panel.transform, false);
            var bandRt = bandGo.AddComponent<RectTransform>();
            // Anchored to the panel's top edge and stretched to full width at 8 units tall; Fill
            // sets its tint.
            bandRt.anchorMin = new Vector2(0, 1); bandRt.anchorMax = new Vector2(1, 1); bandRt.pivot = new Vector2(0.5f, 1);
            bandRt.sizeDelta = new Vector2(0, 8); bandRt.anchoredPosition = Vector2.zero;
            _band = bandGo.AddComponent<Image>();

            _head = UIFactory.Text("Head", "CARTEL", panel.transform, 26, TextAnchor.UpperCenter, FontStyle.Bold);
            // The heading's top sits 16 units below the panel's top, and it is 40 units tall.
            Place(_head.rectTransform, -16f, 40f);

            _body = UIFactory.Text("Body", "", panel.transform, 16, TextAnchor.UpperLeft);
            _body.horizontalOverflow = HorizontalWrapMode.Wrap;
            _body.supportRichText = true;
            // The body starts 66 units down and is 330 tall, with 40-unit side insets instead of
            // the default 20.
            Place(_body.rectTransform, -66f, 330f, 40f);

            var (btnGo, btn, btnLabel) = UIFactory.ButtonWithLabel(
                "OpenBook", "Open the cartel book", panel.transform, new Color(0.55f, 0.40f, 0.10f), 300f, 52f);
            var btnRt = btnGo.GetComponent<RectTransform>();
            // Bottom-centre pivot and anchors place the button 28 units above the panel's bottom
            // edge.
            btnRt.pivot = new Vector2(0.5f, 0f);
            btnRt.anchorMin = btnRt.anchorMax = new Vector2(0.5f, 0f);
            btnRt.anchoredPosition = new Vector2(0f, 28f);
            _btnLabel = btnLabel;

            // Errors from opening the book are logged, not thrown out of the click handler.
            EventHelper.AddListener(() => { try { Book.Open(); } catch (Exception e) { CartelCore.Log.Warning("Cartel book: " + e.Message); } }, btn.onClick);
            // Filled once right away, so the screen isn't blank until the first Tick.
            Fill();
        }

        /// <summary>
        /// Stretches rt across the parent's width at the top, inset by side on each edge, with its
        /// top edge y units from the parent's top (negative is down) and a height of h.
        /// </summary>
        private static void Place(RectTransform rt, float y, float h, float side = 20f)
        {
            rt.anchorMin = new Vector2(0, 1); rt.anchorMax = new Vector2(1, 1); rt.pivot = new Vector2(0.5f, 1);
            rt.sizeDelta = new Vector2(-side * 2, h); rt.anchoredPosition = new Vector2(0, y);
        }

        /// <summary>
        /// Stores this instance so the static Tick can refresh it.
        /// </summary>
        protected override void OnCreated() { base.OnCreated(); _instance = this; }

        private static CartelApp _instance;
        private static float _next;

        internal static void Tick()
        {
            // Does nothing before the app is created, and otherwise refreshes at most once per
            // second of unscaled time.
            if (_instance == null || Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 1f;
            // Refresh errors are swallowed so they can't escape into the per-frame update loop.
            try { _instance.Fill(); } catch { }
        }

        private void Fill()
        {
            if (_head == null || _body == null) return;
            // Each check below returns early, in order: mod failed, not in a game, no cartel
            // founded, playing as a guest.
            if (!CartelCore.Ok)
            {
                _head.text = "CARTEL";
                _body.text = "Cartel Rising isn't running. Check MelonLoader/Latest.log.";
                return;
            }
            if (!FybCommon.FortifyApi.InGame)
            {
                // Only the body changes here; the heading keeps whatever it last showed.
                _body.text = "Load a save.";
                return;
            }
            if (!Cartel.Founded)
            {
                _head.text = "START A CARTEL";
                _head.color = Color.white;
                // A grey band and a white heading stand in while there is no cartel colour to
                // show.
                if (_band != null) _band.color = new Color(0.5f, 0.5f, 0.5f);
                _body.text = FybCommon.FortifyApi.IsGuest
                    ? "The host hasn't founded a cartel yet."
                    : "Pick a name and your colours, plant a flag for your HQ, hire goons and take the town from the Benzies.\n\nCartel Flags are sold at Dan's Hardware and Handy Hank's Hardware.";
                // Only the label differs by role; the button opens Book.Open either way.
                if (_btnLabel != null) _btnLabel.text = FybCommon.FortifyApi.IsGuest ? "Open the cartel book" : "Found your cartel";
                return;
            }

            // The heading uses the lightened TextColour so dark primaries stay legible, while the
            // band takes the raw primary.
            _head.text = Cartel.Name.ToUpperInvariant();
            _head.color = Cartel.TextColour;
            if (_band != null) _band.color = Cartel.Primary;
            if (_btnLabel != null) _btnLabel.text = "Open the cartel book";

            if (FybCommon.FortifyApi.IsGuest)
            {
                // Guests see the host's shared summary, or nothing before the first successful
                // read.
                _body.text = Cartel.GuestSummary ?? "";
                return;
            }

            var s = Cartel.S;
            var lines = new System.Collections.Generic.List<string>();
            // The colour tags render because supportRichText was turned on for the body in Build.
            lines.Add(Flags.Hq != null ? "HQ: " + Flags.Where(Flags.Hq) : "<color=#F07060>No HQ yet: plant a Cartel Flag.</color>");

            int ready = 0, recovering = 0;
            // Each slot counts at most once, and Crew.Ready is checked first. For example, 5 ready
            // slots, 2 hired but not ready and 1 dismissed give "Goons: 5 ready, 2 recovering".
            for (int i = 0; i < Cartel.Slots; i++)
            {
                if (Crew.Ready(i)) ready++;
                else if (Crew.Save(i) is { Hired: true }) recovering++;
            }
            lines.Add($"Goons: {ready} ready{(recovering > 0 ? $", {recovering} recovering" : "")}");
            lines.Add(Streets.StatusLine());
            // The average is shown as a percentage; 0.437 becomes 44%.
            lines.Add($"The Benzies hold {Mathf.RoundToInt(Streets.AverageInfluence() * 100f)}% of town");

            // A plan with a positive At wins. Otherwise a NextHit still in the future shows the
            // remaining cooldown through Clock.Span; failing both, no hit is planned.
            if (s.Plan != null && s.Plan.At > 0) lines.Add($"<b>Hit: {Streets.RegionName(s.Plan.Region)}, {Clock.When(s.Plan.At)}</b>");
            else if (s.NextHit > Clock.Now) lines.Add("Lying low: next hit in " + Clock.Span(s.NextHit - Clock.Now));
            else lines.Add("No hit planned");
            // Any positive RetaliateAt shows the warning; the default of -1 hides it.
            if (s.RetaliateAt > 0) lines.Add("<color=#F07060>Word is the Benzies want payback.</color>");

            lines.Add($"Hits won {s.HitsWon}/{s.Hits}   HQ held {s.Defended}");
            _body.text = string.Join("\n", lines);
        }

        /// <summary>A red flag with a gold crown on a grey pole, on black.</summary>
        private static Sprite MakeIcon()
        {
            // A 128×128 texture built in memory. Later layers overwrite earlier ones pixel by
            // pixel: background, pole, flag, crown, then the pole's foot.
            const int n = 128;
            var px = new Il2CppStructArray<Color32>(n * n);
            var black = new Color(0.08f, 0.07f, 0.08f);
            var gold  = new Color(0.95f, 0.72f, 0.18f);
            var red   = new Color(0.75f, 0.10f, 0.08f);
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                Color c = black;
                // the pole
                if (x >= 22 && x <= 28 && y >= 14 && y <= 112) c = new Color(0.7f, 0.7f, 0.72f);
                // the flag
                if (x > 28 && x < 108 && y > 58 && y < 108) c = red;
                // Crown coordinates are taken relative to (68, 83), the centre of the flag's x
                // 29-107 and y 59-107 area. The solid band covers oy -11 to 3 and |ox| under 22.
                float ox = x - 68f, oy = y - 83f;
                bool bar = oy > -12 && oy < 4 && Mathf.Abs(ox) < 22;
                if (oy >= 4 && oy < 16)
                {
                    // wob is a triangle wave with a period of 22 over ox. The gold above the band
                    // reaches 12 rows at ox = -11 and 11, where wob is 0, and shrinks to a single
                    // row at ox = -22, 0 and 22, where wob is 11.
                    float wob = Mathf.Abs(Mathf.Repeat(ox + 22f, 22f) - 11f);
                    if (Mathf.Abs(ox) < 22 && (oy - 4f) < (12f - wob)) bar = true;
                }
                if (bar) c = gold;
                // the pole's foot
                if (x >= 18 && x <= 32 && y >= 10 && y <= 15) c = new Color(0.5f, 0.5f, 0.52f);
                // Row y = 0 is the bottom of a Unity texture, so the pole's foot, at low y, sits
                // at the bottom of the icon.
                px[y * n + x] = c;
            }
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
            tex.SetPixels32(px);
            tex.Apply();
            // Keeps the texture, and below it the sprite, from being unloaded as unused assets
            // while the static _icon holds them.
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var sp = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f);
            sp.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return sp;
        }
    }
}
