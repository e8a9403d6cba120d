// Stand-in for Unity's physics and camera (UnityEngine.PhysicsModule, CoreModule): rays hit box colliders in world
// space; the main camera projects points to the viewport.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    /// <summary>
    /// Capsule colliders are never hit by Raycast in this stub, which tests box colliders only; in
    /// Unity a ray hits any enabled collider.
    /// </summary>
    public sealed class CapsuleCollider : Collider { }

    public sealed class Rigidbody : Component { }

    public static class Physics
    {
        /// <summary>
        /// This overload tests every layer here, while Unity's default mask leaves out the Ignore
        /// Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hit, maxDistance, ~0, QueryTriggerInteraction.UseGlobal);

        /// <summary>The nearest box collider the ray meets within maxDistance (boxes turned and scaled with their objects).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hit = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            float best = maxDistance;
            bool any = false;
            foreach (var go in GameObject.All.ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var box in go.GetComponents<BoxCollider>())
                {
                    if (!box.enabled || (box.isTrigger && triggers == QueryTriggerInteraction.Ignore)) continue;
                    if (Hit(box, origin, dir, best, out var t, out var n)) { best = t; any = true; hit = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = box }; }
                }
            }
            return any;
        }

        private static bool Hit(BoxCollider box, Vector3 origin, Vector3 dir, float max, out float t, out Vector3 normal)
        {
            t = 0f; normal = default;
            var tr = box.transform;
            // Into the box's space: the ray's parameter stays in world metres because the direction isn't renormalised.
            var o = tr.InverseTransformPoint(origin) - box.center;
            var d = tr.InverseTransformPoint(origin + dir) - box.center - o;
            var half = box.size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int a = 0; a < 3; a++)
            {
                float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z, h = a == 0 ? half.x : a == 1 ? half.y : half.z;
                if (Math.Abs(da) < 1e-9f) { if (oa < -h || oa > h) return false; continue; }
                float t1 = (-h - oa) / da, t2 = (h - oa) / da;
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = a; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < 0f || tmin > max || axis < 0) return false;
            t = tmin;
            var local = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            normal = tr.rotation * local;
            return true;
        }
    }

    public sealed class Camera : Behaviour
    {
        private static Camera _main;
        public float fieldOfView = 60f;
        /// <summary>
        /// The main camera here is whatever was last assigned; in Unity main is read-only and finds
        /// the enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get => _main == null ? null : _main; set => _main = value; }

        /// <summary>x, y in 0..1 across the screen, z the depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = transform.InverseTransformDirection(p - transform.position);
            float tan = MathF.Tan(fieldOfView * MathF.PI / 360f), aspect = Screen.width / (float)Screen.height;
            if (Math.Abs(l.z) < 1e-6f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(0.5f + l.x / (l.z * tan * aspect) * 0.5f, 0.5f + l.y / (l.z * tan) * 0.5f, l.z);
        }
    }
}
