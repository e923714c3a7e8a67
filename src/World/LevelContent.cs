/*
 * Holds one level's data: id, title, teaching mode, the prime and echo roots, spawn points,
 * autoplay length and hint tables. The data comes from the Inspector or is replaced all at once by
 * Configure. The properties return the stored values, except the spawn positions, which are read
 * from the spawn transforms' world positions on each access.
 */
using UnityEngine;

namespace EchoReflection.World
{
    [DisallowMultipleComponent]
    public sealed class LevelContent : MonoBehaviour
    {
        [SerializeField]
        private string levelId;
        [SerializeField]
        private string title;
        [SerializeField]
        private LevelTeachingMode teachingMode;
        [SerializeField]
        private Transform primeAuthoredRoot;
        [SerializeField]
        private Transform echoRuntimeRoot;
        [SerializeField]
        private Transform realSpawn;
        [SerializeField]
        private Transform echoSpawn;
        [SerializeField]
        private float autoplayDuration = 13.2f;
        [SerializeField]
        private float[] hintThresholds;
        [SerializeField]
        private string[] hintMessages;

        public string LevelId => levelId;
        public string Title => title;
        public LevelTeachingMode TeachingMode => teachingMode;
        public Transform PrimeAuthoredRoot => primeAuthoredRoot;
        public Transform EchoRuntimeRoot => echoRuntimeRoot;
        /// <summary>
        /// The spawn transform must be assigned. Moving that object at runtime moves the reported
        /// spawn.
        /// </summary>
        public Vector2 RealSpawnPosition => realSpawn.position;
        public Vector2 EchoSpawnPosition => echoSpawn.position;
        public float AutoplayDuration => autoplayDuration;
        /// <summary>
        /// Returns the stored array itself, so a caller that changes its elements changes this
        /// level's data.
        /// </summary>
        public float[] HintThresholds => hintThresholds;
        public string[] HintMessages => hintMessages;

        public void Configure(
            string configuredLevelId,
            string configuredTitle,
            LevelTeachingMode configuredTeachingMode,
            Transform configuredPrimeRoot,
            Transform configuredEchoRoot,
            Transform configuredRealSpawn,
            Transform configuredEchoSpawn,
            float configuredAutoplayDuration,
            float[] configuredHintThresholds,
            string[] configuredHintMessages)
        {
            levelId = configuredLevelId;
            title = configuredTitle;
            teachingMode = configuredTeachingMode;
            primeAuthoredRoot = configuredPrimeRoot;
            echoRuntimeRoot = configuredEchoRoot;
            realSpawn = configuredRealSpawn;
            echoSpawn = configuredEchoSpawn;
            // Clamps to at least 1, so 0.4 becomes 1. The serialized default of 13.2 stays only if
            // Configure is never called.
            autoplayDuration = Mathf.Max(1f, configuredAutoplayDuration);
            // Null arrays become empty ones, so readers can use Length safely. Nothing checks that
            // thresholds and messages have matching lengths.
            hintThresholds = configuredHintThresholds ?? System.Array.Empty<float>();
            hintMessages = configuredHintMessages ?? System.Array.Empty<string>();
        }
    }
}
