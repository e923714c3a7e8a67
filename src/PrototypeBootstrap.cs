using EchoReflection.Characters;
using EchoReflection.Input;
using EchoReflection.Presentation;
using EchoReflection.World;
using UnityEngine;

namespace EchoReflection
{
    /// <summary>
    /// Builds the prototype scene in code: the camera, both selves, the level flow, the HUD and the
    /// level set as templates under an inactive holder. LevelLoader loads the first level in Start.
    /// The real world sits at y 0 and the echo world 8 below it.
    /// </summary>
    public sealed class PrototypeBootstrap : MonoBehaviour
    {
        private const float EchoOffset = -8f;

        private LevelStateController levelState;

        private void Awake()
        {
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.transform.position = new Vector3(0f, EchoOffset * 0.5f, -10f);
            cameraObject.AddComponent<Camera>().orthographic = true;
            cameraObject.AddComponent<WorldCameraFitter>();
            DualWorldCameraFollow cameraFollow = cameraObject.AddComponent<DualWorldCameraFollow>();

            EchoInputRecorder recorder = new GameObject("Echo Input Recorder").AddComponent<EchoInputRecorder>();
            RealCharacterController real = CreateSelf<RealCharacterController>("Real Self", new Color(1f, 0.66f, 0.2f));
            real.Configure(recorder);
            ReflectionCharacterController echo = CreateSelf<ReflectionCharacterController>("Echo Self", new Color(0.52f, 0.48f, 1f));
            echo.Configure(recorder);
            cameraFollow.Configure(real.transform, echo.transform);

            TextMesh statusLabel = CreateCurvedLabel("Status Label", cameraObject.transform, 7.4f);
            TextMesh banner = CreateCurvedLabel("Teaching Banner", cameraObject.transform, 6.4f);
            TextMesh skipLabel = Child("Autoplay Skip Label", cameraObject.transform, 0f, 5.6f).AddComponent<TextMesh>();
            skipLabel.text = "SPACE / GAMEPAD A  •  SKIP THE DEMONSTRATION";

            levelState = new GameObject("Level State").AddComponent<LevelStateController>();
            levelState.Configure(real, echo, recorder, new WorldInteraction2D[0], new WorldGoal2D[0], statusLabel);

            GameObject rift = Child("Rift", null, 0f, EchoOffset * 0.5f);
            GameObject signal = Child("Rift Signal", rift.transform);
            rift.AddComponent<RiftSignalPresenter>().Configure(
                recorder,
                signal.transform,
                signal.AddComponent<SpriteRenderer>(),
                Child("Rift Label", rift.transform).AddComponent<TextMesh>(),
                27f);

            LevelSequenceController sequence = new GameObject("Level Sequence").AddComponent<LevelSequenceController>();
            ParallelWorldAutoSetup parallelSetup = new GameObject("Parallel World Setup").AddComponent<ParallelWorldAutoSetup>();
            LevelLoader loader = new GameObject("Level Loader").AddComponent<LevelLoader>();
            new GameObject("Gameplay HUD").AddComponent<GameHudController>().Configure(loader, levelState, recorder, real, echo, banner);

            GameObject templates = new GameObject("Level Templates");
            templates.SetActive(false);
            loader.Configure(
                new[] { BuildFirstLevel(templates.transform), BuildSecondLevel(templates.transform) },
                new GameObject("Levels").transform,
                real,
                echo,
                recorder,
                levelState,
                parallelSetup,
                cameraFollow,
                sequence,
                banner,
                skipLabel.gameObject);
        }

        /// <summary>Autoplay: flat ground, one shard above the path and a goal in each world.</summary>
        private LevelContent BuildFirstLevel(Transform templates)
        {
            LevelContent level = CreateLevel("Level 01", templates, out Transform prime, out Transform echo);
            foreach ((Transform root, WorldLane lane) in new[] { (prime, WorldLane.Real), (echo, WorldLane.Reflection) })
            {
                Box("Ground", root, 2f, -1f, 24f, 1f, new Color(0.2f, 0.3f, 0.45f));
                CreateGoal(root, 8.5f, lane);
            }

            CreateInteraction("Shard A", prime, 1.5f, 1.4f, InteractionRole.Collectible);
            level.Configure(
                "orbit-01",
                "ORBIT 01  •  FIRST LIGHT",
                LevelTeachingMode.Autoplay,
                prime,
                echo,
                Child("Real Spawn", prime, -6f, 0f).transform,
                Child("Echo Spawn", echo, -6f, 0f).transform,
                8f,
                null,
                null);
            return level;
        }

