using EchoReflection.Characters;
using UnityEngine;

namespace EchoReflection.World
{
    /// <summary>
    /// A shard or hazard on a trigger collider that reacts only to the character of its own lane.
    /// A collected shard leaves play until ResetInteraction brings it back.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    public sealed class WorldInteraction2D : MonoBehaviour
    {
        [SerializeField] private WorldLane lane = WorldLane.Real;
        [SerializeField] private InteractionRole role = InteractionRole.Collectible;
        [SerializeField] private string pairId;
        [SerializeField] private LevelStateController levelController;

        public WorldLane Lane => lane;
        public InteractionRole Role => role;
        public string PairId => pairId;

        private void Awake()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        public void Configure(WorldLane configuredLane, InteractionRole configuredRole, string configuredPairId)
        {
            lane = configuredLane;
            role = configuredRole;
            pairId = configuredPairId;
        }

        public void SetLevelController(LevelStateController controller)
        {
            levelController = controller;
        }

        public void ResetInteraction()
        {
            gameObject.SetActive(true);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var character = other.GetComponent<CharacterController2D>();
            // Lane matching is by character type, as in FailZone2D and MomentumNode2D.
            if (!(lane == WorldLane.Real ? character is RealCharacterController : character is ReflectionCharacterController))
                return;

            if (role == InteractionRole.Collectible)
            {
                // Deactivating hides the shard and stops it triggering until the next reset.
                gameObject.SetActive(false);
                levelController?.HandleCollectible(this);
            }
            else
            {
                levelController?.HandleHazard(this, character);
            }
        }
    }
}
