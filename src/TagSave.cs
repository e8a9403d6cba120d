namespace CartelRising;

internal sealed class TagSave
{
    /// <summary>
    /// The x, y and z values, read back by index 0 to 2.
    /// </summary>
    public float[] P { get; set; }      // spray point
    public float[] N { get; set; }      // surface normal
    public int Region { get; set; }
}
