// Stand-in for Unity's 2D physics, plain: axis-aligned boxes, rays and casts against them, bodies moved by
// gravity and forces and stopped by the static boxes (those with no Rigidbody2D), trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 size = new Vector2(1, 1), offset;

        /// <summary>
        /// Every collider, BoxCollider2D included, is an axis-aligned box from size, offset and
        /// lossyScale that ignores rotation; Unity's colliders keep their own shape and turn with
        /// the transform.
        /// </summary>
        internal (Vector2 min, Vector2 max) Box(float grow = 0)
        {
            Vector3 s = transform.lossyScale;
            Vector2 c = (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
            var h = new Vector2(Math.Abs(size.x * s.x) / 2 + grow, Math.Abs(size.y * s.y) / 2 + grow);
            return (c - h, c + h);
        }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Vector2 relativeVelocity;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public Transform transform => collider?.transform;
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1, gravityScale = 1, angularVelocity;
        internal Vector2 force;

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Force)
                force += f;
            else
                velocity += f / mass;
        }
        public void AddRelativeForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) => AddForce(transform.rotation * f, mode);
        /// <summary>
        /// The position is ignored, so no torque results; Unity's AddForceAtPosition also turns the
        /// body when the point is off its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector2 f, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(f, mode);
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(), overlapping = new HashSet<(Collider2D, Collider2D)>();
        const float Skin = 1e-4f;

        internal static void Reset()
        {
            touching.Clear();
            overlapping.Clear();
        }

        static List<Collider2D> Colliders(int mask = -1) => Engine.objects.Where(o => o.activeInHierarchy && (mask & 1 << o.layer) != 0)
            .SelectMany(o => o.GetComponents<Collider2D>()).Where(c => c.enabled && !c.destroyed).ToList();

        static bool Cast(Collider2D c, Vector2 o, Vector2 d, float distance, float grow, out RaycastHit2D hit)
        {
            var (min, max) = c.Box(grow);
            float near = 0, far = distance;
            Vector2 normal = -d;
            hit = default;
            for (int a = 0; a < 2; a++)
            {
                if (Math.Abs(d[a]) < 1e-7f)
                {
                    if (o[a] < min[a] || o[a] > max[a])
                        return false;
                    continue;
                }
                float t1 = (min[a] - o[a]) / d[a], t2 = (max[a] - o[a]) / d[a];
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = a == 0 ? new Vector2(-Math.Sign(d.x), 0) : new Vector2(0, -Math.Sign(d.y));
                }
                far = Math.Min(far, t2);
                if (near > far)
                    return false;
            }
            hit = new RaycastHit2D { collider = c, distance = near, point = o + d * near, normal = normal };
            return true;
        }

        static RaycastHit2D[] Hits(Vector2 origin, Vector2 direction, float distance, int mask, float grow)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(mask))
                if (Cast(c, origin, direction.normalized, distance, grow, out var hit))
                    hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Hits(origin, direction, distance, layerMask, 0).FirstOrDefault();
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) => Hits(origin, direction, distance, layerMask, 0);
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask) => Raycast(start, end - start, (end - start).magnitude, layerMask);
        /// <summary>
        /// The box is grown by radius on both axes, so this sweeps a square; Unity sweeps a circle.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) => Hits(origin, direction, distance, layerMask, radius).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Colliders().Where(c =>
        {
            var (min, max) = c.Box();
            return (new Vector2(Math.Clamp(point.x, min.x, max.x), Math.Clamp(point.y, min.y, max.y)) - point).magnitude <= radius;
        }).ToArray();

        static bool Overlap(Collider2D a, Collider2D b)
        {
            var (amin, amax) = a.Box();
            var (bmin, bmax) = b.Box();
            return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y;
        }

        internal static void Step(float dt)
        {
            var contacts = new Dictionary<(Collider2D, Collider2D), Vector2>();
            var walls = Colliders().Where(c => !c.isTrigger && c.GetComponent<Rigidbody2D>() == null).ToList();
            foreach (var body in Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null).ToList())
            {
                body.velocity += (gravity * body.gravityScale + body.force / body.mass) * dt;
                body.force = Vector2.zero;
                Vector2 before = body.velocity;
                var solid = body.GetComponents<Collider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
                for (int a = 0; a < 2; a++)
                {
                    float move = body.velocity[a] * dt;
                    (Collider2D, Collider2D) blocked = default;
                    foreach (var mine in solid)
                        foreach (var wall in walls)
                        {
                            var (min, max) = mine.Box();
                            var (wmin, wmax) = wall.Box();
                            int b = 1 - a;
                            if (min[b] >= wmax[b] - Skin || wmin[b] >= max[b] - Skin)
                                continue;
                            float gap = move > 0 ? wmin[a] - max[a] : min[a] - wmax[a];
                            if (gap > -Skin && gap < Math.Abs(move))
                            {
                                move = Math.Max(gap, 0) * Math.Sign(move);
                                blocked = (mine, wall);
                            }
                        }
                    body.transform.position += a == 0 ? new Vector3(move, 0) : new Vector3(0, move);
                    if (blocked.Item1 == null)
                        continue;
                    contacts[blocked] = -before;
                    body.velocity = a == 0 ? new Vector2(0, body.velocity.y) : new Vector2(body.velocity.x, 0);
                }
            }
            foreach (var pair in contacts.Keys.Where(p => !touching.Contains(p)))
            {
                Tell(pair.Item1, "OnCollisionEnter2D", new Collision2D { collider = pair.Item2, relativeVelocity = contacts[pair] });
                Tell(pair.Item2, "OnCollisionEnter2D", new Collision2D { collider = pair.Item1, relativeVelocity = -contacts[pair] });
            }
            // Pairs that stop touching are dropped without a message; Unity also sends
            // OnCollisionStay2D and OnCollisionExit2D.
            touching = new HashSet<(Collider2D, Collider2D)>(contacts.Keys);

            var all = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && Overlap(all[i], all[j])
                        && (all[i].GetComponent<Rigidbody2D>() != null || all[j].GetComponent<Rigidbody2D>() != null))
                        now.Add((all[i], all[j]));
            foreach (var (a, b) in now.Where(p => !overlapping.Contains(p)))
            {
                Tell(a, "OnTriggerEnter2D", b);
                Tell(b, "OnTriggerEnter2D", a);
            }
            foreach (var (a, b) in overlapping.Where(p => !now.Contains(p) && !p.Item1.destroyed && !p.Item2.destroyed))
            {
                Tell(a, "OnTriggerExit2D", b);
                Tell(b, "OnTriggerExit2D", a);
            }
            // OnTriggerStay2D is never sent here, unlike in Unity.
            overlapping = now;
        }

        static void Tell(Collider2D to, string message, object argument)
        {
            foreach (var b in to.GetComponents<MonoBehaviour>())
                Engine.Send(b, message, argument);
        }
    }
}
