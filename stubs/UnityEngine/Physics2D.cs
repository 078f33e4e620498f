// Stand-in for Unity's 2D physics (UnityEngine): bodies moved by MovePosition/velocity, circle and box colliders,
// trigger/collision enter/stay/exit messages, and raycasts. No dynamics and no collision response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
        public Vector2 velocity;
        [NonSerialized] internal Vector2? target;

        public Rigidbody2D()
        {
            Physics2D.Hook();
        }

        /// <summary>The body's position; a MovePosition shows here only after the next physics step.</summary>
        public Vector2 position => transform.position;

        public void MovePosition(Vector2 position)
        {
            target = position;
        }

        /// <summary>Moves the body to its MovePosition target, or by its velocity, keeping the transform's z.</summary>
        internal void Simulate(float dt)
        {
            Vector3 p = transform.position;
            // gravityScale is never read: a body only follows its MovePosition target or its
            // velocity. Unity pulls Dynamic bodies down by gravity times gravityScale on each
            // step.
            if (target.HasValue)
            {
                transform.position = new Vector3(target.Value.x, target.Value.y, p.z);
                target = null;
            }
            else if (velocity != Vector2.zero)
            {
                float vx = (constraints & RigidbodyConstraints2D.FreezePositionX) != 0 ? 0f : velocity.x;
                float vy = (constraints & RigidbodyConstraints2D.FreezePositionY) != 0 ? 0f : velocity.y;
                transform.position = new Vector3(p.x + vx * dt, p.y + vy * dt, p.z);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        static int nextId;
        [NonSerialized] internal readonly int id = ++nextId;
        public Vector2 offset;
        public bool isTrigger;

        public Collider2D()
        {
            Physics2D.Hook();
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null)
                        return rb;
                }
                return null;
            }
        }

        /// <summary>Centre, unit axes and half extents in world space (x, y only).</summary>
        internal virtual Physics2D.Shape GetShape()
        {
            Vector3 right = transform.rotation * Vector3.right;
            Vector2 u = new Vector2(right.x, right.y).normalized;
            if (u == Vector2.zero)
                u = new Vector2(1f, 0f);
            return new Physics2D.Shape { collider = this, center = transform.TransformPoint(offset), u = u, v = new Vector2(-u.y, u.x) };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Physics2D.Shape GetShape()
        {
            Physics2D.Shape s = base.GetShape();
            Vector3 scale = transform.lossyScale;
            s.half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) / 2f;
            return s;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Physics2D.Shape GetShape()
        {
            Physics2D.Shape s = base.GetShape();
            Vector3 scale = transform.lossyScale;
            s.radius = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            s.circle = true;
            s.half = new Vector2(s.radius, s.radius);
            return s;
        }
    }

    /// <summary>What a collision message receives: the other collider and its body.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        internal struct Shape
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public Vector2 center, u, v, half;
            public float radius;
            public bool circle;
        }

        sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger;
            public int stamp;
        }

        static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        static readonly Dictionary<long, List<int>> grid = new Dictionary<long, List<int>>();
        static int stamp;
        const float Cell = 4f;

        static Physics2D()
        {
            EngineLoop.FixedStepDone += Step;
        }

        internal static void Hook()
        {
        }

        static List<Shape> ActiveShapes()
        {
            var shapes = new List<Shape>();
            foreach (Collider2D c in EngineLoop.LiveComponents<Collider2D>())
                if (c.enabled && c.gameObject.activeInHierarchy)
                {
                    Shape s = c.GetShape();
                    s.body = c.attachedRigidbody;
                    shapes.Add(s);
                }
            return shapes;
        }

        /// <summary>One physics step: move the bodies, then send enter/stay/exit for pairs where a body takes part.</summary>
        static void Step()
        {
            foreach (Rigidbody2D rb in EngineLoop.LiveComponents<Rigidbody2D>())
                if (rb.gameObject.activeInHierarchy)
                    rb.Simulate(Time.fixedDeltaTime);

            List<Shape> shapes = ActiveShapes();
            grid.Clear();
            for (int i = 0; i < shapes.Count; i++)
                ForCells(shapes[i], key =>
                {
                    if (!grid.TryGetValue(key, out List<int> cell))
                        grid[key] = cell = new List<int>();
                    cell.Add(i);
                });

            stamp++;
            var seen = new HashSet<int>();
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape a = shapes[i];
                // A body here has no type, so any collider on any Rigidbody2D gets enter, stay and
                // exit messages with static colliders and with every other body. In Unity, by
                // default a Kinematic body only makes contacts with Dynamic bodies, not with
                // static colliders or other Kinematic ones.
                if (a.body == null)
                    continue;
                seen.Clear();
                ForCells(a, key =>
                {
                    foreach (int j in grid[key])
                    {
                        Shape b = shapes[j];
                        if (j == i || !seen.Add(j) || b.body == a.body || (b.body != null && b.collider.id < a.collider.id) || !Overlap(a, b))
                            continue;
                        Touch(a.collider, b.collider);
                    }
                });
            }

            foreach (Contact c in new List<Contact>(contacts.Values))
            {
                if (c.stamp == stamp)
                    continue;
                contacts.Remove(Key(c.a, c.b));
                Send(c, "Exit");
            }
        }

        static long Key(Collider2D a, Collider2D b) => a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;

        static void Touch(Collider2D a, Collider2D b)
        {
            long key = Key(a, b);
            bool known = contacts.TryGetValue(key, out Contact c);
            if (!known)
                contacts[key] = c = new Contact { a = a, b = b, trigger = a.isTrigger || b.isTrigger };
            c.stamp = stamp;
            Send(c, known ? "Stay" : "Enter");
        }

        static void Send(Contact c, string phase)
        {
            SendTo(c.a, c.b, c.trigger, phase);
            SendTo(c.b, c.a, c.trigger, phase);
        }

        /// <summary>Sends the message to the collider's object and to its body's object, as Unity does.</summary>
        static void SendTo(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (self.gameObject == null)
                return;
            object arg = trigger ? (object)other : new Collision2D { collider = other, rigidbody = other.attachedRigidbody };
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            self.gameObject.SendMessageToBehaviours(message, arg);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject)
                rb.gameObject.SendMessageToBehaviours(message, arg);
        }

        static void ForCells(Shape s, Action<long> action)
        {
            Vector2 ext = new Vector2(Math.Abs(s.u.x) * s.half.x + Math.Abs(s.v.x) * s.half.y, Math.Abs(s.u.y) * s.half.x + Math.Abs(s.v.y) * s.half.y);
            int x0 = (int)Math.Floor((s.center.x - ext.x) / Cell), x1 = (int)Math.Floor((s.center.x + ext.x) / Cell);
            int y0 = (int)Math.Floor((s.center.y - ext.y) / Cell), y1 = (int)Math.Floor((s.center.y + ext.y) / Cell);
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                    action(((long)x << 32) | (uint)y);
        }

        /// <summary>The point in box-local coordinates.</summary>
        static Vector2 Local(Shape s, Vector2 p) => new Vector2(Vector2.Dot(p - s.center, s.u), Vector2.Dot(p - s.center, s.v));

        static bool Overlap(Shape a, Shape b)
        {
            if (a.circle && b.circle)
                return (a.center - b.center).sqrMagnitude < (a.radius + b.radius) * (a.radius + b.radius);
            if (a.circle || b.circle)
            {
                Shape circle = a.circle ? a : b, box = a.circle ? b : a;
                Vector2 p = Local(box, circle.center);
                Vector2 q = new Vector2(Mathf.Clamp(p.x, -box.half.x, box.half.x), Mathf.Clamp(p.y, -box.half.y, box.half.y));
                return (p - q).sqrMagnitude < circle.radius * circle.radius;
            }
            Vector2 d = b.center - a.center;
            foreach (Vector2 axis in new[] { a.u, a.v, b.u, b.v })
            {
                float ra = a.half.x * Math.Abs(Vector2.Dot(a.u, axis)) + a.half.y * Math.Abs(Vector2.Dot(a.v, axis));
                float rb = b.half.x * Math.Abs(Vector2.Dot(b.u, axis)) + b.half.y * Math.Abs(Vector2.Dot(b.v, axis));
                if (Math.Abs(Vector2.Dot(d, axis)) >= ra + rb)
                    return false;
            }
            return true;
        }

        /// <summary>Distance along the unit direction at which the ray enters the shape (0 when it starts inside), or -1.</summary>
        static float Cast(Shape s, Vector2 origin, Vector2 dir)
        {
            if (s.circle)
            {
                Vector2 m = origin - s.center;
                float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - s.radius * s.radius;
                if (c <= 0f)
                    return 0f;
                float disc = b * b - c;
                if (disc < 0f || b > 0f)
                    return -1f;
                return -b - (float)Math.Sqrt(disc);
            }
            Vector2 o = Local(s, origin), d = new Vector2(Vector2.Dot(dir, s.u), Vector2.Dot(dir, s.v));
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, h = i == 0 ? s.half.x : s.half.y;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(oi) > h)
                        return -1f;
                    continue;
                }
                float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax)
                    return -1f;
            }
            return tMin;
        }

        /// <summary>The first collider on the layers of layerMask along the ray; a zero direction tests the origin point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// <summary>Every collider on the layers of layerMask along the ray, nearest first. A negative distance is
        /// unlimited; a zero direction tests the origin point.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            float max = distance < 0f ? float.PositiveInfinity : distance;
            var hits = new List<RaycastHit2D>();
            foreach (Shape s in ActiveShapes())
            {
                if ((layerMask & (1 << s.collider.gameObject.layer)) == 0)
                    continue;
                float t = dir == Vector2.zero ? (Cast(s, origin, new Vector2(1f, 0f)) == 0f ? 0f : -1f) : Cast(s, origin, dir);
                if (t >= 0f && t <= max)
                    hits.Add(new RaycastHit2D { collider = s.collider, point = origin + dir * t, distance = t });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }
    }
}
