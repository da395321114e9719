// Stand-in for the Unity engine's Physics queries (Raycast, SphereCast, OverlapSphere) and their RaycastHit, Collision and ContactPoint results.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        /// <summary>The hit Rigidbody's Transform, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                var rb = rigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_This, m_Other;
        internal float m_Separation;

        public Vector3 point => m_Point;
        /// <summary>Points from the other collider towards this one.</summary>
        public Vector3 normal => m_Normal;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
    }

    /// <summary>A contact as one side sees it: the other collider and body, and the other's velocity relative to this one.</summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal Vector3 m_RelativeVelocity, m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Rigidbody;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : m_Rigidbody != null ? m_Rigidbody.gameObject : null;
        public Transform transform => m_Rigidbody != null ? m_Rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        public Vector3 impulse => m_Impulse;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public int contactCount => m_Contacts.Length;
        public ContactPoint GetContact(int index) => m_Contacts[index];
    }

    /// <summary>
    /// Queries test every enabled collider of the active scene objects whose layer is in the mask, nearest hit
    /// first. A ray does not hit a collider it starts inside; SphereCast skips colliders the sphere overlaps at
    /// the start, while SphereCastAll reports them at distance 0 with the normal against the sweep.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Fills <paramref name="results"/> with up to its length of hits, nearest first; returns how many.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        // ---- SphereCast ----
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, Math.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, Math.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        // ---- overlap ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if (Geometry.Distance(c.WorldShape(), position) <= radius) list.Add(c);
            return list.ToArray();
        }

        // ---- shared ----
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (var go in Stubs.Engine.SceneObjects())
            {
                if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                foreach (var comp in go.ComponentList())
                    if (comp is Collider c && !c.destroyed && c.enabled && (triggers || !c.isTrigger)) yield return c;
            }
        }

        /// <summary>A ray (radius 0) or sphere sweep; see <see cref="Geometry.Ray"/> for the sphere–box approximation.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            QueryTriggerInteraction q, bool reportStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f || float.IsNaN(len) || maxDistance < 0) return hits;
            var d = direction / len;
            foreach (var c in Candidates(layerMask, q))
            {
                var s = c.WorldShape();
                if (radius > 0 && Geometry.Distance(s, origin) <= radius)
                {
                    if (reportStartOverlaps) hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, m_Collider = c });
                    continue;
                }
                if (!Geometry.Ray(s, origin, d, radius, out var t, out var n) || t > maxDistance) continue;
                var p = radius > 0 ? Geometry.Closest(s, origin + d * t) : origin + d * t;
                hits.Add(new RaycastHit { point = p, normal = n, distance = t, m_Collider = c });
            }
            // Hits are sorted by distance here, with ties kept in scene order, so RaycastAll,
            // RaycastNonAlloc and SphereCastAll all return nearest first; in Unity the order of
            // the hits these three return is not guaranteed.
            return hits.OrderBy(h => h.distance).ToList();
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
    }
}
