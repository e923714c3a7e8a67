/*
 * Animates a signal sprite that sweeps across a band centred on the main camera and tints it by
 * the current real command's horizontal movement. It also labels the echo link state read from an
 * EchoInputRecorder. Nothing happens while the recorder is unset, and each visual part is optional
 * and skipped when null.
 */
using EchoReflection.Input;
using UnityEngine;

namespace EchoReflection.Presentation
{
    /// <summary>
    /// Turns the Echo Link payload into a readable signal wave so the player
    /// can observe the earlier/current self synchronization directly.
    /// </summary>
    public sealed class RiftSignalPresenter : MonoBehaviour
    {
        [SerializeField] private EchoInputRecorder recorder;
        [SerializeField] private Transform signal;
        [SerializeField] private SpriteRenderer signalRenderer;
        [SerializeField] private TextMesh linkLabel;
        [SerializeField] private float travelWidth = 27f;

        public void Configure(
            EchoInputRecorder configuredRecorder,
            Transform configuredSignal,
            SpriteRenderer configuredRenderer,
            TextMesh configuredLabel,
            float width)
        {
            recorder = configuredRecorder;
            signal = configuredSignal;
            signalRenderer = configuredRenderer;
            linkLabel = configuredLabel;
            travelWidth = width;
        }

        private void Update()
        {
            if (recorder == null)
            {
                return;
            }

            // The phase cycles from 0 to 1 every 1/0.34 ≈ 2.94 s of unscaled time. The signal
            // sweeps from the left to the right edge of travelWidth, then jumps back.
            float phase = Mathf.Repeat(Time.unscaledTime * 0.34f, 1f);
            float focusX = Camera.main == null ? 0f : Camera.main.transform.position.x;
            if (signal != null)
            {
                signal.position = new Vector3(focusX + Mathf.Lerp(-travelWidth * 0.5f, travelWidth * 0.5f, phase), transform.position.y, signal.position.z);
                // The scale pulses between 0.5 and 0.9.
                float pulse = 0.7f + Mathf.Sin(Time.unscaledTime * 8f) * 0.2f;
                signal.localScale = new Vector3(pulse, pulse, 1f);
            }

            if (signalRenderer != null)
            {
                // Color.Lerp clamps its factor, so any |Move| of 1 or more gives the full pink
                // tint, and 0 gives the blue one.
                float movement = Mathf.Abs(recorder.CurrentRealCommand.Move);
                signalRenderer.color = Color.Lerp(new Color(0.35f, 0.72f, 1f, 0.65f), new Color(1f, 0.55f, 0.95f, 1f), movement);
            }

            if (linkLabel != null)
            {
                linkLabel.transform.position = new Vector3(focusX, transform.position.y, linkLabel.transform.position.z);
                // While buffering, the label counts down DelaySeconds minus StreamAge, floored at
                // zero.
                linkLabel.text = recorder.IsEchoLinkActive
                    ? $"PARALLEL LINK ACTIVE  •  {recorder.DelaySeconds:0.0}s ACTION ECHO"
                    : $"LINKING OTHER SELF  •  {Mathf.Max(0f, recorder.DelaySeconds - recorder.StreamAge):0.0}s";
            }
        }
    }
}
