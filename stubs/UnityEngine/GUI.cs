// Stand-in for Unity's immediate-mode GUI (UnityEngine.IMGUIModule). Nothing reaches a screen: each frame's
// drawing is recorded (what, where, colour, enabled and selected), and a click the game stand-in puts down is
// handed to the first enabled button under its point.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }

    public sealed class GUIStyleState { public Color textColor = Color.white; }

    public sealed class GUIStyle
    {
        public int fontSize = 13;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap, richText = true;
        public GUIStyleState normal = new();
    }

    public enum Drawn { Fill, Texture, Text, Button, Box }

    /// <summary>One thing drawn on a frame.</summary>
    public sealed class GUIRecord
    {
        public Drawn Kind;
        public Rect Rect;
        public string Text;
        public Color Color;
        public Texture Texture;
        public bool Enabled, Selected;
        public override string ToString() => $"{Kind} {Rect} \"{Text}\"";
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static bool enabled = true;
        private static List<GUIRecord> _frame = new();

        /// <summary>The game stand-in: the last frame's drawing, and a click waiting for a button (screen pixels, y down).</summary>
        public static List<GUIRecord> LastFrame { get; private set; } = new();
        public static Vector2? PendingClick;
        public static void BeginFrame() { _frame = new List<GUIRecord>(); color = Color.white; enabled = true; }
        public static void EndFrame() => LastFrame = _frame;

        private static GUIRecord Add(Drawn kind, Rect r, string text, Color c)
        {
            var rec = new GUIRecord { Kind = kind, Rect = r, Text = text, Color = c, Enabled = enabled };
            _frame.Add(rec);
            return rec;
        }

        private static bool Clicked(Rect r)
        {
            if (!enabled || PendingClick is not { } p || !r.Contains(p)) return false;
            PendingClick = null;
            return true;
        }

        public static void DrawTexture(Rect r, Texture t)
        {
            if (ReferenceEquals(t, Texture2D.whiteTexture)) Add(Drawn.Fill, r, null, color);
            else Add(Drawn.Texture, r, null, color).Texture = t;
        }

        public static void Label(Rect r, string text, GUIStyle style) => Add(Drawn.Text, r, text, color * style.normal.textColor);
        public static void Box(Rect r, string text) => Add(Drawn.Box, r, text, color);
        public static bool Toggle(Rect r, bool value, string text, GUIStyle style)
        {
            Add(Drawn.Button, r, text, color).Selected = value;
            return Clicked(r) ? !value : value;
        }
    }
}
