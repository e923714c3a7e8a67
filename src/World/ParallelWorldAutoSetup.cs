using System.Linq;
using UnityEngine;

namespace EchoReflection.World
{
    /// <summary>
    /// Builds the echo world's counterparts of every marked interaction and momentum node in the
    /// prime world, then hands the level state every interaction of both worlds.
    /// </summary>
    public sealed class ParallelWorldAutoSetup : MonoBehaviour
    {
        [SerializeField] private Transform primeRoot;
        [SerializeField] private Transform echoRoot;
        [SerializeField] private LevelStateController levelState;
        [SerializeField] private float echoVerticalOffset = -8f;
        [SerializeField] private string contentName = "ReflectionContent";

        private GameObject generatedContent;

        public void Configure(
            Transform configuredPrimeRoot,
            Transform configuredEchoRoot,
            LevelStateController configuredLevelState,
            float configuredEchoVerticalOffset,
            string configuredContentName)
        {
            primeRoot = configuredPrimeRoot;
            echoRoot = configuredEchoRoot;
            levelState = configuredLevelState;
            echoVerticalOffset = configuredEchoVerticalOffset;
            contentName = configuredContentName;
        }

        public void BuildCounterparts()
        {
            if (generatedContent != null)
            {
                // Destroy is deferred, so the old content is deactivated to stop it triggering now.
                generatedContent.SetActive(false);
                Destroy(generatedContent);
            }

            generatedContent = new GameObject(contentName);
            generatedContent.transform.SetParent(echoRoot, false);

            foreach (ParallelCounterpartSource2D source in primeRoot.GetComponentsInChildren<ParallelCounterpartSource2D>(true))
            {
                WorldInteraction2D counterpart = Mirror(source.GetComponent<WorldInteraction2D>(), source.CounterpartName, source.EchoVerticalOffset);
                Destroy(counterpart.GetComponent<ParallelCounterpartSource2D>());
                counterpart.Configure(WorldLane.Reflection, counterpart.Role, counterpart.PairId);
            }

            foreach (ParallelMomentumSource2D source in primeRoot.GetComponentsInChildren<ParallelMomentumSource2D>(true))
            {
                MomentumNode2D counterpart = Mirror(source.GetComponent<MomentumNode2D>(), source.CounterpartName, source.EchoVerticalOffset);
                Destroy(counterpart.GetComponent<ParallelMomentumSource2D>());
                counterpart.Configure(
                    WorldLane.Reflection,
                    counterpart.Role,
                    counterpart.PairId,
                    counterpart.VisualRoot,
                    counterpart.ImpulseSpeed,
                    counterpart.MaximumSpeed,
                    counterpart.StabilizerMultiplier);
                counterpart.ApplyPrototypeVisualStyle();
            }

            levelState.SetInteractions(primeRoot.GetComponentsInChildren<WorldInteraction2D>(true)
                .Concat(generatedContent.GetComponentsInChildren<WorldInteraction2D>(true))
                .ToArray());
        }

        /// <summary>A source's offset of 0 falls back to the setup's own offset.</summary>
        private T Mirror<T>(T source, string counterpartName, float sourceOffset) where T : Component
        {
            T counterpart = Instantiate(source, generatedContent.transform);
            counterpart.name = counterpartName;
            float offset = sourceOffset != 0f ? sourceOffset : echoVerticalOffset;
            counterpart.transform.position = source.transform.position + Vector3.up * offset;
            return counterpart;
        }
    }
}
