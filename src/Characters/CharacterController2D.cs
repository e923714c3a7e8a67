/*
 * Drives a 2D side-view character by rebuilding its Rigidbody2D velocity once per physics step
 * from a command that each subclass supplies through ReadCommand. FixedUpdate reads that command,
 * probes for ground along the gravity direction, eases horizontal speed toward a target, then
 * either adds a jump or applies capped manual gravity, and writes the velocity back. Awake must
 * run before the first FixedUpdate because it caches the body and collider, builds the ground
 * filter and creates the friction material. The Configure methods overwrite tuning at runtime.
 * ResetMotion and the velocity helpers fetch the body themselves, so they also work before Awake.
 */
using EchoReflection.Input;
using UnityEngine;

namespace EchoReflection.Characters
{
    /// <summary>
    /// Shared 2D side-view motor. Horizontal movement uses explicit target-speed rules instead
    /// of a Rigidbody force so identical recorded commands remain diagnostically comparable.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
    public abstract class CharacterController2D : MonoBehaviour
    {
        /// <summary>
        /// The time scale multiplies speeds once and rates twice, so with a scale of 0.5 the
        /// maximum speed of 6 becomes 3 and an acceleration of 45 becomes 11.25 per second.
        /// </summary>
        [Header("Horizontal movement")]
        [SerializeField, Range(0.1f, 1f)] private float simulationTimeScale = 1f;
        [SerializeField, Min(0f)] private float maxSpeed = 6f;
        [SerializeField, Min(0f)] private float acceleration = 45f;
        [SerializeField, Min(0f)] private float deceleration = 45f;
        [SerializeField, Min(0f)] private float airDeceleration = 12f;
        /// <summary>
        /// Used instead of acceleration when input points against the current horizontal motion, so
        /// turning around can use a different rate than speeding up.
        /// </summary>
        [SerializeField, Min(0f)] private float reverseAcceleration = 55f;
        /// <summary>
        /// Copied into the per-instance physics material in Awake, and later by ConfigureMomentum.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float surfaceFriction = 0.6f;

        [Header("Vertical movement")]
        [SerializeField, Min(0f)] private float jumpSpeed = 10f;
        [SerializeField, Min(0f)] private float gravityAcceleration = 28f;
        [SerializeField, Min(0f)] private float maxFallSpeed = 18f;
        /// <summary>
        /// Normalized in Awake; a vector shorter than 0.1 falls back to straight down.
        /// </summary>
        [SerializeField] private Vector2 gravityDirection = Vector2.down;

        [Header("Ground detection")]
        [SerializeField] private LayerMask groundMask = ~0;
        [SerializeField, Min(0.001f)] private float groundProbeDistance = 0.08f;

        private Rigidbody2D body;
        private Collider2D bodyCollider;
        /// <summary>
        /// Reused on every probe so that ground checks do not allocate; at most eight hits are
        /// reported.
        /// </summary>
        private readonly RaycastHit2D[] groundHits = new RaycastHit2D[8];
        private ContactFilter2D groundFilter;
        private PhysicsMaterial2D runtimeSurfaceMaterial;

        public bool IsGrounded { get; private set; }
        /// <summary>
        /// Reads as zero until a body has been cached.
        /// </summary>
        public Vector2 Velocity => body == null ? Vector2.zero : body.linearVelocity;
        public float SimulationTimeScale => simulationTimeScale;
        public float JumpSpeed => jumpSpeed;
        public float GravityAcceleration => gravityAcceleration;
        public float MaxFallSpeed => maxFallSpeed;

        /// <summary>
        /// Called exactly once per physics step, before the ground probe.
        /// </summary>
        protected abstract EchoCommand ReadCommand();

        /// <summary>Moves the body to a clean runtime state before any new activation run.</summary>
        public void ResetMotion(Vector2 position)
        {
            // Fetched here because a reset may come before Awake has run.
            if (body == null)
            {
                body = GetComponent<Rigidbody2D>();
            }

            body.position = position;
            body.linearVelocity = Vector2.zero;
            body.angularVelocity = 0f;
            // The transform is set as well as the body so the new position shows at once rather
            // than after the next physics step.
            transform.position = position;
            // Stays false until the next FixedUpdate probes again.
            IsGrounded = false;
        }

