using EchoReflection.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EchoReflection.World
{
    /// <summary>
    /// Plays an Autoplay level for the player: a timed demonstration published through the
    /// recorder, so the real self plays it at once and the echo after the recorder's delay. Space or
    /// gamepad South skips it; either way the sequence is completed externally.
    /// </summary>
    public sealed class TutorialAutoplayDirector : MonoBehaviour
    {
        [SerializeField] private EchoInputRecorder inputRecorder;
        [SerializeField] private LevelSequenceController sequence;
        [SerializeField] private TextMesh banner;
        [SerializeField, Min(1f)] private float duration = 13.2f;

        private float startedAt;

        public void Configure(
            EchoInputRecorder configuredRecorder,
            LevelSequenceController configuredSequence,
            TextMesh configuredBanner,
            float configuredDuration)
        {
            inputRecorder = configuredRecorder;
            sequence = configuredSequence;
            banner = configuredBanner;
            duration = Mathf.Max(1f, configuredDuration);
        }

        private void Start()
        {
            startedAt = Time.time;
            if (banner != null)
                banner.text = "AUTOPLAY DEMONSTRATION  •  WATCH BOTH SELVES";
        }

        private void Update()
        {
            float elapsed = Time.time - startedAt;
            bool keyboardSkip = Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame;
            bool gamepadSkip = Gamepad.current != null && Gamepad.current.buttonSouth.wasPressedThisFrame;
            if (keyboardSkip || gamepadSkip || elapsed >= duration)
            {
                sequence?.CompleteExternally();
                // OnDisable hands input back to the player.
                enabled = false;
                return;
            }

            inputRecorder?.SetExternalCommand(DemonstrationAt(elapsed));
        }

        private void OnDisable()
        {
            inputRecorder?.ClearExternalCommand();
        }

        /// <summary>Runs right from 0.5 s, jumps at 1.5 s and stops at 3 s.</summary>
        private static EchoCommand DemonstrationAt(float elapsed)
        {
            bool running = elapsed >= 0.5f && elapsed < 3f;
            bool jumping = elapsed >= 1.5f && elapsed < 1.6f;
            return new EchoCommand(running ? 1f : 0f, jumping, jumping);
        }
    }
}
