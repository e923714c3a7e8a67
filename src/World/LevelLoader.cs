/*
 * Swaps level prefabs under one container and rewires the shared scene systems to each new
 * instance. LoadLevel removes the previous tutorial component, clears the input stream, and
 * destroys the old instance before spawning the new one. It then resets both characters at the new
 * level's spawn positions and hands its goals and roots to the level state and parallel setup.
 * Finally it resets the level, re-arms the sequence controller and adds a teaching component. The
 * sequence controller calls LoadNextLevel once a level is done, so loading cycles between the two.
 */
using UnityEngine;

namespace EchoReflection.World
{
    /// <summary>
    /// -450 orders this script after LevelStateController (-500) and before default-order scripts,
    /// so level 0 is loaded in Start before their Start runs.
    /// </summary>
    [DefaultExecutionOrder(-450)]
    public sealed class LevelLoader : MonoBehaviour
    {
        [SerializeField] private LevelContent[] levelPrefabs;
        [SerializeField] private Transform levelContainer;
        [SerializeField] private Characters.RealCharacterController realCharacter;
        [SerializeField] private Characters.ReflectionCharacterController echoCharacter;
        [SerializeField] private Input.EchoInputRecorder inputRecorder;
        [SerializeField] private LevelStateController levelState;
        [SerializeField] private ParallelWorldAutoSetup parallelSetup;
        [SerializeField] private Presentation.DualWorldCameraFollow cameraFollow;
        [SerializeField] private LevelSequenceController sequence;
        [SerializeField] private TextMesh teachingBanner;
        [SerializeField] private GameObject autoplaySkipLabel;

        /// <summary>
        /// Stays -1 until the first load, which keeps HasNextLevel false before then.
        /// </summary>
        private int currentLevelIndex = -1;
        private LevelContent currentLevel;
        private TutorialAutoplayDirector autoplayDirector;
        private LevelHintPresenter hintPresenter;
        /// <summary>
        /// True for the whole of LoadLevel, so a nested call made while loading returns at once.
        /// </summary>
        private bool loading;

        public int CurrentLevelIndex => currentLevelIndex;
        public LevelContent CurrentLevel => currentLevel;
        public int LevelCount => levelPrefabs?.Length ?? 0;
        public bool HasNextLevel => currentLevelIndex >= 0 && currentLevelIndex + 1 < LevelCount;

        /// <summary>
        /// Only stores references; nothing loads until Start or a later LoadLevel call.
        /// </summary>
        public void Configure(
            LevelContent[] configuredLevelPrefabs,
            Transform configuredLevelContainer,
            Characters.RealCharacterController configuredRealCharacter,
            Characters.ReflectionCharacterController configuredEchoCharacter,
            Input.EchoInputRecorder configuredInputRecorder,
            LevelStateController configuredLevelState,
            ParallelWorldAutoSetup configuredParallelSetup,
            Presentation.DualWorldCameraFollow configuredCameraFollow,
            LevelSequenceController configuredSequence,
            TextMesh configuredTeachingBanner,
            GameObject configuredAutoplaySkipLabel)
        {
            levelPrefabs = configuredLevelPrefabs;
            levelContainer = configuredLevelContainer;
            realCharacter = configuredRealCharacter;
            echoCharacter = configuredEchoCharacter;
            inputRecorder = configuredInputRecorder;
            levelState = configuredLevelState;
            parallelSetup = configuredParallelSetup;
            cameraFollow = configuredCameraFollow;
            sequence = configuredSequence;
            teachingBanner = configuredTeachingBanner;
            autoplaySkipLabel = configuredAutoplaySkipLabel;
        }

        private void Start()
        {
            LoadLevel(0);
        }

        public void LoadNextLevel()
        {
            if (HasNextLevel)
                LoadLevel(currentLevelIndex + 1);
        }

