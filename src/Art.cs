using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CartelRising;

/// <summary>
/// The cartel's pictures, drawn pixel by pixel: the banner (name, colours, emblem) and the spray tag. Shapes go
/// into coverage masks first (0..1 a pixel, soft-edged), then get painted in one colour: crossing strokes don't
/// darken where they overlap, and outlines come from growing the same mask.
/// </summary>
internal static class Art
{
    private static readonly Color Dark = new(0.06f, 0.06f, 0.07f), Light = new(0.95f, 0.95f, 0.95f);

    // The emblems' outlines in a -1..1 box, y up, for Cartel.Emblems.
    private static readonly Vector2[] Crown = V(-0.95f, -0.65f, 0.95f, -0.65f, 1f, 0.55f, 0.5f, 0f, 0f, 0.75f, -0.5f, 0f, -1f, 0.55f);
    // Five points, one straight up, the inner corners at 0.4 of the outer radius.
    private static readonly Vector2[] Star = V(0f, 0.92f, -0.24f, 0.24f, -0.95f, 0.23f, -0.38f, -0.2f, -0.59f, -0.89f, 0f, -0.48f, 0.59f, -0.89f, 0.38f, -0.2f, 0.95f, 0.23f, 0.24f, 0.24f);
    private static readonly Vector2[] Diamond = V(0f, 1f, 0.68f, 0f, 0f, -1f, -0.68f, 0f);
    private static readonly Vector2[] Bolt = V(0.35f, 1f, -0.55f, -0.08f, -0.02f, -0.08f, -0.35f, -1f, 0.6f, 0.14f, 0.06f, 0.14f);
    private static readonly Vector2[] SpadeTop = V(-0.86f, 0f, 0.86f, 0f, 0f, 1f);
    private static readonly Vector2[] SpadeStem = V(0f, -0.1f, 0.35f, -1f, -0.35f, -1f);
    private static readonly Vector2[] Nose = V(0f, -0.02f, 0.12f, -0.3f, -0.12f, -0.3f);

    public static Texture2D Banner(int w, int h) =>
        Banner(w, h, Cartel.Name, Cartel.PrimaryIndex, Cartel.SecondaryIndex, Cartel.EmblemIndex);

