using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.AI;

namespace CartelRising;

/// <summary>Where people can stand, and where the player is.</summary>
internal static class World
{
    /// <summary>The nearest walkable point within radius; q is p itself when there is none.</summary>
    public static bool NavPoint(Vector3 p, float radius, out Vector3 q)
    {
        if (NavMesh.SamplePosition(p, out var hit, radius, NavMesh.AllAreas)) { q = hit.position; return true; }
        q = p;
        return false;
    }

    /// <summary>A walkable point min to max metres from centre, on the side away from <paramref name="from"/>.</summary>
    public static bool RingPoint(Vector3 centre, float min, float max, Vector3 from, out Vector3 q)
    {
        var away = centre - from; away.y = 0f;
        // With from on top of the centre, any side will do.
        float bearing = away.sqrMagnitude > 0.01f ? Mathf.Atan2(away.x, away.z) * Mathf.Rad2Deg : Random.Range(0f, 360f);
        for (int i = 0; i < 12; i++)
        {
            var dir = Quaternion.Euler(0f, bearing + Random.Range(-70f, 70f), 0f) * Vector3.forward;
            if (!NavPoint(centre + dir * Random.Range(min, max), 3f, out q)) continue;
            var flat = q - centre; flat.y = 0f;
            if (flat.magnitude >= min && flat.magnitude <= max) return true;
        }
        q = centre;
        return false;
    }

    public static bool PlayerDown()
    {
        var me = Player.Local;
        return me == null || !me.Health.IsAlive;
    }

    public static float DistanceToPlayer(Vector3 p)
    {
        var me = Player.Local;
        return me == null ? float.MaxValue : Vector3.Distance(me.transform.position, p);
    }
}
