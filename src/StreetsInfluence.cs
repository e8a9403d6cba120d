using Il2CppScheduleOne.Map;
using UnityEngine;

namespace CartelRising;

internal static partial class Streets
{
    /// <summary>The Benzies' hold on a region, 0 to 1, as the game keeps it; 0 when it can't be read.</summary>
    public static float Influence(int region)
    {
        try
        {
            var c = Crew.NetworkSingletonCartel();
            return c?.Influence == null ? 0f : Mathf.Clamp01(c.Influence.GetInfluence((EMapRegion)region));
        }
        catch { return 0f; }
    }

    /// <summary>Moves the Benzies' hold in the game, which clamps it; what really drops counts as ground taken.</summary>
    public static void ChangeInfluence(int region, float delta)
    {
        var c = Crew.NetworkSingletonCartel();
        if (c?.Influence == null) return;
        float before = Influence(region);
        c.Influence.ChangeInfluence((EMapRegion)region, delta);
        float dropped = before - Influence(region);
        if (dropped > 0f) Cartel.S.InfluenceTaken += dropped;
    }
}
