/*
 * Trigger pad that changes the horizontal speed of the character in its own lane. An Impulse node
 * pushes the character along its direction of travel up to a speed cap, and a Stabilizer node
 * scales its horizontal speed down. A per-node cooldown in unscaled time limits activations, and
 * each activation sets a pulse that Update turns into a brief scale-up of the visual. The static
 * Activated event reports which node fired for which character, and ResetNode, called by the level
 * reset, clears the cooldown and visual state.
 */
using System;
using UnityEngine;

namespace EchoReflection.World
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    public sealed class MomentumNode2D : MonoBehaviour
    {
        [SerializeField] private WorldLane lane = WorldLane.Real;
        [SerializeField] private MomentumNodeRole role = MomentumNodeRole.Impulse;
        [SerializeField] private string pairId;
        [SerializeField, Min(0f)] private float impulseSpeed = 4f;
        [SerializeField, Min(0.1f)] private float maximumSpeed = 9f;
        [SerializeField, Range(0f, 1f)] private float stabilizerMultiplier = 0.18f;
        [SerializeField, Min(0f)] private float cooldownSeconds = 0.7f;
        [SerializeField] private GameObject visualRoot;

        /// <summary>
        /// Resting scale of visualRoot, captured in Awake and again in Configure because Configure
        /// may swap the visual.
        /// </summary>
        private Vector3 baseScale = Vector3.one;
        private float readyAt;
        private float pulse;

        public static event Action<MomentumNode2D, Characters.CharacterController2D> Activated;

        public void Configure(
            WorldLane configuredLane,
            MomentumNodeRole configuredRole,
            string configuredPairId,
            GameObject configuredVisualRoot,
            float configuredImpulseSpeed,
            float configuredMaximumSpeed,
            float configuredStabilizerMultiplier)
        {
            lane = configuredLane;
            role = configuredRole;
            pairId = configuredPairId;
            visualRoot = configuredVisualRoot;
            if (visualRoot != null)
                baseScale = visualRoot.transform.localScale;
            impulseSpeed = Mathf.Max(0f, configuredImpulseSpeed);
            maximumSpeed = Mathf.Max(0.1f, configuredMaximumSpeed);
            stabilizerMultiplier = Mathf.Clamp01(configuredStabilizerMultiplier);
        }

        public WorldLane Lane => lane;
        public MomentumNodeRole Role => role;
        public string PairId => pairId;
        public GameObject VisualRoot => visualRoot;
        public float ImpulseSpeed => impulseSpeed;
        public float MaximumSpeed => maximumSpeed;
        public float StabilizerMultiplier => stabilizerMultiplier;

        private void Awake()
        {
            // Forces the collider to a trigger so characters pass through and OnTriggerEnter2D
            // fires.
            GetComponent<Collider2D>().isTrigger = true;
            if (visualRoot != null)
                baseScale = visualRoot.transform.localScale;
        }

        private void Update()
        {
            if (visualRoot == null)
                return;

            // Impulse nodes spin clockwise at 70 degrees per second, stabilizers counter-clockwise
            // at 45.
            visualRoot.transform.Rotate(0f, 0f, (role == MomentumNodeRole.Impulse ? -70f : 45f) * Time.deltaTime);
            pulse = Mathf.MoveTowards(pulse, 0f, Time.deltaTime * 3f);
            float idle = 1f + Mathf.Sin(Time.time * 3.5f) * 0.035f;
            // Pulse decays from 1 to 0 in a third of a second. Example: at activation the scale is
            // about 1.2 times base, plus the idle wobble of up to 3.5 percent.
            visualRoot.transform.localScale = baseScale * (idle + pulse * 0.2f);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            Characters.CharacterController2D actor = other.GetComponent<Characters.CharacterController2D>();
            // An object without a CharacterController2D gives null, which fails both type tests in
            // MatchesLane, so the method returns before actor is used.
            if (!MatchesLane(actor) || Time.unscaledTime < readyAt)
                return;

            readyAt = Time.unscaledTime + cooldownSeconds;
            if (role == MomentumNodeRole.Impulse)
            {
                // Below 0.1 horizontal speed the push goes toward +x. Example: vx of -3 gives
                // direction -1 and an impulse of -4 with a cap of 9.
                float direction = Mathf.Abs(actor.Velocity.x) > 0.1f ? Mathf.Sign(actor.Velocity.x) : 1f;
                actor.ApplyHorizontalImpulse(direction * impulseSpeed, maximumSpeed);
            }
            else
            {
                // Example: with the default 0.18, a horizontal speed of 5 becomes 0.9.
                actor.ScaleHorizontalVelocity(stabilizerMultiplier);
            }
            pulse = 1f;
            Activated?.Invoke(this, actor);
        }

        public void ResetNode()
        {
            readyAt = 0f;
            pulse = 0f;
            if (visualRoot != null)
                visualRoot.transform.localScale = baseScale;
        }

        public void ApplyPrototypeVisualStyle()
        {
            if (visualRoot == null)
                return;

            Color accent = role == MomentumNodeRole.Impulse
                ? new Color(0.15f, 0.95f, 1f, 0.95f)
                : new Color(1f, 0.48f, 0.18f, 0.95f);

            SpriteRenderer[] renderers = visualRoot.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer renderer in renderers)
                renderer.color = renderer.gameObject.name.Contains("Core")
                    ? new Color(0.03f, 0.07f, 0.13f, 0.96f)
                    : accent;

            TextMesh label = GetComponentInChildren<TextMesh>(true);
            if (label != null)
            {
                label.text = role == MomentumNodeRole.Impulse ? "IMPULSE" : "STABILIZER";
                label.color = accent;
            }
        }

        private bool MatchesLane(Characters.CharacterController2D actor)
        {
            // A Real-lane node reacts only to RealCharacterController; any other lane reacts only
            // to ReflectionCharacterController.
            return lane == WorldLane.Real ? actor is Characters.RealCharacterController : actor is Characters.ReflectionCharacterController;
        }
    }
}
