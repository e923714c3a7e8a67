/*
 * Owns the rules of a level run, counting Real-lane collectibles and tracking goal occupancy in a
 * LevelProgressState. It resets characters, interactions, goals and active momentum nodes on a
 * restart, hazard or fail. Interactions and goals report through HandleCollectible, HandleHazard,
 * HandleFail and SetGoalOccupied, and success reports run EvaluateCompletion, which latches
 * completed and ignores further reports until ResetLevel. Spawns are read from the characters'
 * transforms at Awake, Configure or RefreshSpawnPositions, so the characters must stand on their
 * spawns when one of those runs.
 */
using EchoReflection.Characters;
using EchoReflection.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EchoReflection.World
{
    /// <summary>
    /// -500 runs this Awake before those of LevelLoader (-450) and default-order scripts, so
    /// progress is built before theirs run.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    public class LevelStateController : MonoBehaviour
    {
        [SerializeField] private RealCharacterController realCharacter;
        [SerializeField] private ReflectionCharacterController reflectionCharacter;
        [SerializeField] private EchoInputRecorder inputRecorder;
        [SerializeField] private WorldInteraction2D[] interactions;
        [SerializeField] private WorldGoal2D[] goals;
        [SerializeField] private TextMesh statusLabel;
        [SerializeField, Min(0f)] private float resetLockSeconds = 0.25f;

        private Vector2 realSpawn;
        private Vector2 reflectionSpawn;
        /// <summary>
        /// Unscaled time before which hazard and fail reports are ignored.
        /// </summary>
        private float resetLockedUntil;
        private LevelProgressState progress;
        /// <summary>
        /// Set by EvaluateCompletion and cleared only by ResetLevel.
        /// </summary>
        private bool completed;

        public int CollectedCount => progress?.RealCollectibles ?? 0;
        public int RequiredCollectibleCount => progress?.RequiredRealCollectibles ?? 0;
        public bool IsRealAtGoal => progress != null && progress.RealAtGoal;
        public bool IsReflectionAtGoal => progress != null && progress.ReflectionAtGoal;
        public bool IsComplete => completed;

        protected virtual void Awake()
        {
            CacheSpawnPositions();
            BuildProgress();
            UpdateStatus();
        }

        private void Update()
        {
            bool keyboardReset = Keyboard.current != null && Keyboard.current.rKey.wasPressedThisFrame;
            bool gamepadReset = Gamepad.current != null && Gamepad.current.startButton.wasPressedThisFrame;
            if (keyboardReset || gamepadReset)
                ResetLevel();
        }

        /// <summary>
        /// Rebuilding progress here discards earlier counts and goal flags. Registering each
        /// interaction routes its reports back to this controller, and null entries are skipped.
        /// </summary>
        public void Configure(RealCharacterController real, ReflectionCharacterController reflection, EchoInputRecorder recorder, WorldInteraction2D[] configuredInteractions, WorldGoal2D[] configuredGoals, TextMesh configuredStatusLabel)
        {
            realCharacter = real;
            reflectionCharacter = reflection;
            inputRecorder = recorder;
            interactions = configuredInteractions;
            goals = configuredGoals;
            statusLabel = configuredStatusLabel;
            CacheSpawnPositions();
            BuildProgress();
            foreach (WorldInteraction2D interaction in interactions)
                interaction?.SetLevelController(this);
            UpdateStatus();
        }

        public void HandleCollectible(WorldInteraction2D collectible)
        {
            if (completed || collectible == null)
                return;

            // Reflection-lane collectibles are logged but never counted toward the objective.
            if (collectible.Lane == WorldLane.Real)
                progress.CollectReal();

            Debug.Log($"Collected {collectible.PairId} in {collectible.Lane}. Real objective: {progress.RealCollectibles}/{progress.RequiredRealCollectibles}.");
            EvaluateCompletion();
        }

        public void SetInteractions(WorldInteraction2D[] configuredInteractions)
        {
            // A null array becomes empty; the required count is recomputed, which also restarts
            // progress.
            interactions = configuredInteractions ?? System.Array.Empty<WorldInteraction2D>();
            foreach (WorldInteraction2D interaction in interactions)
                interaction?.SetLevelController(this);
            BuildProgress();
            UpdateStatus();
        }

        public void RefreshSpawnPositions() => CacheSpawnPositions();

        public void SetGoals(WorldGoal2D[] configuredGoals)
        {
            // Progress is not rebuilt here, since goals play no part in the required count.
            goals = configuredGoals ?? System.Array.Empty<WorldGoal2D>();
        }

        public void HandleHazard(WorldInteraction2D hazard, CharacterController2D actor)
        {
            // Example: a hazard at 5.00 with the default 0.25 s lock resets the level and ignores
            // further hazard or fail reports until 5.25, so overlapping triggers cause one reset.
            if (completed || Time.unscaledTime < resetLockedUntil)
                return;

            resetLockedUntil = Time.unscaledTime + resetLockSeconds;
            Debug.Log($"{actor.name} touched {hazard.PairId} hazard in {hazard.Lane}. Resetting both universes.");
            ResetLevel();
        }

        public void SetGoalOccupied(WorldLane lane, bool occupied)
        {
            // Once complete, stepping off a goal cannot undo the win.
            if (completed || progress == null)
                return;

            progress.SetGoal(lane, occupied);
            EvaluateCompletion();
        }

        public void HandleFail(CharacterController2D actor)
        {
            if (completed || Time.unscaledTime < resetLockedUntil)
                return;

            resetLockedUntil = Time.unscaledTime + resetLockSeconds;
            Debug.Log($"{actor.name} left the safe planetary surface. Resetting both universes.");
            ResetLevel();
        }

        public void ResetPrototype()
        {
            ResetLevel();
        }

        public void ResetLevel()
        {
            completed = false;
            inputRecorder?.ResetStream();
            realCharacter?.ResetMotion(realSpawn);
            reflectionCharacter?.ResetMotion(reflectionSpawn);
            progress?.Reset();

            if (interactions != null)
            {
                foreach (WorldInteraction2D interaction in interactions)
                    interaction?.ResetInteraction();
            }

            if (goals != null)
            {
                foreach (WorldGoal2D goal in goals)
                    goal?.ResetGoal();
            }

            // Nodes are found scene-wide rather than from a list, so nodes created at runtime are
            // reset too; inactive objects are excluded by default.
            MomentumNode2D[] momentumNodes = FindObjectsByType<MomentumNode2D>(FindObjectsSortMode.None);
            foreach (MomentumNode2D node in momentumNodes)
                node.ResetNode();

            // Pushes the moved transforms into the 2D physics world at once, so colliders sit at
            // the spawns before the next physics query.
            Physics2D.SyncTransforms();
            UpdateStatus();
        }

        private void BuildProgress()
        {
            int required = 0;
            if (interactions != null)
            {
                foreach (WorldInteraction2D interaction in interactions)
                {
                    // Only Real-lane interactions with the Collectible role count. Example: two
                    // Real collectibles and one Reflection collectible give a requirement of 2.
                    if (interaction != null && interaction.Lane == WorldLane.Real && interaction.Role == InteractionRole.Collectible)
                        required++;
                }
            }

            progress = new LevelProgressState(required);
        }

        private void CacheSpawnPositions()
        {
            if (realCharacter != null)
                realSpawn = realCharacter.transform.position;
            if (reflectionCharacter != null)
                reflectionSpawn = reflectionCharacter.transform.position;
        }

        private void EvaluateCompletion()
        {
            if (progress.IsComplete)
            {
                completed = true;
                if (statusLabel != null)
                {
                    statusLabel.text = "PARALLEL ALIGNMENT COMPLETE\nPress R / Start to replay";
                    statusLabel.color = new Color(0.55f, 1f, 0.76f);
                }
                Debug.Log("Level complete: all required Real collectibles collected and both selves aligned at their goals.");
            }
            else
            {
                UpdateStatus();
            }
        }

        private void UpdateStatus()
        {
            if (statusLabel == null || progress == null)
                return;

            string realGoal = progress.RealAtGoal ? "READY" : "WAIT";
            string reflectionGoal = progress.ReflectionAtGoal ? "READY" : "WAIT";
            // Example: with 1 of 3 collected and only the real self on its goal this reads "REAL
            // SHARDS 1/3    GOALS READY / WAIT".
            statusLabel.text = $"REAL SHARDS {progress.RealCollectibles}/{progress.RequiredRealCollectibles}    GOALS {realGoal} / {reflectionGoal}\nR / START: restart";
            statusLabel.color = new Color(0.80f, 0.90f, 1f);
        }
    }
}