        protected virtual void Awake()
        {
            body = GetComponent<Rigidbody2D>();
            bodyCollider = GetComponent<Collider2D>();

            // Gravity and damping are switched off so that only the rules in FixedUpdate change
            // the velocity.
            body.gravityScale = 0f;
            body.linearDamping = 0f;
            body.angularDamping = 0f;
            body.freezeRotation = true;
            body.interpolation = RigidbodyInterpolation2D.Interpolate;
            body.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

            gravityDirection = gravityDirection.sqrMagnitude < 0.01f ? Vector2.down : gravityDirection.normalized;
            groundFilter = new ContactFilter2D
            {
                useLayerMask = true,
                layerMask = groundMask,
                useTriggers = false
            };

            // A new material per instance means friction changes never touch a shared asset;
            // OnDestroy releases it.
            runtimeSurfaceMaterial = new PhysicsMaterial2D(name + " Surface")
            {
                friction = surfaceFriction,
                bounciness = 0f
            };
            bodyCollider.sharedMaterial = runtimeSurfaceMaterial;
        }

        protected virtual void OnDestroy()
        {
            if (runtimeSurfaceMaterial != null)
            {
                Destroy(runtimeSurfaceMaterial);
            }
        }

        protected virtual void FixedUpdate()
        {
            EchoCommand command = ReadCommand();
            IsGrounded = ProbeGround();

            Vector2 velocity = body.linearVelocity;
            // Speeds scale linearly and rates quadratically. At scale 0.5 with a 0.02 s step, an
            // acceleration of 45 moves the speed by 45 × 0.25 × 0.02 = 0.225 per step.
            float speedScale = simulationTimeScale;
            float rateScale = simulationTimeScale * simulationTimeScale;
            float targetHorizontalSpeed = command.Move * maxSpeed * speedScale;
            bool hasInput = Mathf.Abs(command.Move) > 0.01f;
            // Mathf.Sign returns 1 for zero, so the velocity threshold keeps a standing start from
            // counting as reversing.
            bool reversing = hasInput
                             && Mathf.Abs(velocity.x) > 0.01f
                             && Mathf.Sign(targetHorizontalSpeed) != Mathf.Sign(velocity.x);
            float accelerationRate = hasInput
                ? (reversing ? reverseAcceleration : acceleration)
                : (IsGrounded ? deceleration : airDeceleration);
            // MoveTowards never overshoots the target. With no input the target is zero, and the
            // ground or air rate brings the character to a stop.
            velocity.x = Mathf.MoveTowards(
                velocity.x,
                targetHorizontalSpeed,
                accelerationRate * rateScale * Time.fixedDeltaTime);

            if (command.JumpPressed && IsGrounded)
            {
                // Any velocity already along gravity is removed first, so a jump from a downward
                // drift of 2 still leaves exactly jumpSpeed upward. Upward velocity is kept, and
                // the jump adds to it.
                float alongGravity = Vector2.Dot(velocity, gravityDirection);
                if (alongGravity > 0f)
                {
                    velocity -= gravityDirection * alongGravity;
                }

                velocity += -gravityDirection * jumpSpeed * speedScale;
            }
            else
            {
                // Works on the component along gravity so that any gravity direction behaves the
                // same. This branch does not check IsGrounded.
                float currentFallAmount = Vector2.Dot(velocity, gravityDirection);
                // Min also pulls an over-limit fall back to the cap: at 20 with a cap of 18, the
                // step removes 2. At 17.6 plus 0.56 the result is capped at 18, so 0.4 is added.
                float nextFallAmount = Mathf.Min(
                    currentFallAmount + gravityAcceleration * rateScale * Time.fixedDeltaTime,
                    maxFallSpeed * speedScale);
                velocity += gravityDirection * (nextFallAmount - currentFallAmount);
            }

            body.linearVelocity = velocity;
        }

