// Stand-in for the Unity engine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider): shapes placed by the object's Transform.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal Shape shape;      // world shape, refreshed by the physics step
        [NonSerialized] internal Rigidbody body;   // attached body during a physics step
        [NonSerialized] internal int index;        // position in the step's collider list

        public Collider() { PhysicsWorld.Ensure(); }

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool isTrigger { get; set; }

        /// <summary>The world-space bounding box; empty when the collider is disabled or its object inactive.</summary>
        public Bounds bounds => _enabled && gameObject != null && gameObject.activeInHierarchy ? WorldShape().aabb : new Bounds();

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The point on the collider nearest to <paramref name="position"/>; the position itself when inside.</summary>
        public Vector3 ClosestPoint(Vector3 position) => Geometry.Closest(WorldShape(), position);

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!_enabled || ray.direction.sqrMagnitude < 1e-12f) return false;
            if (!Geometry.Ray(WorldShape(), ray.origin, ray.direction, 0f, out var t, out var n) || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, m_Collider = this };
            return true;
        }

        internal virtual Shape WorldShape() => Shape.Segment(transform.position, transform.position, 0f);

        internal Shape BoxShape(Vector3 center, Vector3 size)
        {
            var t = transform;
            var s = Vector3.Scale(size, t.lossyScale);
            return Shape.Box(t.TransformPoint(center), t.rotation, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape WorldShape() => BoxShape(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        /// <summary>The radius scales by the largest axis of the object's scale.</summary>
        internal override Shape WorldShape()
        {
            var t = transform;
            var s = t.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            var c = t.TransformPoint(center);
            return Shape.Segment(c, c, r);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z axis.</summary>
        public int direction { get; set; } = 1;

        /// <summary>The height scales by the axis scale; the radius by the larger of the other two.</summary>
        internal override Shape WorldShape()
        {
            var t = transform;
            var s = t.lossyScale;
            int d = Mathf.Clamp(direction, 0, 2);
            float along = Math.Abs(s[d]);
            float across = Math.Max(Math.Abs(s[(d + 1) % 3]), Math.Abs(s[(d + 2) % 3]));
            var local = Vector3.zero;
            local[d] = 1f;
            var axis = t.rotation * local;
            float r = radius * across;
            float half = Math.Max(0f, height * along * 0.5f - r);
            var c = t.TransformPoint(center);
            return Shape.Segment(c - axis * half, c + axis * half, r);
        }
    }

    /// <summary>
    /// A mesh collider is treated as the box of its mesh's bounds. There is no Mesh here, so the box is
    /// <see cref="localBounds"/> (stand-in only; a centred 1×1×1 box unless set), in the object's local space.
    /// </summary>
    public class MeshCollider : Collider
    {
        public bool convex { get; set; }

        /// <summary>Stand-in only: the mesh's local bounds that the collider uses as its shape.</summary>
        public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);

        internal override Shape WorldShape() => BoxShape(localBounds.center, localBounds.size);
    }
}
