namespace CartelRising;

/// <summary>The plan a goon is working to. Serialised as-is, so its shape is save data.</summary>
internal sealed class HitPlan
{
    /// <summary>
    /// Region and At start at -1, and Site starts as null.
    /// </summary>
    public int Region { get; set; } = -1;
    public float[]? Site { get; set; }
    public string? SiteName { get; set; }
    public int Kind { get; set; }
    public int At { get; set; } = -1;
}
