using System.Text.Json;

namespace CartelRising;

/// <summary>A goon's dressable look: null or -1 in a field means no override.</summary>
internal sealed class GoonLook
{
    /// <summary>
    /// Null strings mean no override.
    /// </summary>
    public string? First { get; set; }
    public string? Last { get; set; }
    public string? Nick { get; set; }
    public string? Hair { get; set; }
    /// <summary>
    /// IsEmpty treats any negative number as no override, not only -1.
    /// </summary>
    public int HairColor { get; set; } = -1;
    public int Skin { get; set; } = -1;
    public string? Face { get; set; }
    public string? Beard { get; set; }
    public string? Top { get; set; }
    public int TopColor { get; set; } = -1;
    public string? Jacket { get; set; }
    public string? Hat { get; set; }
    public string? Glasses { get; set; }
    public string? Neck { get; set; }
    public string? Pants { get; set; }
    /// <summary>
    /// Height and Weight also use -1, so a height of zero counts as a set value.
    /// </summary>
    public float Height { get; set; } = -1f;
    public float Weight { get; set; } = -1f;

    /// <summary>The same look under its own reference, so a caller can't drive the live one.</summary>
    public GoonLook Copy() => (GoonLook)MemberwiseClone();

    /// <summary>Every field is the "no opinion" value (null / -1).</summary>
    public bool IsEmpty => First == null && Last == null && Nick == null && Hair == null && HairColor < 0
        && Skin < 0 && Face == null && Beard == null && Top == null && TopColor < 0 && Jacket == null
        && Hat == null && Glasses == null && Neck == null && Pants == null && Height < 0 && Weight < 0;
}
