// Stand-in for UnityEngine's colliders, Rigidbody and Bounds: world-space boxes for the frame step's trigger checks.
using System;

namespace UnityEngine
{
    /// <summary>An axis-aligned box.</summary>
    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        /// <summary>Touching boxes overlap.</summary>
        public bool Intersects(Bounds other)
        {
            Vector3 a = min, b = max, c = other.min, d = other.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }

        internal static Bounds Around(params Vector3[] points)
        {
            if (points.Length == 0) return default;
            Vector3 lo = points[0], hi = points[0];
            foreach (var p in points)
            {
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>World-space box around the collider, through its transform's position, rotation and lossy scale.</summary>
        public Bounds bounds => WorldBounds();

        internal abstract Bounds WorldBounds();

        // A sphere in local space, scaled by the largest lossy scale axis.
        internal Bounds Sphere(Vector3 localCenter, float radius)
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Bounds(transform.TransformPoint(localCenter), new Vector3(r, r, r) * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds()
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                var sign = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                corners[i] = transform.TransformPoint(Vector3.Scale(size, sign));
            }
            return Bounds.Around(corners);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds WorldBounds() => Sphere(center, radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>Upright along its local Y axis.</summary>
        internal override Bounds WorldBounds()
        {
            // There is no direction field here, while Unity's CapsuleCollider can also lie along X
            // or Z. The radius here also grows with the largest of all three scale axes, whereas
            // Unity scales it only by the two axes across the capsule.
            var half = Vector3.up * Math.Max(0f, height * 0.5f - radius);
            Bounds a = Sphere(center + half, radius), b = Sphere(center - half, radius);
            return Bounds.Around(a.min, a.max, b.min, b.max);
        }
    }

    /// <summary>Data only: the frame step does no dynamics.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
    }
}
