/*
 * Holds a counterpart name and a vertical offset for the WorldInteraction2D that RequireComponent
 * keeps on the same object; it has no behaviour beyond exposing the two values and letting
 * Configure overwrite them.
 */
using UnityEngine;

namespace EchoReflection.World
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(WorldInteraction2D))]
    public sealed class ParallelCounterpartSource2D : MonoBehaviour
    {
        [SerializeField] private string counterpartName;
        [SerializeField] private float echoVerticalOffset;

        public string CounterpartName => counterpartName;
        public float EchoVerticalOffset => echoVerticalOffset;

        public void Configure(string configuredCounterpartName, float configuredEchoVerticalOffset)
        {
            counterpartName = configuredCounterpartName;
            echoVerticalOffset = configuredEchoVerticalOffset;
        }
    }
}