    public static Texture2D Banner(int w, int h, string name, int primary, int secondary, int emblem)
    {
        // The founding preview passes raw picks, so they are clamped here as Cartel's own indexes are.
        Color field = Pick(primary), ink = Pick(secondary);
        emblem = Mathf.Clamp(emblem, 0, Cartel.Emblems.Length - 1);
        // Trim: a wide outer band and a thin inner line in the secondary colour. The field darkens a touch
        // toward the bottom so the cloth doesn't read as a flat sticker.
        int t = Mathf.Max(2, Mathf.Min(w, h) / 22), line = Mathf.Max(1, t / 3);
        var px = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int e = Mathf.Min(Mathf.Min(x, y), Mathf.Min(w - 1 - x, h - 1 - y)); float shade = 0.9f + 0.1f * y / h;
                px[y * w + x] = e < t || (e >= t + t / 2 && e < t + t / 2 + line) ? ink
                    : new Color(field.r * shade, field.g * shade, field.b * shade);
            }
        // The emblem in the upper part, the name in a band underneath.
        var mask = new float[w * h];
        float split = h * 0.36f, top = h - t * 2.5f;
        FillShape(mask, w, h, w / 2f, (top + split) / 2f, Mathf.Min((top - split) * 0.46f, w * 0.22f), emblem);
        var text = Layout(name ?? "", null);
        Fit(text, t * 2.5f, t * 2.6f, w - t * 2.5f, split - t * 0.4f, 0.4f, out var k, out var o);
        Draw(mask, w, h, text, k, o, 0.36f * k);
        // Colours close in brightness (or the same pick twice) get a halo in the opposite tone so the name
        // stays readable; others a soft drop shadow.
        if (Mathf.Abs(Lum(field) - Lum(ink)) < 0.25f)
            Paint(px, Grow(mask, w, h, Mathf.Max(1.5f, t * 0.4f)), w, h, Lum(ink) > 0.45f ? Dark : Light, 1f, 0, 0);
        else
            Paint(px, mask, w, h, Color.black, 0.35f, line, -line);
        Paint(px, mask, w, h, ink, 1f, 0, 0);
        return ToTexture(px, w, h);
    }

    public static Texture2D Tag(int w, int h, int seed)
    {
        var rng = new System.Random(seed);
        var letters = Layout(Cartel.Name, rng);
        // Paint running down from the lowest point of a stroke or three, ending in a drop.
        List<Vector2[]> drips = new(), drops = new();
        for (int i = 0, n = letters.Count == 0 ? 0 : 1 + rng.Next(3); i < n; i++)
        {
            var low = letters[rng.Next(letters.Count)].OrderBy(p => p.y).First();
            var end = low - new Vector2(0f, 0.6f + 1.2f * (float)rng.NextDouble());
            drips.Add(new[] { low, end }); drops.Add(new[] { end, end });
        }
        // A unit of padding leaves room for the outline and the overspray.
        Fit(letters.Concat(drips).ToList(), 0f, 0f, w, h, 1f, out var k, out var o);
        float r = 0.42f * k;
        var fill = new float[w * h];
        Draw(fill, w, h, letters, k, o, r);
        Draw(fill, w, h, drips, k, o, r * 0.45f);
        Draw(fill, w, h, drops, k, o, r * 0.7f);
        var edge = Grow(fill, w, h, Mathf.Max(1.5f, r * 0.45f));
        var mist = Grow(edge, w, h, Mathf.Max(1.5f, r * 0.5f));
        // The outline is the secondary colour where it stands out from the paint, else a darker shade of the
        // paint (a lighter one for paint that is nearly black already).
        Color paint = Cartel.Primary, sec = Cartel.Secondary;
        var rim = Mathf.Abs(Lum(paint) - Lum(sec)) >= 0.25f ? sec
            : Lum(paint) > 0.3f ? paint * new Color(0.35f, 0.35f, 0.35f) : Color.Lerp(paint, Color.white, 0.7f);
        // A new array is all Color.clear: alpha 0 wherever no paint lands.
        var px = new Color[w * h];
        Paint(px, mist, w, h, paint, 0.18f, 0, 0);
        Paint(px, edge, w, h, rim, 1f, 0, 0);
        Paint(px, fill, w, h, paint, 1f, 0, 0);
        return ToTexture(px, w, h);
    }

    public static Material TexturedMaterial(string name, Texture2D texture, float smoothness, bool transparent = false)
    {
        var m = new Material(Shader.Find(transparent ? "Unlit/Transparent" : "Standard")) { name = name, mainTexture = texture };
        m.SetFloat("_Glossiness", smoothness);
        // The Standard family blends by alpha only with this on: a tag stays see-through under either shader.
        if (transparent) m.EnableKeyword("_ALPHABLEND_ON");
        return m;
    }

    private static Color Pick(int i) => Cartel.Palette[Mathf.Clamp(i, 0, Cartel.Palette.Length - 1)].Item2;
    private static float Lum(Color c) => 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
    private static bool Disc(float u, float v, float x, float y, float r) => (u - x) * (u - x) + (v - y) * (v - y) <= r * r;
    private static Vector2[] V(params float[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2(xy[2 * i], xy[2 * i + 1])).ToArray();

    // The name as polylines in glyph units (5 high, x from 0). With a random source each letter is sized, lifted,
    // turned and wobbled a little and the line leans, as a hand-sprayed tag would.
    private static List<Vector2[]> Layout(string name, System.Random rng)
    {
        var lines = new List<Vector2[]>();
        float R() => rng == null ? 0f : (float)rng.NextDouble() * 2f - 1f;
        float x = 0f, lean = rng == null ? 0f : 0.25f + 0.07f * R();
        foreach (var c in name.ToUpperInvariant())
        {
            if (!Glyphs.CanShow(c)) continue;
            float size = 1f + 0.11f * R(), lift = 0.35f * R(), turn = 0.12f * R(), cos = Mathf.Cos(turn), sin = Mathf.Sin(turn);
            foreach (var src in Glyphs.Lines(c))
            {
                var l = new Vector2[src.Length];
                for (int i = 0; i < src.Length; i++)
                {
                    // Turned about the glyph's middle, then leaned by its height.
                    float qx = src[i].x - 1.5f + 0.1f * R(), qy = src[i].y - 2.5f + 0.1f * R();
                    float y = 2.5f + lift + (qx * sin + qy * cos) * size;
                    l[i] = new Vector2(x + (1.5f + qx * cos - qy * sin) * size + lean * y, y);
                }
                lines.Add(l);
            }
            // The gap is wider than the pen so neighbouring letters don't run together.
            x += Glyphs.Width(c) * size + 1.1f;
        }
        return lines;
    }

    // The scale k (pixels a unit) and offset o that centre the lines in the box with pad units around them. The
    // full 0..5 letter height always counts, so a name of dots and dashes keeps its baseline.
    private static void Fit(List<Vector2[]> lines, float x0, float y0, float x1, float y1, float pad, out float k, out Vector2 o)
    {
        float minX = -pad, maxX = pad, minY = -pad, maxY = 5f + pad;
        foreach (var p in lines.SelectMany(l => l))
        {
            minX = Mathf.Min(minX, p.x - pad); maxX = Mathf.Max(maxX, p.x + pad);
            minY = Mathf.Min(minY, p.y - pad); maxY = Mathf.Max(maxY, p.y + pad);
        }
        k = Mathf.Max(0.01f, Mathf.Min((x1 - x0) / (maxX - minX), (y1 - y0) / (maxY - minY)));
        o = new Vector2((x0 + x1 - (minX + maxX) * k) / 2f, (y0 + y1 - (minY + maxY) * k) / 2f);
    }

    // Each segment as a thick line with round ends, its coverage fading over the last pixel for a soft edge.
    private static void Draw(float[] m, int w, int h, List<Vector2[]> lines, float k, Vector2 o, float r)
    {
        foreach (var l in lines)
            for (int i = 1; i < l.Length; i++)
            {
                Vector2 a = o + l[i - 1] * k, ab = o + l[i] * k - a;
                float len2 = ab.x * ab.x + ab.y * ab.y;
                int xa = Mathf.Max(0, Mathf.FloorToInt(a.x + Mathf.Min(0f, ab.x) - r - 1)), xb = Mathf.Min(w - 1, Mathf.FloorToInt(a.x + Mathf.Max(0f, ab.x) + r + 1));
                int ya = Mathf.Max(0, Mathf.FloorToInt(a.y + Mathf.Min(0f, ab.y) - r - 1)), yb = Mathf.Min(h - 1, Mathf.FloorToInt(a.y + Mathf.Max(0f, ab.y) + r + 1));
                for (int y = ya; y <= yb; y++)
                    for (int x = xa; x <= xb; x++)
                    {
                        float px = x + 0.5f - a.x, py = y + 0.5f - a.y;
                        float t = len2 > 0f ? Mathf.Clamp01((px * ab.x + py * ab.y) / len2) : 0f;
                        float dx = px - ab.x * t, dy = py - ab.y * t;
                        m[y * w + x] = Mathf.Max(m[y * w + x], Mathf.Clamp01(r + 0.5f - Mathf.Sqrt(dx * dx + dy * dy)));
                    }
            }
    }

    // The emblem at half-size s around (cx, cy), 4 samples a pixel for smooth edges.
    private static void FillShape(float[] m, int w, int h, float cx, float cy, float s, int emblem)
    {
        for (int y = Mathf.Max(0, Mathf.FloorToInt(cy - 1.2f * s)); y <= Mathf.Min(h - 1, cy + 1.2f * s); y++)
            for (int x = Mathf.Max(0, Mathf.FloorToInt(cx - 1.2f * s)); x <= Mathf.Min(w - 1, cx + 1.2f * s); x++)
            {
                int hits = 0;
                for (int j = 0; j < 4; j++)
                    if (Inside(emblem, (x + 0.25f + 0.5f * (j & 1) - cx) / s, (y + 0.25f + 0.5f * (j >> 1) - cy) / s)) hits++;
                m[y * w + x] = Mathf.Max(m[y * w + x], hits / 4f);
            }
    }

    private static bool Inside(int emblem, float u, float v) => emblem switch
    {
        // Crown: three points, each tipped with a jewel.
        0 => InPoly(Crown, u, v) || Disc(u, v, -1f, 0.62f, 0.13f) || Disc(u, v, 0f, 0.84f, 0.13f) || Disc(u, v, 1f, 0.62f, 0.13f),
        1 => InPoly(Star, u, v),
        2 => InPoly(Diamond, u, v),
        3 => InPoly(Bolt, u, v),
        // Spade: two lobes, a point above them and a flared stem.
        4 => Disc(u, v, -0.42f, -0.1f, 0.45f) || Disc(u, v, 0.42f, -0.1f, 0.45f) || InPoly(SpadeTop, u, v) || InPoly(SpadeStem, u, v),
        // Skull: cranium and jaw, with the eyes, nose and gaps between the teeth cut out.
        _ => (Disc(u, v, 0f, 0.2f, 0.72f) || (Mathf.Abs(u) < 0.42f && v > -0.85f && v < -0.2f))
             && !Disc(u, v, -0.3f, 0.12f, 0.2f) && !Disc(u, v, 0.3f, 0.12f, 0.2f) && !InPoly(Nose, u, v)
             && !(v < -0.5f && Mathf.Abs(Mathf.Abs(u) - 0.14f) < 0.04f),
    };

    // Even-odd crossing test.
    private static bool InPoly(Vector2[] p, float u, float v)
    {
        bool inside = false;
        for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
            if ((p[i].y > v) != (p[j].y > v) && u < (p[j].x - p[i].x) * (v - p[i].y) / (p[j].y - p[i].y) + p[i].x)
                inside = !inside;
        return inside;
    }

    // A round dilation: each covered pixel spreads its coverage over a disc of radius r.
    private static float[] Grow(float[] m, int w, int h, float r)
    {
        var g = new float[m.Length]; int n = Mathf.FloorToInt(r);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                float c = m[y * w + x]; if (c <= 0f) continue;
                for (int dy = Mathf.Max(-n, -y); dy <= n && y + dy < h; dy++)
                    for (int dx = Mathf.Max(-n, -x); dx <= n && x + dx < w; dx++)
                        if (dx * dx + dy * dy <= r * r) g[(y + dy) * w + x + dx] = Mathf.Max(g[(y + dy) * w + x + dx], c);
            }
        return g;
    }

    // The mask, moved by (dx, dy), laid over the pixels in colour c ("over" with straight alpha).
    private static void Paint(Color[] px, float[] m, int w, int h, Color c, float alpha, int dx, int dy)
    {
        for (int y = Mathf.Max(0, dy); y < Mathf.Min(h, h + dy); y++)
            for (int x = Mathf.Max(0, dx); x < Mathf.Min(w, w + dx); x++)
            {
                float a = m[(y - dy) * w + x - dx] * alpha; if (a <= 0f) continue;
                var d = px[y * w + x];
                float b = d.a * (1f - a), oa = a + b;
                px[y * w + x] = new Color((c.r * a + d.r * b) / oa, (c.g * a + d.g * b) / oa, (c.b * a + d.b * b) / oa, oa);
            }
    }

    // Clamped so a tag's clear border doesn't pick up colour from the opposite edge when filtered.
    private static Texture2D ToTexture(Color[] px, int w, int h)
    {
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        tex.SetPixels32(px.Select(c => (Color32)c).ToArray());
        tex.Apply();
        return tex;
    }
}
