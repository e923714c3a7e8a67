/*
 * Samples keyboard and gamepad input each frame and turns it into one command per physics step. It
 * publishes that command at once as the real command and replays it after a set delay as the
 * delayed command. Every step, FixedUpdate pushes the step's command with its fixed time into a
 * queue and releases all entries at least delaySeconds old. A command set by another script
 * replaces the polled input but still goes through the same queue. ResetStream empties the queue
 * and restarts the stream age, and Configure and OnDisable both call it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EchoReflection.Input
{
    /// <summary>
    /// Records the current local command at FixedUpdate cadence and exposes the command that
    /// must be emitted at a configured fixed-time delay.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public sealed class EchoInputRecorder : MonoBehaviour
    {
        private readonly Queue<RecordedCommand> commands = new();

        [SerializeField, Min(0f)] private float delaySeconds = 2f;

        private InputAction moveAction;
        private InputAction jumpAction;

        private EchoCommand currentRealCommand;
        private EchoCommand currentDelayedCommand;
        private float cachedMove;
        private bool cachedJumpHeld;
        /// <summary>
        /// Accumulated with OR across frames, so a press in any frame between two physics steps is
        /// kept until one of them uses it.
        /// </summary>
        private bool pendingJumpPress;
        private bool externalCommandEnabled;
        private EchoCommand externalCommand;
        private double streamStartedAt;

        public EchoCommand CurrentRealCommand => currentRealCommand;
        public EchoCommand CurrentDelayedCommand => currentDelayedCommand;
        public float DelaySeconds => delaySeconds;
        /// <summary>
        /// Measured from the last ResetStream. With a 2 s delay, an age of 0.5 gives a
        /// DelayProgress of 0.25.
        /// </summary>
        public float StreamAge => Mathf.Max(0f, (float)(Time.fixedTimeAsDouble - streamStartedAt));
        public float DelayProgress => delaySeconds <= 0f ? 1f : Mathf.Clamp01(StreamAge / delaySeconds);
        public bool IsEchoLinkActive => StreamAge >= delaySeconds;

        private void Awake()
        {
            CreateActions();
            ResetStream();
        }

        private void OnEnable()
        {
            // Safe to repeat because CreateActions returns early once the actions exist.
            CreateActions();
            moveAction.Enable();
            jumpAction.Enable();
        }

        private void OnDisable()
        {
            moveAction?.Disable();
            jumpAction?.Disable();
            externalCommandEnabled = false;
            externalCommand = EchoCommand.None;
            // Returns the lane to no input, so a re-enabled recorder starts a fresh delay.
            ResetStream();
        }

        private void OnDestroy()
        {
            moveAction?.Dispose();
            jumpAction?.Dispose();
        }

        private void Update()
        {
            cachedMove = Mathf.Clamp(moveAction.ReadValue<float>(), -1f, 1f);
            cachedJumpHeld = jumpAction.IsPressed();
            pendingJumpPress |= jumpAction.WasPressedThisFrame();
        }

        private void FixedUpdate()
        {
            currentRealCommand = externalCommandEnabled
                ? externalCommand
                : new EchoCommand(cachedMove, pendingJumpPress, cachedJumpHeld);
            // Cleared even when an external command is in use, so an old press cannot fire after
            // control returns to the player.
            pendingJumpPress = false;

            double now = Time.fixedTimeAsDouble;
            commands.Enqueue(new RecordedCommand(now, currentRealCommand));

            // With a 2 s delay at time 5.00, every entry stamped at or before 3.00 is released,
            // and the newest of them becomes the delayed command. Before any entry is old enough,
            // the delayed command stays None. With a delay of zero, the entry just queued is
            // released at once.
            double emitTime = now - delaySeconds;
            while (commands.Count > 0 && commands.Peek().Time <= emitTime)
            {
                currentDelayedCommand = commands.Dequeue().Command;
            }
        }

        /// <summary>Creates or updates the configured lane delay and starts the lane stream from zero.</summary>
        public void Configure(float delay)
        {
            delaySeconds = Mathf.Max(0f, delay);
            // The new delay counts from zero, and older commands are dropped.
            ResetStream();
        }

        /// <summary>Publishes a controller-provided command through the same recorder and delay path.</summary>
        public void SetExternalCommand(EchoCommand command)
        {
            externalCommandEnabled = true;
            // Stays in effect across steps until ClearExternalCommand or OnDisable.
            externalCommand = command;
        }

        /// <summary>Restores runtime polling for the player input scheme.</summary>
        public void ClearExternalCommand()
        {
            externalCommandEnabled = false;
            externalCommand = EchoCommand.None;
        }

        /// <summary>
        /// Clears recorded commands and returns the lane to a zero input world after reset or
        /// disabled activation.
        /// </summary>
        public void ResetStream()
        {
            commands.Clear();
            currentRealCommand = EchoCommand.None;
            currentDelayedCommand = EchoCommand.None;
            cachedMove = 0f;
            cachedJumpHeld = false;
            pendingJumpPress = false;
            // Restarts StreamAge, so IsEchoLinkActive is false again until the delay has passed.
            streamStartedAt = Time.fixedTimeAsDouble;
        }

        private void CreateActions()
        {
            if (moveAction != null)
            {
                return;
            }

            moveAction = new InputAction("Move", InputActionType.Value, expectedControlType: "Axis");
            // Two keyboard pairs plus the stick axis all feed one move value; Update clamps it to
            // between -1 and 1.
            moveAction.AddCompositeBinding("1DAxis")
                .With("Negative", "<Keyboard>/a")
                .With("Positive", "<Keyboard>/d");
            moveAction.AddCompositeBinding("1DAxis")
                .With("Negative", "<Keyboard>/leftArrow")
                .With("Positive", "<Keyboard>/rightArrow");
            moveAction.AddBinding("<Gamepad>/leftStick/x");

            jumpAction = new InputAction("Jump", InputActionType.Button);
            jumpAction.AddBinding("<Keyboard>/space");
            jumpAction.AddBinding("<Gamepad>/buttonSouth");
        }

        /// <summary>
        /// Pairs a command with the fixed time of the step that recorded it, which the release
        /// check in FixedUpdate compares against.
        /// </summary>
        private readonly struct RecordedCommand
        {
            public RecordedCommand(double time, EchoCommand command)
            {
                Time = time;
                Command = command;
            }

            public double Time { get; }
            public EchoCommand Command { get; }
        }
    }
}