        public void LoadLevel(int index)
        {
            // An out-of-range index, a missing array or empty slot, or a load already running
            // leaves the current level untouched.
            if (loading || levelPrefabs == null || index < 0 || index >= levelPrefabs.Length || levelPrefabs[index] == null)
                return;

            loading = true;
            TearDownTeaching();

            inputRecorder?.ClearExternalCommand();
            inputRecorder?.ResetStream();
            if (currentLevel != null)
            {
                // Destroy waits until the end of the frame, so the old instance is deactivated
                // first. That removes it at once and keeps its MomentumNode2D objects out of the
                // FindObjectsByType search in ResetLevel, which skips inactive objects.
                currentLevel.gameObject.SetActive(false);
                Destroy(currentLevel.gameObject);
            }

            currentLevelIndex = index;
            currentLevel = Instantiate(levelPrefabs[index], levelContainer);
            currentLevel.name = levelPrefabs[index].name;

            // The characters are reset at the prefab's spawn points before RefreshSpawnPositions.
            // That method reads their transform positions as the spawns every later ResetLevel
            // returns them to.
            realCharacter.ResetMotion(currentLevel.RealSpawnPosition);
            echoCharacter.ResetMotion(currentLevel.EchoSpawnPosition);
            levelState.RefreshSpawnPositions();

            // Inactive children are included; each goal keeps its own lane and indicator and is
            // only rebound to levelState.
            WorldGoal2D[] generatedGoals = currentLevel.GetComponentsInChildren<WorldGoal2D>(true);
            foreach (WorldGoal2D goal in generatedGoals)
                goal.Configure(goal.Lane, levelState, goal.Indicator);

            levelState.SetGoals(generatedGoals);
            parallelSetup.Configure(
                currentLevel.PrimeAuthoredRoot,
                currentLevel.EchoRuntimeRoot,
                levelState,
                -8f,
                "ReflectionContent");
            // Counterparts are built before ResetLevel, so any active MomentumNode2D among them is
            // reached by its scene-wide reset.
            parallelSetup.BuildCounterparts();
            levelState.ResetLevel();
            cameraFollow?.SnapToTargets();

            // HasNextLevel is read after currentLevelIndex changed, so on the last prefab the
            // sequence keeps its completion banner instead of advancing; 2.5 is the auto-advance
            // delay in seconds.
            sequence.ConfigureForPrefab(
                levelState,
                teachingBanner,
                currentLevel.Title,
                this,
                HasNextLevel,
                2.5f);
            ConfigureTeaching();
            loading = false;
        }

        /// <summary>
        /// Each load adds one fresh component to the sequence's GameObject: Autoplay mode gets a
        /// TutorialAutoplayDirector, every other mode a LevelHintPresenter. The reference is kept
        /// so TearDownTeaching can remove it on the next load.
        /// </summary>
        private void ConfigureTeaching()
        {
            if (teachingBanner != null)
            {
                teachingBanner.text = currentLevel.Title;
                teachingBanner.color = new Color(0.78f, 0.9f, 1f);
            }

            bool autoplay = currentLevel.TeachingMode == LevelTeachingMode.Autoplay;
            if (autoplaySkipLabel != null)
                autoplaySkipLabel.SetActive(autoplay);

            if (autoplay)
            {
                autoplayDirector = sequence.gameObject.AddComponent<TutorialAutoplayDirector>();
                autoplayDirector.Configure(
                    inputRecorder,
                    sequence,
                    teachingBanner,
                    currentLevel.AutoplayDuration);
            }
            else
            {
                hintPresenter = sequence.gameObject.AddComponent<LevelHintPresenter>();
                hintPresenter.Configure(
                    realCharacter,
                    teachingBanner,
                    currentLevel.HintThresholds,
                    currentLevel.HintMessages);
            }
        }

        /// <summary>
        /// Disabling before Destroy stops the component's updates immediately, since Destroy is
        /// deferred to the end of the frame; nulling the fields makes a repeated call do nothing.
        /// </summary>
        private void TearDownTeaching()
        {
            if (autoplayDirector != null)
            {
                autoplayDirector.enabled = false;
                Destroy(autoplayDirector);
                autoplayDirector = null;
            }

            if (hintPresenter != null)
            {
                hintPresenter.enabled = false;
                Destroy(hintPresenter);
                hintPresenter = null;
            }

            if (autoplaySkipLabel != null)
                autoplaySkipLabel.SetActive(false);
        }
    }
}
