// Stands in for Unity's 2D physics (Box2D in Unity): bodies move by velocity under gravity, circle contacts send
// OnTriggerEnter2D / OnCollisionEnter2D once when they begin, CircleCastAll samples the swept circle. No solver.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool autoSimulation { get; set; } = true;

        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        // Called by Engine at each fixed step.
        internal static void AutoSimulate(float dt) { if (autoSimulation) Simulate(dt); }

        internal static void Reset()
        {
            touching.Clear();
            gravity = new Vector2(0f, -9.81f);
            autoSimulation = true;
        }

        public static bool Simulate(float step)
        {
            if (step <= 0f) return false;
            foreach (var body in Engine.FindLive<Rigidbody2D>())
            {
                if (!body.isKinematic)
                    body.velocity += (gravity * body.gravityScale + body.force * (1f / body.mass)) * step;
                body.force = Vector2.zero;
                body.position += body.velocity * step;
                if (body.angularVelocity != 0f) body.rotation += body.angularVelocity * step;
            }
            Contacts();
            return true;
        }

        static void Contacts()
        {
            var all = Engine.FindLive<Collider2D>().ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var begun = new List<(Collider2D a, Collider2D b)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (a.attachedRigidbody == b.attachedRigidbody) continue; // same body, or no body at all
                    CircleCollider2D c = a as CircleCollider2D ?? b as CircleCollider2D;
                    if (c == null || !Touches(c.Center, c.WorldRadius, c == a ? b : a)) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b)) && !touching.Contains((b, a))) begun.Add((a, b));
                }
            touching = now;
            foreach (var (a, b) in begun)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter2D", b);
                    Send(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter2D", new Collision2D(b, a));
                    Send(b, "OnCollisionEnter2D", new Collision2D(a, b));
                }
            }
        }

        // Unity sends contact messages to the collider's object and to its rigidbody's object.
        static void Send(Collider2D to, string message, object arg)
        {
            Engine.Send(to.gameObject, message, arg);
            Rigidbody2D body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) Engine.Send(body.gameObject, message, arg);
        }

        static bool Touches(Vector2 p, float r, Collider2D other)
        {
            if (other is CircleCollider2D c) return (p - c.Center).magnitude <= r + c.WorldRadius;
            if (other is BoxCollider2D box)
            {
                Vector2 h = box.HalfSize, d = p - box.Center;
                return (d - new Vector2(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y))).magnitude <= r;
            }
            return false;
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            direction = direction.normalized;
            float step = Mathf.Max(radius * 0.5f, 0.001f);
            var hits = new List<RaycastHit2D>();
            foreach (var c in Engine.FindLive<Collider2D>())
                for (float s = 0f; ; s += step)
                {
                    float d = Mathf.Min(s, distance);
                    Vector2 p = origin + direction * d;
                    if (Touches(p, radius, c)) { hits.Add(new RaycastHit2D { collider = c, point = p, distance = d }); break; }
                    if (d >= distance) break;
                }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public Transform transform => collider.transform;
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        internal Vector2 force;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation
        {
            get => transform.rotation.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }
        public Vector2 worldCenterOfMass => position;
        public void AddForce(Vector2 f) => force += f;
        public void AddForceAtPosition(Vector2 f, Vector2 position) => force += f; // no torque without a solver
        public void WakeUp() { }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        // World scale along x and y (rotation is ignored: shapes stay axis aligned).
        internal Vector2 Scale
        {
            get
            {
                Vector2 s = Vector2.one;
                for (Transform t = transform; t != null; t = t.parent) { s.x *= t.localScale.x; s.y *= t.localScale.y; }
                return new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }
        internal Vector2 Center { get { Vector2 s = Scale; return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y); } }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { Vector2 s = Scale; return radius * Mathf.Max(s.x, s.y); } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal Vector2 HalfSize { get { Vector2 s = Scale; return new Vector2(size.x * s.x, size.y * s.y) * 0.5f; } }
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D other, Collider2D self) { collider = other; relativeVelocity = Velocity(other) - Velocity(self); }
        static Vector2 Velocity(Collider2D c) { var b = c.attachedRigidbody; return b != null ? b.velocity : Vector2.zero; }
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public Vector2 relativeVelocity { get; }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        public JointAngleLimits2D limits { get; set; }
        public JointMotor2D motor { get; set; }
        public bool useLimits { get; set; }
        public bool useMotor { get; set; }
    }

    public struct JointAngleLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }
}
