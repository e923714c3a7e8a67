// The host's part: starts a fresh scene with PrototypeBootstrap and plays typed input, a line at a
// time. "<frames> [key ...]" holds those keys (a, d, leftArrow, rightArrow, space, r) for that many
// frames of 1/60 s; "#" starts a comment. After each line the game's state is printed.
using System;
using System.Linq;
using EchoReflection;
using EchoReflection.Characters;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

Host.NewScene();
new GameObject("Prototype").AddComponent<PrototypeBootstrap>();
string[] held = Array.Empty<string>();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (!int.TryParse(words[0], out int frames) || frames < 0)
    {
        Console.WriteLine($"expected: <frames> [key ...], got: {line}");
        continue;
    }

    foreach (string key in held)
        Host.Release(key);
    held = words.Skip(1).ToArray();
    foreach (string key in held)
        Host.Press(key);
    Host.RunFrames(frames);

    Console.WriteLine($"== frame {Host.Frame}  t {Time.time:0.00}s  keys [{string.Join(' ', held)}]");
    foreach (CharacterController2D self in Object.FindObjectsByType<CharacterController2D>(FindObjectsSortMode.None))
        Console.WriteLine($"  {self.name}: position {Show(self.transform.position)}  velocity {Show(self.Velocity)}");
    Console.WriteLine($"  Camera: {Show(Camera.main.transform.position)}");
    foreach (TextMesh text in Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None))
        Console.WriteLine($"  {text.name}: {text.text.Replace('\n', ' ')}");
    foreach (Text text in Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
        Console.WriteLine($"  HUD {text.name}: {text.text}");
}

static string Show(Vector2 value) => $"({value.x:0.00}, {value.y:0.00})";
