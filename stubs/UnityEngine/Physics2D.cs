// Engine stand-in: the engine's plain 2D physics (bodies, axis-aligned box and circle colliders, contacts, raycasts, layers).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f, drag, mass = 1f;
        public bool isKinematic;
        [field: System.NonSerialized] public Vector2 velocity { get; set; }
        /// <summary>Degrees per second about z.</summary>
        [field: System.NonSerialized] public float angularVelocity { get; set; }
        [System.NonSerialized] Vector2 _force;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass; else _force += force;
        }

        /// <summary>An impulse, as every caller asks: uses the mass as inertia; the torque turns radians into degrees.</summary>
        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (!isKinematic) angularVelocity += torque / mass * Mathf.Rad2Deg;
        }

        internal void Integrate(float dt)
        {
            if (!isKinematic) velocity = (velocity + (Physics2D.gravity * gravityScale + _force / mass) * dt) * (1f / (1f + dt * drag));
            _force = Vector2.zero;
            if (velocity.sqrMagnitude > 0f) transform.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f) transform.Rotate(new Vector3(0f, 0f, angularVelocity * dt), Space.World);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public class Collision2D
    {
        /// <summary>The other collider of the contact.</summary>
        public Collider2D collider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        static readonly string[] _names = { "Default", "Wall", "SpecialWall", "Ground", "Obstacle", "NeutralObstacle", "WallTop" };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(_names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class Physics2D
    {
        const float Touch = 0.01f;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>A collider's world shape: centre, half extents, and radius (0 for a box).</summary>
        struct Shape
        {
            public Collider2D C;
            public Rigidbody2D Body;
            public Vector2 P, H;
            public float R;
            public bool Dynamic => Body != null && !Body.isKinematic;
        }

        /// <summary>A touching pair, kept across steps for Enter, Stay and Exit.</summary>
        class Contact
        {
            public Collider2D A, B;
            public bool Trigger;
            public Vector2 Point;
        }

        static Dictionary<(int, int), Contact> _contacts = new Dictionary<(int, int), Contact>();

        static Shape ShapeOf(Collider2D c)
        {
            var t = c.transform;
            Vector3 s = t.lossyScale;
            var s2 = new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
            var shape = new Shape { C = c, P = (Vector2)t.position };
            if (c is CircleCollider2D circle)
            {
                shape.R = circle.radius * Mathf.Max(s2.x, s2.y);
                shape.H = new Vector2(shape.R, shape.R);
            }
            else if (c is BoxCollider2D box) shape.H = new Vector2(box.size.x * s2.x / 2f, box.size.y * s2.y / 2f);
            return shape;
        }

        /// <summary>Whether a and b overlap or touch within 0.01; px and py are the box overlaps on each axis.</summary>
        static bool Touching(Shape a, Shape b, out float px, out float py)
        {
            px = a.H.x + b.H.x - Mathf.Abs(b.P.x - a.P.x);
            py = a.H.y + b.H.y - Mathf.Abs(b.P.y - a.P.y);
            if (px < -Touch || py < -Touch) return false;
            if (a.R > 0f && b.R > 0f) return (a.P - b.P).magnitude <= a.R + b.R + Touch;
            if (a.R <= 0f && b.R <= 0f) return true;
            Shape c = a.R > 0f ? a : b, box = a.R > 0f ? b : a;
            var q = new Vector2(Mathf.Clamp(c.P.x, box.P.x - box.H.x, box.P.x + box.H.x), Mathf.Clamp(c.P.y, box.P.y - box.H.y, box.P.y + box.H.y));
            return (c.P - q).magnitude <= c.R + Touch;
        }

        /// <summary>Runs one physics step: moves the bodies, finds the contacts, resolves the solid ones, then sends the messages.</summary>
        internal static void Step(float dt)
        {
            if (dt <= 0f) return;
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>()) if (body != null) body.Integrate(dt);

            var shapes = new List<Shape>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled) continue;
                var s = ShapeOf(c);
                s.Body = c.GetComponentInParent<Rigidbody2D>();
                shapes.Add(s);
            }

            var current = new Dictionary<(int, int), Contact>();
            var messages = new List<(Contact, string)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    Shape a = shapes[i], b = shapes[j];
                    if (a.Body == null && b.Body == null || a.Body != null && ReferenceEquals(a.Body, b.Body)) continue;
                    bool trigger = a.C.isTrigger || b.C.isTrigger;
                    if (!trigger && !a.Dynamic && !b.Dynamic) continue;
                    if (!Touching(a, b, out float px, out float py)) continue;
                    var key = a.C._id < b.C._id ? (a.C._id, b.C._id) : (b.C._id, a.C._id);
                    var contact = new Contact { A = a.C, B = b.C, Trigger = trigger };
                    if (!trigger) contact.Point = Resolve(shapes, i, j, px, py);
                    current[key] = contact;
                    messages.Add((contact, _contacts.ContainsKey(key) ? "Stay" : "Enter"));
                }
            // A pair that stopped touching, or whose collider was disabled or deactivated, exits; a destroyed one just goes.
            foreach (var kv in _contacts)
                if (!current.ContainsKey(kv.Key) && kv.Value.A != null && kv.Value.B != null) messages.Add((kv.Value, "Exit"));
            _contacts = current;

            foreach (var (contact, phase) in messages)
            {
                Send(contact.A, contact.B, contact, phase);
                Send(contact.B, contact.A, contact, phase);
            }
        }

        /// <summary>Pushes the dynamic side(s) out along the shallower axis, stops their motion into the other,
        /// and gives the contact point on the touching edge.</summary>
        static Vector2 Resolve(List<Shape> shapes, int i, int j, float px, float py)
        {
            Shape a = shapes[i], b = shapes[j];
            bool xAxis = px <= py;
            // n points from b to a along the axis.
            float n = xAxis ? Mathf.Sign(a.P.x - b.P.x) : Mathf.Sign(a.P.y - b.P.y);
            float depth = Mathf.Max(0f, xAxis ? px : py);
            float share = a.Dynamic && b.Dynamic ? 0.5f : 1f;
            if (a.Dynamic) Push(shapes, a.Body, xAxis, n, depth * share);
            if (b.Dynamic) Push(shapes, b.Body, xAxis, -n, depth * share);
            a = shapes[i];
            b = shapes[j];
            if (xAxis)
            {
                float x = (b.P.x + n * b.H.x + a.P.x - n * a.H.x) / 2f;
                return new Vector2(x, (Mathf.Max(a.P.y - a.H.y, b.P.y - b.H.y) + Mathf.Min(a.P.y + a.H.y, b.P.y + b.H.y)) / 2f);
            }
            float y = (b.P.y + n * b.H.y + a.P.y - n * a.H.y) / 2f;
            return new Vector2((Mathf.Max(a.P.x - a.H.x, b.P.x - b.H.x) + Mathf.Min(a.P.x + a.H.x, b.P.x + b.H.x)) / 2f, y);
        }

        /// <summary>Moves a body by d and zeroes its velocity into the other collider (against the normal n along d's axis).</summary>
        static void Push(List<Shape> shapes, Rigidbody2D body, bool xAxis, float n, float depth)
        {
            var v = body.velocity;
            if (xAxis && v.x * n < 0f) body.velocity = new Vector2(0f, v.y);
            if (!xAxis && v.y * n < 0f) body.velocity = new Vector2(v.x, 0f);
            if (depth <= 0f) return;
            var d = xAxis ? new Vector2(n * depth, 0f) : new Vector2(0f, n * depth);
            body.transform.position += (Vector3)d;
            for (int k = 0; k < shapes.Count; k++)
                if (ReferenceEquals(shapes[k].Body, body)) { var s = shapes[k]; s.P += d; shapes[k] = s; }
        }

        /// <summary>Enter and Stay skip a collider that an earlier message of this step switched off.</summary>
        static void Send(Collider2D self, Collider2D other, Contact contact, string phase)
        {
            if (self == null || other == null || phase != "Exit" && !(self.isActiveAndEnabled && other.isActiveAndEnabled)) return;
            if (contact.Trigger) Engine.Send(self.gameObject, "OnTrigger" + phase + "2D", other);
            else Engine.Send(self.gameObject, "OnCollision" + phase + "2D",
                new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { point = contact.Point } } });
        }

        /// <summary>The nearest collider on a layer of the mask along the ray, triggers included; a ray that
        /// starts inside a collider hits it at distance 0. The collider is null when nothing is hit.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var d = direction.normalized;
            var best = new RaycastHit2D();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var s = ShapeOf(c);
                if (!RayHit(s, origin, d, distance, out float t) || best.collider != null && t >= best.distance) continue;
                best = new RaycastHit2D { collider = c, distance = t };
            }
            return best;
        }

        static bool RayHit(Shape s, Vector2 o, Vector2 d, float max, out float t)
        {
            t = 0f;
            if (s.R > 0f)
            {
                var m = o - s.P;
                float b = Vector2.Dot(m, d), c = m.sqrMagnitude - s.R * s.R;
                if (c <= 0f) return true;
                float disc = b * b - c;
                if (b > 0f || disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                return t <= max;
            }
            float t1 = max;
            return Slab(o.x, d.x, s.P.x - s.H.x, s.P.x + s.H.x, ref t, ref t1) && Slab(o.y, d.y, s.P.y - s.H.y, s.P.y + s.H.y, ref t, ref t1);
        }

        static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Mathf.Abs(d) < 1e-9f) return o >= lo && o <= hi;
            float a = (lo - o) / d, b = (hi - o) / d;
            if (a > b) (a, b) = (b, a);
            t0 = Mathf.Max(t0, a);
            t1 = Mathf.Min(t1, b);
            return t0 <= t1;
        }
    }
}
