/*
 * Watches for level completion and then advances, either by asking a LevelLoader for the next
 * prefab or by loading a named scene. Update latches the first frame completion is seen, swaps the
 * banner to a completion message and disables any hint presenter on the same object. It then
 * advances on Space, the gamepad south button, or once advanceDelay seconds of unscaled time pass.
 * ConfigureForPrefab re-arms it for each prefab level.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace EchoReflection.World
{
    public sealed class LevelSequenceController : MonoBehaviour
    {
        [SerializeField] private LevelStateController levelState;
        [SerializeField] private TextMesh banner;
        [SerializeField] private string levelTitle;
        [SerializeField] private string nextSceneName;
        [SerializeField, Min(0f)] private float advanceDelay = 2.5f;
        [SerializeField] private LevelLoader levelLoader;
        [SerializeField] private bool prefabHasNextLevel;

        private bool externallyCompleted;
        /// <summary>
        /// Latched on first completion and cleared only by ConfigureForPrefab, so a later reset of
        /// levelState does not cancel the pending advance.
        /// </summary>
        private bool completionObserved;
        private float completedAt;

        public bool IsSequenceComplete => completionObserved;

        public void Configure(
            LevelStateController configuredLevelState,
            TextMesh configuredBanner,
            string configuredLevelTitle,
            string configuredNextSceneName,
            float configuredAdvanceDelay)
        {
            levelState = configuredLevelState;
            banner = configuredBanner;
            levelTitle = configuredLevelTitle;
            nextSceneName = configuredNextSceneName;
            advanceDelay = Mathf.Max(0f, configuredAdvanceDelay);

        }

        /// <summary>
        /// Marks completion without levelState; Update picks it up on its next frame.
        /// </summary>
        public void CompleteExternally() => externallyCompleted = true;

        public void ConfigureForPrefab(
            LevelStateController configuredLevelState,
            TextMesh configuredBanner,
            string configuredLevelTitle,
            LevelLoader configuredLevelLoader,
            bool configuredHasNextLevel,
            float configuredAdvanceDelay)
        {
            levelState = configuredLevelState;
            banner = configuredBanner;
            levelTitle = configuredLevelTitle;
            // An empty scene name together with a non-null levelLoader selects prefab mode in
            // Update.
            nextSceneName = string.Empty;
            levelLoader = configuredLevelLoader;
            prefabHasNextLevel = configuredHasNextLevel;
            advanceDelay = Mathf.Max(0f, configuredAdvanceDelay);
            externallyCompleted = false;
            completionObserved = false;
            completedAt = 0f;
            enabled = true;
        }

        private void Start()
        {
            if (banner != null && !string.IsNullOrWhiteSpace(levelTitle))
                banner.text = levelTitle;
        }

        private void Update()
        {
            bool completed = externallyCompleted || (levelState != null && levelState.IsComplete);
            if (completed && !completionObserved)
            {
                completionObserved = true;
                completedAt = Time.unscaledTime;
                LevelHintPresenter hints = GetComponent<LevelHintPresenter>();
                if (hints != null)
                    hints.enabled = false;
                if (banner != null)
                {
                    // A non-null levelLoader means prefab mode, where the loader's flag decides;
                    // otherwise a non-blank nextSceneName means there is more to load.
                    bool hasNextLevel = levelLoader != null ? prefabHasNextLevel : !string.IsNullOrWhiteSpace(nextSceneName);
                    banner.text = hasNextLevel
                        ? "LEVEL COMPLETE  •  OPENING THE NEXT ORBIT"
                        : "TRAINING COMPLETE  •  BOTH SELVES ARE IN SYNC";
                    banner.color = new Color(0.55f, 1f, 0.76f);
                }
            }

            bool advanceAvailable = levelLoader != null ? prefabHasNextLevel : !string.IsNullOrWhiteSpace(nextSceneName);
            // With nothing to advance to, the completion banner simply stays up.
            if (!completionObserved || !advanceAvailable)
                return;

            bool keyboardAdvance = Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame;
            bool gamepadAdvance = Gamepad.current != null && Gamepad.current.buttonSouth.wasPressedThisFrame;
            // Unscaled time keeps the countdown running at timeScale 0. Example: completion seen
            // at 10.0 with the 2.5 s delay advances at 12.5, or sooner on a button press.
            if (keyboardAdvance || gamepadAdvance || Time.unscaledTime >= completedAt + advanceDelay)
            {
                if (levelLoader != null)
                    levelLoader.LoadNextLevel();
                else
                    SceneManager.LoadScene(nextSceneName);
            }
        }
    }
}
