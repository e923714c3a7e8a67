// Stand-in for the game engine's input package (not the package itself): a keyboard whose keys
// the host presses and releases, no gamepad connected, and actions that read their bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool held;
        private bool previous;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && !previous;

        /// <summary>Takes the key's state for this frame, once a frame.</summary>
        internal void Update()
        {
            previous = isPressed;
            isPressed = held;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class Keyboard
    {
        internal readonly Dictionary<string, ButtonControl> keys = new();

        public static Keyboard current { get; } = new Keyboard();

        public ButtonControl spaceKey => Key("space");
        public ButtonControl rKey => Key("r");

        /// <summary>A key by the Input System's name for it, such as "a", "leftArrow" or "space".</summary>
        internal ButtonControl Key(string name)
        {
            if (!keys.TryGetValue(name, out ButtonControl key))
                keys[name] = key = new ButtonControl();
            return key;
        }
    }

    public sealed class Gamepad
    {
        /// <summary>No gamepad is connected.</summary>
        public static Gamepad current => null;

        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
    }

    public sealed class InputAction : IDisposable
    {
        private readonly List<Dictionary<string, string>> bindings = new();
        private bool enabled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string expectedControlType = null)
        {
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new Dictionary<string, string>();
            bindings.Add(parts);
            return new CompositeSyntax(parts);
        }

        public void AddBinding(string path) => bindings.Add(new Dictionary<string, string> { [string.Empty] = path });

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public void Dispose() => enabled = false;

        /// <summary>The binding with the largest magnitude wins; a 1DAxis reads Positive minus Negative.</summary>
        public T ReadValue<T>() where T : struct
        {
            float value = 0f;
            foreach (Dictionary<string, string> binding in bindings)
            {
                float read = binding.TryGetValue(string.Empty, out string path)
                    ? Value(path)
                    : Value(binding.GetValueOrDefault("Positive")) - Value(binding.GetValueOrDefault("Negative"));
                if (Math.Abs(read) > Math.Abs(value))
                    value = read;
            }
            return (T)(object)value;
        }

        public bool IsPressed() => Controls().Any(control => control.isPressed);
        public bool WasPressedThisFrame() => Controls().Any(control => control.wasPressedThisFrame);

        private IEnumerable<ButtonControl> Controls() =>
            bindings.Where(binding => enabled && binding.ContainsKey(string.Empty)).Select(binding => Control(binding[string.Empty])).Where(control => control != null);

        private float Value(string path) => enabled && Control(path)?.isPressed == true ? 1f : 0f;

        /// <summary>Keyboard paths name a key; gamepad paths find no control while no pad is connected.</summary>
        private static ButtonControl Control(string path) =>
            path != null && path.StartsWith("<Keyboard>/") ? Keyboard.current.Key(path.Substring("<Keyboard>/".Length)) : null;
    }

    public readonly struct CompositeSyntax
    {
        private readonly Dictionary<string, string> parts;

        internal CompositeSyntax(Dictionary<string, string> parts)
        {
            this.parts = parts;
        }

        public CompositeSyntax With(string name, string binding)
        {
            parts[name] = binding;
            return this;
        }
    }
}
