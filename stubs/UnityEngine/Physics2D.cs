// Stand-in for the game engine (not the engine itself): axis-aligned box physics with bodies that
// move by their velocity, are pushed out of solid boxes, and report trigger enter and exit.
// Gravity scale, damping, interpolation and friction are only stored.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float linearDamping;
        public float angularDamping;
        public bool freezeRotation;
        public RigidbodyInterpolation2D interpolation;
        /// <summary>
        /// Only stored. Step moves a body by its whole velocity times the step in one jump and
        /// pushes it out afterwards, so Continuous does not stop a fast body from passing through a
        /// thin box as it would in Unity.
        /// </summary>
        public CollisionDetectionMode2D collisionDetectionMode;
        internal HashSet<Collider2D> triggers = new();

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }

    public sealed class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }

        public float friction;
        /// <summary>
        /// Bounciness is only stored as well. PushOut zeroes the velocity into the box, where Unity
        /// would bounce the body back.
        /// </summary>
        public float bounciness;
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;
        public bool useTriggers;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

        internal abstract void GetBox(out Vector2 min, out Vector2 max);

        /// <summary>Sweeps this box along the direction and returns the colliders it meets.</summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance, bool ignoreSiblingColliders)
        {
            GetBox(out Vector2 min, out Vector2 max);
            Vector2 move = direction.normalized * distance;
            var sweptMin = new Vector2(Mathf.Min(min.x, min.x + move.x), Mathf.Min(min.y, min.y + move.y));
            var sweptMax = new Vector2(Mathf.Max(max.x, max.x + move.x), Mathf.Max(max.y, max.y + move.y));
            int count = 0;
            foreach (Collider2D other in Physics2D.LiveColliders())
            {
                if (count == results.Length)
                    break;
                // The layer mask and ignoreSiblingColliders are never read, and only the collider
                // of each hit is set. Unity filters by layer and also fills in the point, normal
                // and distance.
                if (other.gameObject != gameObject && (!other.isTrigger || contactFilter.useTriggers) && Physics2D.Overlap(sweptMin, sweptMax, other, out _))
                    results[count++] = new RaycastHit2D { collider = other };
            }
            return count;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            // Rotation is ignored, so the box stays axis-aligned, unlike Unity, where the box
            // turns with the object.
            Vector3 scale = transform.lossyScale;
            Vector3 position = transform.position;
            var center = new Vector2(position.x + offset.x * scale.x, position.y + offset.y * scale.y);
            var half = new Vector2(Mathf.Abs(size.x * scale.x) * 0.5f, Mathf.Abs(size.y * scale.y) * 0.5f);
            min = center - half;
            max = center + half;
        }
    }

    public static class Physics2D
    {
        private const float Skin = 1e-4f;

        /// <summary>Positions are the transforms' own, so there is nothing to sync.</summary>
        public static void SyncTransforms()
        {
        }

        internal static Collider2D[] LiveColliders() =>
            GameObject.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<Collider2D>().Where(c => c.enabled).ToArray();

        /// <summary>The overlap of a box with a collider along each axis, when they overlap.</summary>
        internal static bool Overlap(Vector2 min, Vector2 max, Collider2D other, out Vector2 depth)
        {
            other.GetBox(out Vector2 otherMin, out Vector2 otherMax);
            depth = new Vector2(Mathf.Min(max.x, otherMax.x) - Mathf.Max(min.x, otherMin.x), Mathf.Min(max.y, otherMax.y) - Mathf.Max(min.y, otherMin.y));
            return depth.x > Skin && depth.y > Skin;
        }

        internal static void Step(float deltaTime)
        {
            Collider2D[] colliders = LiveColliders();
            foreach (Rigidbody2D body in GameObject.scene.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Rigidbody2D>()).Where(b => b != null).ToArray())
            {
                if (body.destroyed || !body.gameObject.activeInHierarchy)
                    continue;

                body.position += body.linearVelocity * deltaTime;
                Collider2D own = body.GetComponent<Collider2D>();
                if (own == null || !own.Live)
                    continue;

                // Solid contacts send no OnCollisionEnter2D or OnCollisionExit2D messages here,
                // unlike Unity.
                if (!own.isTrigger)
                {
                    foreach (Collider2D other in colliders)
                    {
                        if (other.gameObject != body.gameObject && !other.isTrigger && other.Live)
                            PushOut(body, own, other);
                    }
                }

                own.GetBox(out Vector2 min, out Vector2 max);
                var touching = new HashSet<Collider2D>(colliders.Where(c => c.isTrigger && c.gameObject != body.gameObject && c.Live && Overlap(min, max, c, out _)));
                foreach (Collider2D entered in touching.Where(c => !body.triggers.Contains(c)))
                    Notify("OnTriggerEnter2D", own, entered);
                foreach (Collider2D left in body.triggers.Where(c => !touching.Contains(c) && c.Live))
                    Notify("OnTriggerExit2D", own, left);
                body.triggers = touching;
            }
        }

        /// <summary>Moves the body out along the axis of least overlap and stops it going further in.</summary>
        private static void PushOut(Rigidbody2D body, Collider2D own, Collider2D other)
        {
            own.GetBox(out Vector2 min, out Vector2 max);
            if (!Overlap(min, max, other, out Vector2 depth))
                return;

            other.GetBox(out Vector2 otherMin, out Vector2 otherMax);
            Vector2 velocity = body.linearVelocity;
            if (depth.x < depth.y)
            {
                float side = min.x + max.x < otherMin.x + otherMax.x ? -1f : 1f;
                body.position += new Vector2(side * depth.x, 0f);
                if (velocity.x * side < 0f)
                    velocity.x = 0f;
            }
            else
            {
                float side = min.y + max.y < otherMin.y + otherMax.y ? -1f : 1f;
                body.position += new Vector2(0f, side * depth.y);
                if (velocity.y * side < 0f)
                    velocity.y = 0f;
            }
            body.linearVelocity = velocity;
        }

        private static void Notify(string message, Collider2D body, Collider2D trigger)
        {
            trigger.gameObject.SendToAll(message, body);
            body.gameObject.SendToAll(message, trigger);
        }
    }
}