        /// <summary>Applies authored or capability-scaled motion rules at runtime.</summary>
        public void ConfigureMovement(
            float configuredMaxSpeed,
            float configuredAcceleration,
            float configuredDeceleration,
            float configuredReverseAcceleration,
            float configuredJumpSpeed,
            float configuredGravityAcceleration,
            Vector2 configuredGravityDirection)
        {
            // Negative inputs become zero. Air deceleration, friction and the fall cap are left
            // unchanged here.
            maxSpeed = Mathf.Max(0f, configuredMaxSpeed);
            acceleration = Mathf.Max(0f, configuredAcceleration);
            deceleration = Mathf.Max(0f, configuredDeceleration);
            reverseAcceleration = Mathf.Max(0f, configuredReverseAcceleration);
            jumpSpeed = Mathf.Max(0f, configuredJumpSpeed);
            gravityAcceleration = Mathf.Max(0f, configuredGravityAcceleration);
            // Uses the same fallback-to-down rule as Awake.
            gravityDirection = configuredGravityDirection.sqrMagnitude < 0.01f
                ? Vector2.down
                : configuredGravityDirection.normalized;
        }

        /// <summary>Applies surface friction and ground and air stopping rates.</summary>
        public void ConfigureMomentum(float groundStopRate, float airStopRate, float friction)
        {
            deceleration = Mathf.Max(0f, groundStopRate);
            airDeceleration = Mathf.Max(0f, airStopRate);
            surfaceFriction = Mathf.Clamp01(friction);
            // Before Awake there is no material yet; Awake builds it from the stored value.
            if (runtimeSurfaceMaterial != null)
            {
                runtimeSurfaceMaterial.friction = surfaceFriction;
            }
        }

        /// <summary>Sets the time scale applied to this actor's movement.</summary>
        /// <param name="timeScale">Dimensionless physics time scale in [0.1, 1].</param>
        public void ConfigureTimeScale(float timeScale)
        {
            // Matches the inspector range, so a scale of zero can never freeze movement.
            simulationTimeScale = Mathf.Clamp(timeScale, 0.1f, 1f);
        }

        /// <summary>Sets the authored terminal fall magnitude before time-scale adjustment.</summary>
        public void ConfigureFallSpeed(float configuredMaxFallSpeed)
        {
            maxFallSpeed = Mathf.Max(0f, configuredMaxFallSpeed);
        }

        /// <summary>Adds a horizontal speed change and clamps the result to the given absolute speed.</summary>
        public void ApplyHorizontalImpulse(float deltaSpeed, float maximumAbsoluteSpeed)
        {
            if (body == null)
            {
                body = GetComponent<Rigidbody2D>();
            }

            Vector2 velocity = body.linearVelocity;
            // The absolute value makes the sign of the limit irrelevant. The clamp also pulls a
            // speed that is already above the limit back to it, so with a speed of 5, a delta of 4
            // and a limit of 6 the result is 6.
            float maximum = Mathf.Abs(maximumAbsoluteSpeed);
            velocity.x = Mathf.Clamp(velocity.x + deltaSpeed, -maximum, maximum);
            body.linearVelocity = velocity;
        }

        /// <summary>Scales horizontal speed by a factor clamped to [0, 1].</summary>
        public void ScaleHorizontalVelocity(float multiplier)
        {
            if (body == null)
            {
                body = GetComponent<Rigidbody2D>();
            }

            Vector2 velocity = body.linearVelocity;
            // A multiplier of 1.5 leaves the speed unchanged and a negative one stops it, so this
            // can only slow the character or stop it, never reverse it.
            velocity.x *= Mathf.Clamp01(multiplier);
            body.linearVelocity = velocity;
        }

        private bool ProbeGround()
        {
            // The final argument makes the cast ignore colliders on the same body. The filter
            // already drops triggers.
            int count = bodyCollider.Cast(gravityDirection, groundFilter, groundHits, groundProbeDistance, true);
            for (int i = 0; i < count; i++)
            {
                // Returns on the first solid hit; a hit list that is empty or holds only triggers
                // means the character is airborne.
                if (groundHits[i].collider != null && !groundHits[i].collider.isTrigger)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
