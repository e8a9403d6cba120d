namespace CartelRising;

/// <summary>A recruit's saved state.</summary>
internal sealed class GoonSave
{
    public bool Hired { get; set; }
    public int Job { get; set; }
    public float[]? Post { get; set; }
    public string? Arm { get; set; }
    public bool Vest { get; set; }
    public int Xp { get; set; }
    /// <summary>
    /// Region, HurtUntil and HiredDay start at -1, and loyalty starts at 80.
    /// </summary>
    public int Region { get; set; } = -1;
    public int HurtUntil { get; set; } = -1;
    public int Loyalty { get; set; } = 80;
    public int HiredDay { get; set; } = -1;
    /// <summary>The recruit's saved look. Empty reads as no record.</summary>
    public GoonLook? Look { get; set; }
}
