// Stand-in for the engine (UnityEngine): colliders as axis-aligned boxes, ray and line casts, and
// the character controller's moves, as the project's scripts use them. No rigid body simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>World-space bounds; the shape ignores rotation.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() != null) return t.GetComponent<Rigidbody>();
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// These bounds take no account of the transform's scale or rotation. Unity's BoxCollider
        /// bounds follow both, so a scaled or turned box covers a different region here.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.position + center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds { get { return new Bounds(transform.position + center, Vector3.one * radius * 2); } }
    }

    public class CharacterController : Collider
    {
        public float height = 2;
        public float radius = 0.5f;
        public Vector3 center;
        public bool detectCollisions = true;
        [NonSerialized] public bool isGrounded;
        [NonSerialized] public Vector3 velocity;

        public override Bounds bounds
        {
            get { return new Bounds(transform.position + center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2)); }
        }

        /// <summary>
        /// Moves by motion: along x, then along z, each dropped where something blocks it
        /// (reported through OnControllerColliderHit), so a slanted move slides along a wall; then
        /// down or up; the bottom stops on the top of a collider under it. Triggers entered get
        /// OnTriggerEnter on both objects.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Transform t = transform;
            Vector3 start = t.position;
            Bounds before = bounds;
            var hits = new List<Collider>();
            foreach (Vector3 step in new[] { new Vector3(motion.x, 0, 0), new Vector3(0, 0, motion.z) })
            {
                Vector3 from = t.position;
                t.position = from + step;
                foreach (Collider c in Physics.Solids(this))
                {
                    Bounds b = c.bounds, me = bounds;
                    if (!me.Intersects(b)) continue;
                    // The step height is fixed at 0.3 here. Unity reads it from the controller's
                    // stepOffset, whose default is 0.3, so a script that changes stepOffset sees
                    // no effect in this stub.
                    if (b.max.y <= me.min.y + 0.3f)
                    {
                        t.position += Vector3.up * (b.max.y - me.min.y);
                        continue;
                    }
                    t.position = new Vector3(from.x, t.position.y, from.z);
                    if (!hits.Contains(c)) hits.Add(c);
                }
            }
            float bottom = bounds.min.y;
            t.position += Vector3.up * motion.y;
            isGrounded = false;
            if (motion.y <= 0)
            {
                float ground = float.NegativeInfinity;
                Bounds me = bounds;
                foreach (Collider c in Physics.Solids(this))
                {
                    Bounds b = c.bounds;
                    if (me.min.x < b.max.x && me.max.x > b.min.x && me.min.z < b.max.z && me.max.z > b.min.z
                        && b.max.y <= bottom + 1e-4f && b.max.y >= me.min.y - 1e-4f && b.max.y > ground)
                        ground = b.max.y;
                }
                if (!float.IsNegativeInfinity(ground))
                {
                    t.position += Vector3.up * (ground - me.min.y);
                    isGrounded = true;
                }
            }
            // Hits are reported during the move, while velocity is still the last move's.
            foreach (Collider c in hits)
                SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = c, moveDirection = motion.normalized }, SendMessageOptions.DontRequireReceiver);
            velocity = Time.deltaTime > 0 ? (t.position - start) / Time.deltaTime : Vector3.zero;
            foreach (Collider c in Physics.All())
                if (c.isTrigger && c != this && bounds.Intersects(c.bounds) && !before.Intersects(c.bounds))
                {
                    SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
                    c.SendMessage("OnTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
                }
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 moveDirection;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        internal static readonly HashSet<Tuple<Collider, Collider>> ignored = new HashSet<Tuple<Collider, Collider>>();

        public static void IgnoreCollision(Collider a, Collider b) { IgnoreCollision(a, b, true); }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore) ignored.Add(Tuple.Create(a, b));
            else
            {
                ignored.Remove(Tuple.Create(a, b));
                ignored.Remove(Tuple.Create(b, a));
            }
        }

        static bool Ignored(Collider a, Collider b) { return ignored.Contains(Tuple.Create(a, b)) || ignored.Contains(Tuple.Create(b, a)); }

        internal static IEnumerable<Collider> All()
        {
            foreach (GameObject go in Scene.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is Collider && ((Collider)c).enabled) yield return (Collider)c;
        }

        /// <summary>What a controller's move collides with.</summary>
        internal static IEnumerable<Collider> Solids(CharacterController mover)
        {
            foreach (Collider c in All())
            {
                var other = c as CharacterController;
                if (c != mover && !c.isTrigger && (other == null || other.detectCollisions) && !Ignored(c, mover)) yield return c;
            }
        }


        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { return Raycast(origin, direction, out hit, distance, DefaultRaycastLayers); }

        /// <summary>
        /// The nearest enabled, non-trigger collider of an active object in the mask, skipping
        /// colliders that hold the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
        {
            hit = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = distance;
            foreach (Collider c in All())
            {
                // Triggers are always skipped here. Unity's Raycast hits trigger colliders by
                // default, as governed by Physics.queriesHitTriggers.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // Each collider is tested as its axis-aligned bounds box, so a sphere or
                // controller is hit like a box. Unity tests the real sphere or capsule shape, and
                // its RaycastHit also carries a normal, which this one lacks.
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float near = 0, far = best;
                Vector3 lo = b.min, hi = b.max;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(d[i]) < 1e-8f)
                    {
                        miss = origin[i] < lo[i] || origin[i] > hi[i];
                        continue;
                    }
                    float t1 = (lo[i] - origin[i]) / d[i], t2 = (hi[i] - origin[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                if (miss || near > best || (hit.collider != null && near >= hit.distance)) continue;
                hit = new RaycastHit { collider = c, distance = near, point = origin + d * near };
                best = near;
            }
            return hit.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end) { RaycastHit hit; return Linecast(start, end, out hit, DefaultRaycastLayers); }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask)
        {
            return Raycast(start, end - start, out hit, Vector3.Distance(start, end), layerMask);
        }
    }
}
