/*
 * Makes its collider a trigger and, on entry, passes the entering character to the level
 * controller only if it matches the configured lane: real characters for WorldLane.Real,
 * reflection characters for any other lane.
 */
using EchoReflection.Characters;
using UnityEngine;

namespace EchoReflection.World
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class FailZone2D : MonoBehaviour
    {
        [SerializeField]
        private LevelStateController levelController;
        [SerializeField]
        private WorldLane lane;

        private void Awake()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        public void Configure(LevelStateController controller, WorldLane configuredLane)
        {
            levelController = controller;
            lane = configuredLane;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var character = other.GetComponent<CharacterController2D>();
            // A collider without a CharacterController2D yields null, which fails both type tests,
            // so it is ignored.
            if (lane == WorldLane.Real ? character is RealCharacterController : character is ReflectionCharacterController)
            {
                levelController?.HandleFail(character);
            }
        }
    }
}
