// Stand-in for the Unity engine: 3D physics (rigidbodies, colliders, contacts, queries and a simple simulation step).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's 3D physics for the program's host objects. Rigidbodies gather forces and
    /// MovePosition targets, and Physics.Simulate applies them once per fixed step. Simulate then
    /// builds a world Shape for each enabled collider, pushes overlapping solids apart, and sends
    /// enter, stay and exit messages by comparing this step's touching pairs with the previous
    /// step's. Raycasts, sphere casts and overlap queries build the same shapes on demand. 2D
    /// colliders only receive trigger messages, from overlaps in the XY plane, and Host.onReset
    /// clears the remembered pairs and restores gravity.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class PhysicsMaterial : Object { }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        // Runtime state, not copied by Instantiate.
        [field: NonSerialized] public Vector3 linearVelocity { get; set; }
        [field: NonSerialized] public Vector3 angularVelocity { get; set; }

        // Applied by the next Physics.Simulate step, as in Unity.
        [NonSerialized] internal Vector3 accel, deltaV, angAccel, angDeltaV, movePos;
        [NonSerialized] internal bool hasMove;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void MovePosition(Vector3 position) { movePos = position; hasMove = true; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: accel += force / mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: deltaV += force / mass; break;
                default: deltaV += force; break;
            }
        }

        // The inertia is taken as the mass (no inertia tensor in the stand-in).
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: angAccel += torque / mass; break;
                case ForceMode.Acceleration: angAccel += torque; break;
                case ForceMode.Impulse: angDeltaV += torque / mass; break;
                default: angDeltaV += torque; break;
            }
        }

        // Pushes away from explosionPosition (lowered by upwardsModifier), falling off linearly to
        // zero at radius; bodies beyond radius get nothing.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 p = position;
            float dist = (p - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            Vector3 dir = p - (explosionPosition - Vector3.up * upwardsModifier);
            float len = dir.magnitude;
            if (len < 1e-6f) dir = Vector3.up; else dir = dir / len;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce(dir * (explosionForce * scale), mode);
        }

        internal void ClearPending()
        {
            accel = deltaV = angAccel = angDeltaV = Vector3.zero;
        }
    }

    public class Joint : Component
    {
        // A body joined to a connected body is carried along by the hierarchy, not integrated.
        public Rigidbody connectedBody { get; set; }
    }

    public class ConfigurableJoint : Joint { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// The material is never read, so contacts in this stub have no friction and no bounce;
        /// Unity applies friction and bounciness from the collider's material, or from its default
        /// one when none is set.
        /// </summary>
        public PhysicsMaterial material { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>
        /// The bounds are computed even when the collider is disabled or its object is inactive;
        /// Unity gives an empty box in those cases.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Shape s = BuildShape();
                if (s == null) return new Bounds(transform.position, Vector3.zero);
                return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        internal virtual Shape BuildShape() { return null; }

        /// <summary>
        /// A rotated box becomes the world axis-aligned box around its eight transformed corners,
        /// and that box is used for contacts and ray hits as well as for bounds; in Unity a box
        /// collider stays oriented with its transform.
        /// </summary>
        internal static Shape Box(Matrix4x4 m, Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f;
            Shape s = new Shape { kind = Shape.Box };
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                if (i == 0) { s.min = c; s.max = c; }
                else { s.min = Physics.Min(s.min, c); s.max = Physics.Max(s.max, c); }
            }
            return s;
        }

        internal static Shape Round(Vector3 p0, Vector3 p1, float r)
        {
            Vector3 e = new Vector3(r, r, r);
            return new Shape { kind = Shape.Round, p0 = p0, p1 = p1, r = r, min = Physics.Min(p0, p1) - e, max = Physics.Max(p0, p1) + e };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape BuildShape() { return Box(transform.localToWorldMatrix, center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape BuildShape()
        {
            Vector3 s = transform.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.localToWorldMatrix.MultiplyPoint3x4(center);
            return Round(c, c, radius * scale);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;

        internal override Shape BuildShape()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 s = transform.lossyScale;
            float sx = Math.Abs(s.x), sy = Math.Abs(s.y), sz = Math.Abs(s.z);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = direction == 0 ? sx : direction == 2 ? sz : sy;
            float r = radius * (direction == 0 ? Math.Max(sy, sz) : direction == 2 ? Math.Max(sx, sy) : Math.Max(sx, sz));
            float half = Math.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = m.MultiplyPoint3x4(center);
            Vector3 d = m.MultiplyVector(axis);
            float len = d.magnitude;
            d = len > 1e-9f ? d / len : axis;
            return Round(c + d * half, c - d * half, r);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Shape BuildShape()
        {
            if (sharedMesh == null) return null;
            Matrix4x4 m = transform.localToWorldMatrix;
            Bounds b = sharedMesh.bounds;
            Shape s = Box(m, b.center, b.size);
            s.kind = Shape.MeshKind;
            s.mesh = sharedMesh;
            s.matrix = m;
            return s;
        }
    }

    // 2D physics: no dynamics, only trigger messages from overlaps in the XY plane (see Physics.Step2D).
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        // World bounds of the shape in the XY plane (z is the transform's, with no depth).
        public Bounds bounds
        {
            get
            {
                GetExtent(out Vector2 min, out Vector2 max);
                float z = transform.position.z;
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        internal virtual void GetExtent(out Vector2 min, out Vector2 max)
        {
            Vector3 p = transform.TransformPoint(offset);
            min = max = new Vector2(p.x, p.y);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override void GetExtent(out Vector2 min, out Vector2 max)
        {
            Shape s = Collider.Box(transform.localToWorldMatrix, offset, new Vector3(size.x, size.y, 0f));
            min = new Vector2(s.min.x, s.min.y);
            max = new Vector2(s.max.x, s.max.y);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal Vector2 WorldCenter { get { Vector3 p = transform.TransformPoint(offset); return new Vector2(p.x, p.y); } }

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        internal override void GetExtent(out Vector2 min, out Vector2 max)
        {
            Vector2 c = WorldCenter;
            float r = WorldRadius;
            min = new Vector2(c.x - r, c.y - r);
            max = new Vector2(c.x + r, c.y + r);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float separation { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint[] contactList = new ContactPoint[0];

        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public ContactPoint[] contacts { get { return (ContactPoint[])contactList.Clone(); } }
        public int contactCount { get { return contactList.Length; } }
        public ContactPoint GetContact(int index) { return contactList[index]; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : collider != null ? collider.transform : null;
            }
        }
    }

    // A collider's world shape for one query or step: an axis-aligned box, a capsule or sphere
    // (segment p0-p1 with radius r), or a mesh (its triangles; box bounds for broad tests).
    internal class Shape
    {
        public const int Box = 0, Round = 1, MeshKind = 2;
        public int kind;
        public Vector3 min, max, p0, p1;
        public float r;
        public Mesh mesh;
        public Matrix4x4 matrix;
        Vector3[] tris;

        public void Shift(Vector3 d)
        {
            min += d; max += d; p0 += d; p1 += d;
            Tris();
            for (int i = 0; i < tris.Length; i++) tris[i] += d;
        }

        public Vector3[] Tris()
        {
            if (tris == null)
            {
                if (kind != MeshKind) { tris = new Vector3[0]; return tris; }
                Vector3[] v = mesh.vertices;
                int[] t = mesh.triangles;
                tris = new Vector3[t.Length - t.Length % 3];
                for (int i = 0; i < tris.Length; i++) tris[i] = matrix.MultiplyPoint3x4(v[t[i]]);
            }
            return tris;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        const float Tol = 0.001f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        class Entry
        {
            public Collider c;
            public Rigidbody rb;
            public bool dyn;
            public Shape s;
        }

        class Pair
        {
            public Entry a, b;
            public bool trigger;
            public Collision ca, cb;
        }

        class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
            {
                return (ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2)) || (ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1));
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        static Dictionary<(Collider, Collider), Pair> pairs = new Dictionary<(Collider, Collider), Pair>(new PairComparer());

        static Physics()
        {
            Host.onReset += () =>
            {
                pairs = new Dictionary<(Collider, Collider), Pair>(new PairComparer());
                pairs2D = new HashSet<(Collider2D, Collider2D)>();
                gravity = new Vector3(0f, -9.81f, 0f);
            };
        }

        // ---- simulation ----

        static bool Dynamic(Rigidbody rb)
        {
            if (rb == null || rb.isKinematic) return false;
            Joint j = rb.GetComponent<Joint>();
            return j == null || j.connectedBody == null;
        }

        /// Moves the rigidbodies one step, separates solid contacts and sends the trigger and
        /// collision messages (called by the Host loop after each FixedUpdate step).
        public static void Simulate(float step)
        {
            const float MaxAngularSpeed = 7f;
            foreach (Rigidbody rb in Host.Live<Rigidbody>())
            {
                if (!rb.gameObject.activeInHierarchy) { rb.ClearPending(); rb.hasMove = false; continue; }
                if (rb.hasMove) { rb.transform.position = rb.movePos; rb.hasMove = false; }
                if (Dynamic(rb))
                {
                    Vector3 v = rb.linearVelocity + rb.deltaV + (rb.accel + (rb.useGravity ? gravity : Vector3.zero)) * step;
                    rb.linearVelocity = v;
                    rb.transform.position += v * step;
                    // No angular damping (nor linear damping) is applied here; Unity rigidbodies
                    // have a default angular damping of 0.05, which slows their spin.
                    Vector3 w = rb.angularVelocity + rb.angDeltaV + rb.angAccel * step;
                    float speed = w.magnitude;
                    if (speed > MaxAngularSpeed) { w = w * (MaxAngularSpeed / speed); speed = MaxAngularSpeed; }
                    rb.angularVelocity = w;
                    if (speed > 1e-6f)
                        rb.transform.rotation = Quaternion.AngleAxis(speed * step * 57.29578f, w / speed) * rb.transform.rotation;
                }
                rb.ClearPending();
            }

            List<Entry> entries = new List<Entry>();
            Dictionary<Rigidbody, List<Entry>> byBody = new Dictionary<Rigidbody, List<Entry>>();
            Dictionary<Rigidbody, bool> dynamic = new Dictionary<Rigidbody, bool>();
            foreach (Collider c in Host.Live<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                Shape s = c.BuildShape();
                if (s == null) continue;
                Entry e = new Entry { c = c, s = s, rb = c.attachedRigidbody };
                if (e.rb != null)
                {
                    if (!dynamic.TryGetValue(e.rb, out e.dyn)) { e.dyn = Dynamic(e.rb); dynamic[e.rb] = e.dyn; }
                    if (!byBody.TryGetValue(e.rb, out List<Entry> list)) byBody[e.rb] = list = new List<Entry>();
                    list.Add(e);
                }
                else e.rb = null;
                entries.Add(e);
            }

            var now = new Dictionary<(Collider, Collider), Pair>(new PairComparer());
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                if (a.rb == null) continue;
                for (int j = 0; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (j == i || (b.rb != null && j < i) || ReferenceEquals(a.rb, b.rb)) continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (!trigger && !a.dyn && !b.dyn) continue;
                    if (!BoxesTouch(a.s, b.s)) continue;
                    if (!Contact(a.s, b.s, out Vector3 n, out float depth, out Vector3 point)) continue;
                    Pair p = new Pair { a = a, b = b, trigger = trigger };
                    if (!trigger) Resolve(p, n, depth, point, byBody);
                    now[(a.c, b.c)] = p;
                }
            }

            var old = pairs;
            pairs = now;
            HashSet<Collider> valid = new HashSet<Collider>();
            foreach (Entry e in entries) valid.Add(e.c);
            foreach (var kv in now)
            {
                Pair p = kv.Value;
                bool stay = old.TryGetValue(kv.Key, out Pair before) && before.trigger == p.trigger;
                if (before != null && !stay) Exit(before);
                Send(p, stay ? "Stay" : "Enter");
            }
            // Unity sends no exit when a collider is disabled, deactivated or destroyed while touching.
            foreach (var kv in old)
            {
                if (now.ContainsKey(kv.Key)) continue;
                if (valid.Contains(kv.Key.Item1) && valid.Contains(kv.Key.Item2)) Exit(kv.Value);
            }
            Step2D();
        }

        // ---- 2D triggers ----

        // Pairs kept in creation order (first, second) of Host.Live, so a key is unique.
        static HashSet<(Collider2D, Collider2D)> pairs2D = new HashSet<(Collider2D, Collider2D)>();

        class Entry2D
        {
            public Collider2D c;
            public Rigidbody2D rb;
            public Vector2 min, max;
        }

        /// Sends OnTriggerEnter2D/Stay2D/Exit2D for overlapping 2D colliders where at least one is a
        /// trigger and at least one has a non-static Rigidbody2D (called at the end of Simulate).
        static void Step2D()
        {
            List<Entry2D> entries = new List<Entry2D>();
            foreach (Collider2D c in Host.Live<Collider2D>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                Entry2D e = new Entry2D { c = c, rb = c.attachedRigidbody };
                c.GetExtent(out e.min, out e.max);
                entries.Add(e);
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            var index = new Dictionary<Collider2D, Entry2D>();
            foreach (Entry2D e in entries) index[e.c] = e;
            for (int i = 0; i < entries.Count; i++)
            {
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry2D a = entries[i], b = entries[j];
                    if (!a.c.isTrigger && !b.c.isTrigger) continue;
                    bool aBody = a.rb != null && a.rb.bodyType != RigidbodyType2D.Static;
                    bool bBody = b.rb != null && b.rb.bodyType != RigidbodyType2D.Static;
                    if ((!aBody && !bBody) || (a.rb != null && ReferenceEquals(a.rb, b.rb))) continue;
                    if (!Overlap2D(a, b)) continue;
                    var key = (a.c, b.c);
                    now.Add(key);
                    string phase = pairs2D.Contains(key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    SendTo2D(a.c, a.rb, phase, b.c);
                    SendTo2D(b.c, b.rb, phase, a.c);
                }
            }

            var old = pairs2D;
            pairs2D = now;
            // Unlike 3D, Unity sends the exit when a collider is disabled, deactivated or destroyed
            // while touching; only sides still on an active object receive it.
            foreach (var key in old)
            {
                if (now.Contains(key)) continue;
                Collider2D a = key.Item1, b = key.Item2;
                SendExit2D(a, index, b);
                SendExit2D(b, index, a);
            }
        }

        static void SendExit2D(Collider2D self, Dictionary<Collider2D, Entry2D> index, Collider2D other)
        {
            if (Object.Dead(self) || !self.gameObject.activeInHierarchy) return;
            SendTo2D(self, index.TryGetValue(self, out Entry2D e) ? e.rb : self.attachedRigidbody, "OnTriggerExit2D", other);
        }

        static void SendTo2D(Collider2D c, Rigidbody2D rb, string method, Collider2D other)
        {
            GameObject go = c.gameObject;
            Host.SendToObject(go, method, other);
            if (rb != null && !ReferenceEquals(rb.gameObject, go)) Host.SendToObject(rb.gameObject, method, other);
        }

        // By XY bounds; circles are tested exactly against circles and against boxes' bounds.
        static bool Overlap2D(Entry2D a, Entry2D b)
        {
            if (a.min.x > b.max.x || b.min.x > a.max.x || a.min.y > b.max.y || b.min.y > a.max.y) return false;
            if (b.c is CircleCollider2D && !(a.c is CircleCollider2D)) { Entry2D t = a; a = b; b = t; }
            if (!(a.c is CircleCollider2D ca)) return true;
            Vector2 p = ca.WorldCenter;
            float r = ca.WorldRadius;
            Vector2 q;
            if (b.c is CircleCollider2D cb) { q = cb.WorldCenter; r += cb.WorldRadius; }
            else q = new Vector2(Math.Max(b.min.x, Math.Min(b.max.x, p.x)), Math.Max(b.min.y, Math.Min(b.max.y, p.y)));
            float dx = p.x - q.x, dy = p.y - q.y;
            return dx * dx + dy * dy <= r * r;
        }

        static void Exit(Pair p) { Send(p, "Exit"); }

        static void Send(Pair p, string phase)
        {
            if (p.trigger)
            {
                SendTo(p.a, "OnTrigger" + phase, p.b.c);
                SendTo(p.b, "OnTrigger" + phase, p.a.c);
            }
            else
            {
                SendTo(p.a, "OnCollision" + phase, p.ca);
                SendTo(p.b, "OnCollision" + phase, p.cb);
            }
        }

        static void SendTo(Entry e, string method, object arg)
        {
            GameObject go = e.c.gameObject;
            Host.SendToObject(go, method, arg);
            if (e.rb != null && !ReferenceEquals(e.rb.gameObject, go)) Host.SendToObject(e.rb.gameObject, method, arg);
        }

        // n points from b to a; a is pushed along n, b against it, by mass share when both move.
        static void Resolve(Pair p, Vector3 n, float depth, Vector3 point, Dictionary<Rigidbody, List<Entry>> byBody)
        {
            Entry a = p.a, b = p.b;
            Vector3 va = a.dyn ? a.rb.linearVelocity : Vector3.zero;
            Vector3 vb = b.dyn ? b.rb.linearVelocity : Vector3.zero;
            float share = a.dyn && b.dyn ? b.rb.mass / (a.rb.mass + b.rb.mass) : a.dyn ? 1f : 0f;
            if (depth > 0f)
            {
                if (a.dyn) Push(a.rb, n * (depth * share), byBody);
                if (b.dyn) Push(b.rb, n * (-depth * (1f - share)), byBody);
            }
            Vector3 impulse = Vector3.zero;
            float vn = Vector3.Dot(va - vb, n);
            if (vn < 0f)
            {
                if (a.dyn) { a.rb.linearVelocity = va - n * (vn * share); impulse = n * (-vn * share * a.rb.mass); }
                if (b.dyn) { b.rb.linearVelocity = vb + n * (vn * (1f - share)); if (!a.dyn) impulse = n * (-vn * b.rb.mass); }
            }
            p.ca = MakeCollision(a, b, vb - va, n, depth, point, impulse);
            p.cb = MakeCollision(b, a, va - vb, -n, depth, point, impulse);
        }

        static Collision MakeCollision(Entry self, Entry other, Vector3 relative, Vector3 normal, float depth, Vector3 point, Vector3 impulse)
        {
            return new Collision
            {
                collider = other.c,
                rigidbody = other.rb,
                relativeVelocity = relative,
                impulse = impulse,
                contactList = new[] { new ContactPoint { point = point, normal = normal, separation = -depth, thisCollider = self.c, otherCollider = other.c } }
            };
        }

        static void Push(Rigidbody rb, Vector3 d, Dictionary<Rigidbody, List<Entry>> byBody)
        {
            rb.transform.position += d;
            if (byBody.TryGetValue(rb, out List<Entry> list))
                foreach (Entry e in list) e.s.Shift(d);
        }

        // ---- queries ----

        static IEnumerable<(Collider, Shape)> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            foreach (Collider c in Host.Live<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                Shape s = c.BuildShape();
                if (s != null) yield return (c, s);
            }
        }

        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f) return hits;
            Vector3 d = direction / len;
            foreach (var (c, s) in Candidates(layerMask, q))
            {
                if (CastShape(origin, d, radius, s, out float t, out Vector3 n, out Vector3 point) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = point, normal = n, distance = t, collider = c });
            }
            // Hits are sorted nearest first; Unity's RaycastAll, SphereCastAll and NonAlloc
            // queries return hits in no guaranteed order.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        /// <summary>
        /// Because the hit list is already sorted, a results array that is too short keeps the
        /// nearest hits; Unity gives no such ordering.
        /// </summary>
        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = new List<Collider>();
            Shape probe = Collider.Round(position, position, radius);
            foreach (var (c, s) in Candidates(layerMask, queryTriggerInteraction))
                if (BoxesTouch(probe, s) && Contact(probe, s, out _, out float depth, out _) && depth >= 0f) found.Add(c);
            return found.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Shape probe = Collider.Round(position, position, radius);
            foreach (var (c, s) in Candidates(layerMask, queryTriggerInteraction))
                if (BoxesTouch(probe, s) && Contact(probe, s, out _, out float depth, out _) && depth >= 0f) return true;
            return false;
        }

        // ---- geometry ----

        internal static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        internal static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
        static Vector3 Axis(int i, float sign) { return new Vector3(i == 0 ? sign : 0f, i == 1 ? sign : 0f, i == 2 ? sign : 0f); }

        static bool BoxesTouch(Shape a, Shape b)
        {
            return a.min.x <= b.max.x + Tol && b.min.x <= a.max.x + Tol
                && a.min.y <= b.max.y + Tol && b.min.y <= a.max.y + Tol
                && a.min.z <= b.max.z + Tol && b.min.z <= a.max.z + Tol;
        }

        static Vector3 ClosestOnBox(Vector3 p, Vector3 min, Vector3 max) { return Max(min, Min(max, p)); }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            if (l < 1e-12f) return a;
            float t = Math.Max(0f, Math.Min(1f, Vector3.Dot(p - a, ab) / l));
            return a + ab * t;
        }

        static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // Closest points between segment a0-a1 and a convex set given by its projection,
        // by alternating projections.
        static void SegmentTo(Vector3 a0, Vector3 a1, Func<Vector3, Vector3> project, out Vector3 s, out Vector3 q)
        {
            s = (a0 + a1) * 0.5f;
            q = project(s);
            int rounds = (a1 - a0).sqrMagnitude < 1e-12f ? 0 : 8;
            for (int i = 0; i < rounds; i++)
            {
                s = ClosestOnSegment(q, a0, a1);
                q = project(s);
            }
        }

        // Whether a and b touch (within Tol); n is the unit direction to push a out of b, depth
        // the penetration (negative when apart), point a contact point.
        static bool Contact(Shape a, Shape b, out Vector3 n, out float depth, out Vector3 point)
        {
            if (a.kind != Shape.Round && b.kind == Shape.Round)
            {
                bool hit = Contact(b, a, out n, out depth, out point);
                n = -n;
                return hit;
            }
            if (a.kind == Shape.Round && b.kind != Shape.Box)
            {
                Vector3 s, q;
                if (b.kind == Shape.Round)
                {
                    SegmentTo(a.p0, a.p1, p => ClosestOnSegment(p, b.p0, b.p1), out s, out q);
                    return Spheres(s, a.r, q, b.r, out n, out depth, out point);
                }
                Vector3[] t = b.Tris();
                float best = float.MaxValue;
                Vector3 bs = a.p0, bq = a.p0, face = Vector3.up;
                for (int i = 0; i < t.Length; i += 3)
                {
                    Vector3 t0 = t[i], t1 = t[i + 1], t2 = t[i + 2];
                    SegmentTo(a.p0, a.p1, p => ClosestOnTriangle(p, t0, t1, t2), out s, out q);
                    float dist = (s - q).magnitude;
                    if (dist < best) { best = dist; bs = s; bq = q; face = Vector3.Cross(t1 - t0, t2 - t0); }
                }
                n = Vector3.up; depth = -1f; point = bq;
                if (best > a.r + Tol) return false;
                if (best > 1e-5f) n = (bs - bq) / best;
                else
                {
                    float fl = face.magnitude;
                    n = fl > 1e-12f ? face / fl : Vector3.up;
                    if (Vector3.Dot(n, (a.p0 + a.p1) * 0.5f - bq) < 0f) n = -n;
                }
                depth = a.r - best;
                return true;
            }
            if (a.kind == Shape.Round && b.kind == Shape.Box)
            {
                SegmentTo(a.p0, a.p1, p => ClosestOnBox(p, b.min, b.max), out Vector3 s, out Vector3 q);
                float dist = (s - q).magnitude;
                if (dist > 1e-5f)
                {
                    n = (s - q) / dist;
                    depth = a.r - dist;
                    point = q;
                    return depth > -Tol;
                }
            }
            return Boxes(a, b, out n, out depth, out point);
        }

        static bool Spheres(Vector3 ca, float ra, Vector3 cb, float rb, out Vector3 n, out float depth, out Vector3 point)
        {
            Vector3 delta = ca - cb;
            float dist = delta.magnitude;
            n = dist > 1e-6f ? delta / dist : Vector3.up;
            depth = ra + rb - dist;
            point = cb + n * rb;
            return depth > -Tol;
        }

        static bool Boxes(Shape a, Shape b, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.up; depth = float.MaxValue;
            Vector3 lo = Max(a.min, b.min), hi = Min(a.max, b.max);
            point = (lo + hi) * 0.5f;
            for (int i = 0; i < 3; i++)
            {
                // How far a must move up or down this axis to clear b.
                float up = Get(b.max, i) - Get(a.min, i), down = Get(a.max, i) - Get(b.min, i);
                if (up < -Tol || down < -Tol) return false;
                float o = Math.Min(up, down);
                if (o < depth) { depth = o; n = Axis(i, up <= down ? 1f : -1f); }
            }
            return true;
        }

        // Ray (radius 0) or swept sphere against a shape; starting inside a shape is no hit, as in
        // Unity. Spheres are exact; a swept sphere meets boxes, capsules and meshes as their box
        // grown by the radius.
        static bool CastShape(Vector3 o, Vector3 d, float radius, Shape s, out float t, out Vector3 n, out Vector3 point)
        {
            t = 0f; n = Vector3.up; point = o;
            if (s.kind == Shape.Round && (s.p1 - s.p0).sqrMagnitude < 1e-12f)
            {
                if (!RaySphere(o, d, s.p0, s.r + radius, out t)) return false;
                n = (o + d * t - s.p0).normalized;
                point = s.p0 + n * s.r;
                return true;
            }
            if (s.kind == Shape.MeshKind && radius <= 0f)
            {
                Vector3[] tr = s.Tris();
                bool found = false;
                float best = float.MaxValue;
                for (int i = 0; i < tr.Length; i += 3)
                {
                    if (RayTriangle(o, d, tr[i], tr[i + 1], tr[i + 2], out float ti, out Vector3 ni) && ti < best)
                    {
                        best = ti; n = ni; found = true;
                    }
                }
                if (!found) return false;
                t = best;
                point = o + d * t;
                return true;
            }
            Vector3 e = new Vector3(radius, radius, radius);
            Vector3 min = s.min - e, max = s.max + e;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; n = Axis(i, di > 0f ? -1f : 1f); }
                tmax = Math.Min(tmax, far);
            }
            if (tmin > tmax || tmin < 0f) return false;
            t = tmin;
            point = ClosestOnBox(o + d * t, s.min, s.max);
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        // Front faces only (Unity does not hit back faces by default); the front is the side
        // from which the triangle's vertices run clockwise.
        static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out Vector3 n)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            n = Vector3.Cross(e1, e2);
            if (Vector3.Dot(d, n) >= 0f) return false;
            n = n.normalized;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 sv = o - a;
            float u = Vector3.Dot(sv, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(sv, e1);
            float v = Vector3.Dot(d, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, qv) * inv;
            return t >= 0f;
        }
    }
}
