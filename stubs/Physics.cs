// Stand-in for the engine's 2D physics (UnityEngine): rigidbodies moved by force and torque, and colliders
// that overlap as circles and send the enter and exit messages. There is no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>Degrees per second.</summary>
        public float angularVelocity;
        public float mass = 1;
        public float drag;
        public float angularDrag;

        Vector2 force;
        float torque;

        public void AddForce(Vector2 f)
        {
            force += f;
        }

        public void AddTorque(float t)
        {
            torque += t;
        }

        internal void Step(float dt)
        {
            // No gravity enters the velocity, unlike Unity, where a Rigidbody2D falls by default
            // with gravityScale 1.
            velocity = (velocity + force * (dt / mass)) * (1 / (1 + drag * dt));
            angularVelocity = (angularVelocity + torque * dt / mass) / (1 + angularDrag * dt);
            force = Vector2.zero;
            torque = 0;
            transform.position += (Vector3)(velocity * dt);
            transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z + angularVelocity * dt);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>The circle the collider is taken as, in its object's own units.</summary>
        internal abstract float Radius { get; }

        internal virtual Vector2 Offset => Vector2.zero;

        internal Rigidbody2D Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
                    if (rb)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float Radius => radius;
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
        internal override float Radius => points.Select(p => p.magnitude).DefaultIfEmpty(0).Max();
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2 offset;
        public Vector2[] points = new Vector2[0];
        internal override float Radius => points.Select(p => p.magnitude).DefaultIfEmpty(0).Max();
        internal override Vector2 Offset => offset;
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    internal static class Physics2D
    {
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Step(float dt)
        {
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
            {
                rb.Step(dt);
            }
            Collider2D[] colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.Body, rb = b.Body;
                    if ((ra || rb) && ra != rb && Overlap(a, b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                bool trigger = a.isTrigger || b.isTrigger;
                Send(a, b, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger);
                Send(b, a, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger);
            }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList())
            {
                // Pairs that part without a trigger get no message here, while Unity sends
                // OnCollisionExit2D to both.
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, b, "OnTriggerExit2D", true);
                    Send(b, a, "OnTriggerExit2D", true);
                }
            }
            touching = now;
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            float distance = ((Vector2)(a.transform.position - b.transform.position) + a.Offset - b.Offset).magnitude;
            return distance < a.Radius * Scale(a) + b.Radius * Scale(b);
        }

        static float Scale(Collider2D c)
        {
            Vector3 s = c.transform.lossyScale;
            return System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.y));
        }

        static void Send(Collider2D to, Collider2D other, string message, bool trigger)
        {
            object arg = trigger ? other : new Collision2D { gameObject = other.gameObject };
            foreach (MonoBehaviour script in to.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (script && script.enabled && to.gameObject.activeInHierarchy)
                {
                    Engine.Call(script, message, arg);
                }
            }
        }
    }
}