        /// <summary>
        /// Guided: a hazard to jump, a shard, an impulse and a stabilizer node, a gap over fail zones,
        /// a second shard and the goals, with hints that change along the way. The echo starts one
        /// step ahead, so a late jump that clears the real hazard lands the echo on its counterpart.
        /// </summary>
        private LevelContent BuildSecondLevel(Transform templates)
        {
            LevelContent level = CreateLevel("Level 02", templates, out Transform prime, out Transform echo);
            foreach ((Transform root, WorldLane lane) in new[] { (prime, WorldLane.Real), (echo, WorldLane.Reflection) })
            {
                Box("Ground West", root, 1f, -1f, 24f, 1f, new Color(0.2f, 0.3f, 0.45f));
                Box("Ground East", root, 19.5f, -1f, 9f, 1f, new Color(0.2f, 0.3f, 0.45f));
                Box("Fail Zone", root, 6f, -4f, 44f, 1f, new Color(0.1f, 0.05f, 0.15f)).AddComponent<FailZone2D>().Configure(levelState, lane);
                CreateGoal(root, 21f, lane);
            }

            CreateInteraction("Hazard A", prime, -3f, -0.2f, InteractionRole.Hazard);
            CreateInteraction("Shard A", prime, 0f, 0f, InteractionRole.Collectible);
            CreateMomentumNode("Impulse Node", prime, 4f, MomentumNodeRole.Impulse);
            CreateMomentumNode("Stabilizer Node", prime, 9f, MomentumNodeRole.Stabilizer);
            CreateInteraction("Shard B", prime, 18f, 0f, InteractionRole.Collectible);
            level.Configure(
                "orbit-02",
                "ORBIT 02  •  MOMENTUM GAP",
                LevelTeachingMode.Guided,
                prime,
                echo,
                Child("Real Spawn", prime, -8f, 0f).transform,
                Child("Echo Spawn", echo, -7f, 0f).transform,
                13.2f,
                new[] { -3f, 3f, 8f, 12f },
                new[]
                {
                    "JUMP THE HAZARD EARLY  •  YOUR ECHO STARTS A STEP AHEAD",
                    "TAKE THE SHARD, THEN RIDE THE IMPULSE NODE",
                    "THE STABILIZER DAMPS YOUR SPEED",
                    "JUMP THE GAP  •  YOUR ECHO FOLLOWS 2s LATER",
                    "HOLD THE GOAL UNTIL YOUR ECHO ARRIVES"
                });
            return level;
        }

        private static LevelContent CreateLevel(string name, Transform templates, out Transform prime, out Transform echo)
        {
            GameObject level = Child(name, templates);
            prime = Child("Prime World", level.transform).transform;
            echo = Child("Echo World", level.transform, 0f, EchoOffset).transform;
            return level.AddComponent<LevelContent>();
        }

        private void CreateGoal(Transform root, float x, WorldLane lane)
        {
            GameObject goal = Box(lane + " Goal", root, x, 0.5f, 1.5f, 2f, Color.white);
            goal.AddComponent<WorldGoal2D>().Configure(lane, levelState, goal.GetComponent<SpriteRenderer>());
        }

        /// <summary>A prime-world shard or hazard, marked for its echo counterpart.</summary>
        private static void CreateInteraction(string name, Transform prime, float x, float y, InteractionRole role)
        {
            Color color = role == InteractionRole.Collectible ? new Color(1f, 0.78f, 0.25f) : new Color(1f, 0.25f, 0.3f);
            GameObject item = Box(name, prime, x, y, 0.6f, 0.6f, color);
            item.AddComponent<WorldInteraction2D>().Configure(WorldLane.Real, role, name);
            item.AddComponent<ParallelCounterpartSource2D>().Configure("Echo " + name, 0f);
        }

        /// <summary>A prime-world momentum node with a visual root and label, marked for its echo counterpart.</summary>
        private static void CreateMomentumNode(string name, Transform prime, float x, MomentumNodeRole role)
        {
            GameObject node = Box(name, prime, x, 0.5f, 1f, 2f, Color.white);
            GameObject visual = Child("Visual", node.transform);
            visual.AddComponent<SpriteRenderer>();
            Child("Core", visual.transform).AddComponent<SpriteRenderer>();
            Child("Label", node.transform).AddComponent<TextMesh>();
            MomentumNode2D momentum = node.AddComponent<MomentumNode2D>();
            momentum.Configure(WorldLane.Real, role, name, visual, 4f, 9f, 0.18f);
            momentum.ApplyPrototypeVisualStyle();
            node.AddComponent<ParallelMomentumSource2D>().Configure("Echo " + name, 0f);
        }

        private static T CreateSelf<T>(string name, Color color) where T : CharacterController2D
        {
            GameObject self = new GameObject(name);
            self.AddComponent<Rigidbody2D>();
            self.AddComponent<BoxCollider2D>();
            self.AddComponent<SpriteRenderer>().color = color;
            return self.AddComponent<T>();
        }

        private static TextMesh CreateCurvedLabel(string name, Transform parent, float y)
        {
            GameObject label = Child(name, parent);
            label.AddComponent<PlanetCurveTextAnchor>().Configure(new Vector3(0f, y, 10f), 0.78f, 16f);
            return label.AddComponent<TextMesh>();
        }

        /// <summary>A blank placeholder box: scaled to its size, with a collider and a plain sprite colour.</summary>
        private static GameObject Box(string name, Transform parent, float x, float y, float width, float height, Color color)
        {
            GameObject box = Child(name, parent, x, y);
            box.transform.localScale = new Vector3(width, height, 1f);
            box.AddComponent<BoxCollider2D>();
            box.AddComponent<SpriteRenderer>().color = color;
            return box;
        }

        private static GameObject Child(string name, Transform parent, float x = 0f, float y = 0f)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = new Vector3(x, y, 0f);
            return child;
        }
    }
}
