/*
 * Holds a counterpart name and a vertical offset for the MomentumNode2D that RequireComponent
 * keeps on the same object; it does nothing itself except expose the two values and let Configure
 * replace them.
 */
using UnityEngine;

namespace EchoReflection.World
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MomentumNode2D))]
    public sealed class ParallelMomentumSource2D : MonoBehaviour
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
