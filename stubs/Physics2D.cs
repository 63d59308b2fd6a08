// Stand-in for the engine's 2D physics, plain: bodies under gravity that land on solid boxes, with
// ground friction; forces; trigger enter, stay and exit; ray and box casts against boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1, gravityScale = 1;

        public Vector2 position { get { return transform.position; } set { transform.position = value; } }
        public void AddForce(Vector2 force) => velocity += force / mass * Time.deltaTime;
        public void AddForceAtPosition(Vector2 force, Vector2 position) => AddForce(force);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.one);

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                Rigidbody2D body = null;
                for (var t = transform; t && !body; t = t.parent)
                    body = t.GetComponent<Rigidbody2D>();
                return body;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1), offset;
        public override Bounds bounds => new Bounds(transform.position + (Vector3)offset, size);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public struct LayerMask
    {
        /// <summary>The project's layer names, by index, as the project settings give them.</summary>
        public static string[] names = { "Default" };
        public int value;
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics2D
    {
        private static readonly Vector2 gravity = new Vector2(0, -9.81f);
        private const float friction = 0.4f;
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, Vector2.zero, direction, distance, layerMask);

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, size / 2, direction, distance, layerMask);

        /// <summary>The nearest box on the mask's layers that the segment meets, each box grown by half the cast's size.</summary>
        private static RaycastHit2D Cast(Vector2 origin, Vector2 half, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (var c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                var b = c.bounds;
                float enter = 0, exit = distance;
                if (Slab(origin.x, direction.x, b.center.x, b.size.x / 2 + half.x, ref enter, ref exit)
                    && Slab(origin.y, direction.y, b.center.y, b.size.y / 2 + half.y, ref enter, ref exit) && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = c;
                }
            }
            return hit;
        }

        private static bool Slab(float origin, float direction, float center, float half, ref float enter, ref float exit)
        {
            if (direction == 0) return Math.Abs(origin - center) <= half;
            float t1 = (center - half - origin) / direction, t2 = (center + half - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        private static List<Collider2D> Colliders() => Engine.objects.Where(o => o && o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        private static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        /// <summary>Moves the bodies one step, lands them on solid boxes, then sends the trigger messages.</summary>
        internal static void Step()
        {
            var colliders = Colliders();
            var ground = colliders.Where(c => !c.isTrigger && !c.attachedRigidbody).ToList();
            foreach (var rb in Engine.objects.Where(o => o && o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(rb => rb).ToList())
            {
                var solids = colliders.Where(c => !c.isTrigger && c.gameObject == rb.gameObject).ToList();
                var bottoms = solids.Select(c => c.bounds.min.y).ToList();
                rb.velocity += gravity * rb.gravityScale * Time.deltaTime;
                rb.position += rb.velocity * Time.deltaTime;
                for (int i = 0; i < solids.Count; i++)
                    foreach (var g in ground)
                    {
                        var b = solids[i].bounds;
                        if (rb.velocity.y <= 0 && bottoms[i] >= g.bounds.max.y - 1e-3f && Overlap(b, g.bounds))
                        {
                            rb.position += new Vector2(0, g.bounds.max.y - b.min.y);
                            float slowed = Math.Max(0, Math.Abs(rb.velocity.x) + friction * gravity.y * Time.deltaTime);
                            rb.velocity = new Vector2(Math.Sign(rb.velocity.x) * slowed, 0);
                        }
                    }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToList();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (bodies[i] || bodies[j]) && bodies[i] != bodies[j] && Overlap(a.bounds, b.bounds))
                        now.Add((a, b));
                }
            foreach (var (a, b) in now)
                Tell(a, b, touching.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList())
                Tell(a, b, "OnTriggerExit2D");
            touching = now;
        }

        private static void Tell(Collider2D a, Collider2D b, string message)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                if (self && self.gameObject.activeInHierarchy)
                    foreach (var m in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                        Engine.Send(m, message, other);
        }
    }
}
