/*
 * Turns letters, digits and a few marks into straight-line strokes for drawing text. Get
 * upper-cases a character and parses its path string in Defs into point arrays. It takes the
 * largest x as the advance width and caches both, so each character is parsed once. CanShow, Width
 * and Lines all read through that cache.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using WoodKit;

namespace CartelRising;

/// <summary>
/// A letter as straight line segments.
/// <para>
/// Coordinates are in x right, y up. Paths are "x,y" pairs joined with ' ',
/// polylines separated by ';'.
/// </para>
/// </summary>
internal static class Glyphs
{
    /// <summary>
    /// Keyed by the upper-cased character. Lines hands out the cached list itself, so every call
    /// for a character returns the same list object.
    /// </summary>
    private static readonly Dictionary<char, (List<Vector2[]> lines, float advance)> Parsed = new();

    // Parsed once per character and cached; unknown characters get no lines and a default width.
    private static (List<Vector2[]> lines, float advance) Get(char c)
    {
        // Upper-casing first means 'a' and 'A' share one definition and one cache entry.
        c = char.ToUpperInvariant(c);
        if (Parsed.TryGetValue(c, out var g)) return g;
        var lines = new List<Vector2[]>();
        // Characters with no definition, the space among them, keep this 1.6-unit advance and get
        // no strokes. They are still cached.
        float w = 1.6f;
        if (Defs.TryGetValue(c, out var d))
        {
            w = 0f;
            foreach (var path in d.Split(';'))
            {
                var pts = new List<Vector2>();
                foreach (var tok in path.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                {
                    var xy = tok.Split(',');
                    // Invariant culture keeps '.' as the decimal separator whatever the machine's
                    // locale.
                    var v = new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
                    // The advance is the largest x over every path of the glyph, so 'A' gets 3 and
                    // 'Q', whose tail reaches 3.1, gets 3.1.
                    pts.Add(v); w = Mathf.Max(w, v.x);
                }
                // A path with a single point can't form a segment, so it is left out of the
                // strokes.
                if (pts.Count >= 2) lines.Add(pts.ToArray());
            }
            // Narrow glyphs get a floor: '.' only reaches x 0.4 but still advances 0.8.
            w = Mathf.Max(w, 0.8f);
        }
        Parsed[c] = (lines, w);
        return Parsed[c];
    }

    /// <summary>
    /// Space is showable without a definition. It draws nothing and advances by the default 1.6
    /// from Get.
    /// </summary>
    public static bool CanShow(char c) => c == ' ' || Defs.ContainsKey(char.ToUpperInvariant(c));
    public static float Width(char c) => Get(c).advance;
    public static List<Vector2[]> Lines(char c) => Get(c).lines;

    // Each letter is about 3 units wide and 5 high.
    private static readonly Dictionary<char, string> Defs = new()
    {
        ['A'] = "0,0 0,3.8 1.2,5 1.8,5 3,3.8 3,0;0,2.4 3,2.4",
        ['B'] = "0,0 0,5 2.2,5 2.8,4.4 2.8,3.1 2.2,2.5 0,2.5;2.2,2.5 3,1.8 3,0.6 2.4,0 0,0",
        ['C'] = "3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0 2.3,0 3,0.7",
        ['D'] = "0,0 0,5 1.8,5 3,3.8 3,1.2 1.8,0 0,0",
        ['E'] = "3,0 0,0 0,5 3,5;0,2.5 2.2,2.5",
        ['F'] = "0,0 0,5 3,5;0,2.5 2.2,2.5",
        ['G'] = "3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0 2.3,0 3,0.7 3,2.2 1.7,2.2",
        ['H'] = "0,0 0,5;3,0 3,5;0,2.5 3,2.5",
        ['I'] = "0.6,5 2.4,5;1.5,5 1.5,0;0.6,0 2.4,0",
        ['J'] = "0.8,5 3,5;2.2,5 2.2,0.7 1.5,0 0.7,0 0,0.7 0,1.2",
        ['K'] = "0,0 0,5;3,5 0,2;1,2.9 3,0",
        ['L'] = "0,5 0,0 3,0",
        ['M'] = "0,0 0,5 1.5,2.8 3,5 3,0",
        ['N'] = "0,0 0,5 3,0 3,5",
        ['O'] = "0.7,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0",
        ['P'] = "0,0 0,5 2.3,5 3,4.3 3,3.2 2.3,2.5 0,2.5",
        ['Q'] = "0.7,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0;1.8,1.2 3.1,-0.2",
        ['R'] = "0,0 0,5 2.3,5 3,4.3 3,3.2 2.3,2.5 0,2.5;1.3,2.5 3,0",
        ['S'] = "3,4.3 2.3,5 0.7,5 0,4.3 0,3.2 0.7,2.5 2.3,2.5 3,1.8 3,0.7 2.3,0 0.7,0 0,0.7",
        ['T'] = "0,5 3,5;1.5,5 1.5,0",
        ['U'] = "0,5 0,0.7 0.7,0 2.3,0 3,0.7 3,5",
        ['V'] = "0,5 1.5,0 3,5",
        ['W'] = "0,5 0.6,0 1.5,3 2.4,0 3,5",
        ['X'] = "0,5 3,0;0,0 3,5",
        ['Y'] = "0,5 1.5,2.6 3,5;1.5,2.6 1.5,0",
        ['Z'] = "0,5 3,5 0,0 3,0",
        ['0'] = "0.7,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,0.7 0.7,0",
        ['1'] = "0.7,4 1.7,5 1.7,0;0.7,0 2.7,0",
        ['2'] = "0,4.3 0.7,5 2.3,5 3,4.3 3,3.3 0,0 3,0",
        ['3'] = "0,4.3 0.7,5 2.3,5 3,4.3 3,3.2 2.3,2.5 1,2.5;2.3,2.5 3,1.8 3,0.7 2.3,0 0.7,0 0,0.7",
        ['4'] = "2.3,0 2.3,5 0,1.5 3,1.5",
        ['5'] = "3,5 0,5 0,2.8 2.3,2.8 3,2.1 3,0.7 2.3,0 0.7,0 0,0.7",
        ['6'] = "2.8,4.6 2.2,5 0.7,5 0,4.3 0,0.7 0.7,0 2.3,0 3,0.7 3,2 2.3,2.7 0.7,2.7 0,2",
        ['7'] = "0,5 3,5 1.2,0",
        ['8'] = "0.7,2.5 0,3.2 0,4.3 0.7,5 2.3,5 3,4.3 3,3.2 2.3,2.5 0.7,2.5 0,1.8 0,0.7 0.7,0 2.3,0 3,0.7 3,1.8 2.3,2.5",
        ['9'] = "0.2,0.4 0.8,0 2.3,0 3,0.7 3,4.3 2.3,5 0.7,5 0,4.3 0,3 0.7,2.3 2.3,2.3 3,3",
        ['!'] = "0.5,5 0.5,1.5;0.5,0.35 0.5,0",
        ['.'] = "0.4,0.35 0.4,0",
        ['\''] = "0.4,5 0.4,3.8",
        ['-'] = "0.3,2.5 2.2,2.5",
        ['&'] = "3,0 0.6,3.6 0.6,4.4 1.2,5 1.8,5 2.4,4.4 2.4,3.8 0,1.6 0,0.6 0.6,0 1.6,0 3,1.6",
    };
}
