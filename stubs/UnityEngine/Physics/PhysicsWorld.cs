// Stand-in for the Unity engine's physics simulation step: integrates the bodies, pushes overlapping bodies apart and sends the trigger and collision messages.
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
    /// <summary>
    /// Runs once per fixed step, after all FixedUpdate calls. Pairs are found in the order of the scene's objects.
    /// Trigger pairs (either collider a trigger) need a Rigidbody on one side and report plain overlap; solid
    /// pairs need a non-kinematic Rigidbody on one side, count as touching within <see cref="ContactOffset"/>,
    /// and when overlapping are pushed apart along the contact normal (by inverse mass) with the approaching
    /// normal velocity removed (no bounce, no friction, no spin from contacts). Enter, Stay and Exit follow the
    /// pairs from step to step; a pair ends (Exit) when a collider is disabled, destroyed or its object inactive.
    /// Messages go to the collider's object and, if different, to its Rigidbody's object.
    /// </summary>
    internal static class PhysicsWorld
    {
        internal const float ContactOffset = 0.01f;

        private sealed class Pair
        {
            public Collider a, b;
            public GameObject goA, goB, bodyGoA, bodyGoB;
            public Rigidbody bodyA, bodyB;
            public bool trigger;
            public Vector3 point, normal, impulse, relativeVelocity; // normal A→B; relativeVelocity = vB − vA
            public float separation;
            public (long, bool) Key => (((long)(uint)a.GetInstanceID() << 32) | (uint)b.GetInstanceID(), trigger);
        }

        private static bool _hooked;
        private static readonly List<Collider> Colliders = new List<Collider>();
        private static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        private static List<Pair> _previous = new List<Pair>();
        private static List<Pair> _current = new List<Pair>();

        internal static void Ensure()
        {
            if (_hooked) return;
            _hooked = true;
            Engine.FixedStepHooks += Step;
            Engine.ResetHooks += Reset;
        }

        private static void Reset()
        {
            _previous.Clear();
            _current.Clear();
            Colliders.Clear();
            Bodies.Clear();
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Physics.queriesHitTriggers = true;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            if (dt <= 0) return;
            Colliders.Clear();
            Bodies.Clear();
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var comp in go.ComponentList())
                {
                    if (comp.destroyed) continue;
                    if (comp is Rigidbody rb) { rb.colliders.Clear(); Bodies.Add(rb); }
                    else if (comp is Collider c && c.enabled) Colliders.Add(c);
                }
            }
            foreach (var rb in Bodies) rb.Integrate(dt);
            if (Bodies.Count == 0) Colliders.Clear(); // no body, no pair
            for (int i = 0; i < Colliders.Count; i++)
            {
                var c = Colliders[i];
                c.index = i;
                c.body = c.attachedRigidbody;
                c.body?.colliders.Add(c);
                c.shape = c.WorldShape();
            }
            FindContacts(dt);
            foreach (var rb in Bodies)
            {
                rb.lastPosition = rb.position;
                rb.hasLastPosition = true;
            }
            Dispatch();
        }

        private static void FindContacts(float dt)
        {
            _current.Clear();
            foreach (var A in Colliders)
            {
                if (A.body == null) continue;
                foreach (var B in Colliders)
                {
                    if (B == A || B.body == A.body || B.body != null && B.index < A.index) continue;
                    bool trigger = A.isTrigger || B.isTrigger;
                    if (!trigger && !A.body.IsDynamic && !(B.body != null && B.body.IsDynamic)) continue;
                    var boxA = A.shape.aabb;
                    boxA.Expand(ContactOffset * 2f);
                    if (!boxA.Intersects(B.shape.aabb)) continue;
                    float sep = Geometry.Contact(A.shape, B.shape, out var n, out var point);
                    if (trigger ? sep >= 0 : sep >= ContactOffset) continue;
                    // Keep pairs in a fixed orientation (lower index first) so their keys match from step to step.
                    var (a, b) = A.index < B.index ? (A, B) : (B, A);
                    if (a != A) n = -n;
                    var pair = new Pair
                    {
                        a = a, b = b, trigger = trigger, point = point, normal = n, separation = sep,
                        goA = a.gameObject, goB = b.gameObject, bodyA = a.body, bodyB = b.body,
                        bodyGoA = a.body?.gameObject, bodyGoB = b.body?.gameObject
                    };
                    if (!trigger) Resolve(pair, dt);
                    _current.Add(pair);
                }
            }
        }

        private static void Resolve(Pair p, float dt)
        {
            Rigidbody ra = p.bodyA, rb = p.bodyB;
            var va = ra != null ? ra.ContactVelocity(dt) : Vector3.zero;
            var vb = rb != null ? rb.ContactVelocity(dt) : Vector3.zero;
            p.relativeVelocity = vb - va;
            if (p.separation >= 0) return;
            float wa = ra != null ? ra.InverseMass : 0f, wb = rb != null ? rb.InverseMass : 0f, w = wa + wb;
            if (w <= 0) return;
            var n = p.normal;
            var push = n * -p.separation;
            if (wa > 0) Move(ra, -push * (wa / w));
            if (wb > 0) Move(rb, push * (wb / w));
            float vn = Vector3.Dot(vb - va, n);
            if (vn >= 0) return;
            float j = -vn / w;
            if (wa > 0) ra.velocity = ra.velocity - ra.MaskPosition(n * (j * wa));
            if (wb > 0) rb.velocity = rb.velocity + rb.MaskPosition(n * (j * wb));
            p.impulse = n * j;
        }

        private static void Move(Rigidbody body, Vector3 delta)
        {
            delta = body.MaskPosition(delta);
            if (delta == Vector3.zero) return;
            body.position += delta;
            foreach (var c in body.colliders) c.shape = c.WorldShape();
        }

        private static void Dispatch()
        {
            var before = new Dictionary<(long, bool), Pair>();
            foreach (var p in _previous) before[p.Key] = p;
            foreach (var p in _current)
                Notify(p, before.Remove(p.Key) ? "Stay" : "Enter");
            foreach (var p in _previous)
                if (before.ContainsKey(p.Key)) Notify(p, "Exit");
            var swap = _previous;
            _previous = _current;
            _current = swap;
            _current.Clear();
        }

        private static void Notify(Pair p, string phase)
        {
            if (p.trigger)
            {
                Send(p.goA, p.bodyGoA, "OnTrigger" + phase, p.b);
                Send(p.goB, p.bodyGoB, "OnTrigger" + phase, p.a);
                return;
            }
            bool exit = phase == "Exit";
            Send(p.goA, p.bodyGoA, "OnCollision" + phase, MakeCollision(p.a, p.b, p.bodyB, p.relativeVelocity, -p.normal, -p.impulse, p, exit));
            Send(p.goB, p.bodyGoB, "OnCollision" + phase, MakeCollision(p.b, p.a, p.bodyA, -p.relativeVelocity, p.normal, p.impulse, p, exit));
        }

        private static Collision MakeCollision(Collider self, Collider other, Rigidbody otherBody, Vector3 relativeVelocity,
            Vector3 normal, Vector3 impulse, Pair p, bool exit)
        {
            var c = new Collision { m_Collider = other, m_Rigidbody = otherBody, m_RelativeVelocity = exit ? Vector3.zero : relativeVelocity, m_Impulse = exit ? Vector3.zero : impulse };
            if (!exit)
                c.m_Contacts = new[] { new ContactPoint { m_Point = p.point, m_Normal = normal, m_This = self, m_Other = other, m_Separation = p.separation } };
            return c;
        }

        private static void Send(GameObject go, GameObject bodyGo, string message, object arg)
        {
            if (go != null && go.activeInHierarchy) Messages.SendToObject(go, message, arg);
            if (bodyGo != null && bodyGo != go && bodyGo.activeInHierarchy) Messages.SendToObject(bodyGo, message, arg);
        }
    }
}
