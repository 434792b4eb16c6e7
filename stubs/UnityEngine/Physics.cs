// Stand-in for Unity's physics: colliders as axis-aligned boxes, ray and line casts against them,
// and trigger enter and exit messages. No bodies, forces or collisions.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// A fixed unit box at the position, while in Unity a collider's bounds enclose its real
        /// shape in world space.
        /// </summary>
        public virtual Bounds bounds => new(transform.position, Vector3.one);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// Rotation and the parents' scale are ignored here, unlike Unity, whose bounds enclose the
        /// rotated box at its world scale.
        /// </summary>
        public override Bounds bounds => new(transform.TransformPoint(center), Vector3.Scale(size, transform.localScale));
    }

    /// <summary>A standing person's box: 1 m wide, 2 m tall, from the feet up.</summary>
    public class CharacterController : Collider
    {
        /// <summary>
        /// The box is fixed here, unlike Unity, where it follows the controller's height, radius
        /// and center.
        /// </summary>
        public override Bounds bounds => new(transform.position + Vector3.up, new Vector3(1, 2, 1));
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly HashSet<(Collider, Collider)> touching = new();

        static IEnumerable<Collider> Active() => Engine.Components<Collider>().Where(c => c.enabled && !c.destroyed);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Cast(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) =>
            Cast(start, (end - start).normalized, Vector3.Distance(start, end), layerMask, out _);

        static bool Cast(Vector3 origin, Vector3 dir, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            float best = maxDistance;
            foreach (var c in Active().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                var b = c.bounds;
                if (b.Contains(origin) || !Enter(b, origin, dir, out float d) || d > best) continue;
                best = d;
                hit = new RaycastHit { collider = c, distance = d, point = origin + dir * d };
            }
            return hit.collider != null;
        }

        // Slab test: the distance at which the ray enters the box.
        static bool Enter(Bounds b, Vector3 o, Vector3 d, out float t)
        {
            float near = 0, far = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { b.min.x, b.min.y, b.min.z }, maxs = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = System.Math.Max(near, System.Math.Min(t1, t2));
                far = System.Math.Min(far, System.Math.Max(t1, t2));
            }
            t = near;
            return near <= far;
        }

        /// <summary>Trigger messages, as Unity sends them when a character controller touches a trigger.</summary>
        internal static void Step()
        {
            // No OnTriggerStay is sent, unlike Unity, which sends it each physics step while a
            // pair overlaps.
            var all = Active().ToList();
            var now = new HashSet<(Collider, Collider)>(
                from t in all where t.isTrigger
                from o in all
                where o.gameObject != t.gameObject && (o is CharacterController || t is CharacterController) && t.bounds.Intersects(o.bounds)
                select (t, o));
            foreach (var (t, o) in now.Except(touching).ToList()) Pair(t, o, "OnTriggerEnter");
            foreach (var (t, o) in touching.Except(now).ToList()) Pair(t, o, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Pair(Collider t, Collider o, string message)
        {
            foreach (var (to, other) in new[] { (t, o), (o, t) })
                if (!to.destroyed) to.gameObject.SendMessage(message, other);
        }
    }
}
