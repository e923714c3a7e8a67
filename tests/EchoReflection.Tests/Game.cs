using System;
using System.IO;
using System.Linq;
using EchoReflection.Characters;
using EchoReflection.World;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine's one scene is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EchoReflection.Tests
{
    /// <summary>Starts the game as the example does, and plays "&lt;frames&gt; [key ...]" lines.</summary>
    internal sealed class Game
    {
        private readonly StringWriter log = new();
        private string[] held = Array.Empty<string>();

        public Game(int level = 0)
        {
            // From here on, console output goes into this log. Debug.Log lines and the stub's
            // LoadScene lines can then be read through Log.
            Console.SetOut(log);
            Host.NewScene();
            new GameObject("Prototype").AddComponent<PrototypeBootstrap>();
            Host.RunFrames(1);
            if (level > 0)
                Loader.LoadLevel(level);
        }

        public string Log => log.ToString();
        public static RealCharacterController Real => Object.FindFirstObjectByType<RealCharacterController>();
        public static ReflectionCharacterController Echo => Object.FindFirstObjectByType<ReflectionCharacterController>();
        public static LevelLoader Loader => Object.FindFirstObjectByType<LevelLoader>();
        public static LevelStateController State => Object.FindFirstObjectByType<LevelStateController>();
        public static Vector3 Camera => UnityEngine.Camera.main.transform.position;

        /// <summary>The text of the live HUD Text or TextMesh of that name.</summary>
        public static string Text(string name) =>
            Object.FindObjectsByType<Text>(FindObjectsSortMode.None).Where(text => text.name == name).Select(text => text.text)
                .Concat(Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None).Where(text => text.name == name).Select(text => text.text))
                .Single();

        public void Play(params string[] lines)
        {
            foreach (string line in lines)
            {
                // For example, "30 leftArrow space" holds leftArrow and space for 30 frames, while
                // "10" holds no keys for 10 frames.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Hold(words.Skip(1).ToArray());
                Host.RunFrames(int.Parse(words[0]));
            }
        }

        /// <summary>Holds the keys a frame at a time until the condition holds.</summary>
        public void PlayUntil(string keys, Func<bool> condition)
        {
            Hold(keys.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            // 1200 frames at 60 frames a second is the 20 s named in the failure message. The
            // condition is checked only after a frame has run, so it first sees the state one
            // frame later.
            for (int frame = 1; frame <= 1200; frame++)
            {
                Host.RunFrames(1);
                if (condition())
                    return;
            }
            Assert.Fail("the condition was not met in 20 s");
        }

        private void Hold(string[] keys)
        {
            foreach (string key in held)
                Host.Release(key);
            held = keys;
            foreach (string key in held)
                Host.Press(key);
        }
    }
}
