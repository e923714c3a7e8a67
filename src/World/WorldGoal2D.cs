using EchoReflection.Characters;
using UnityEngine;

namespace EchoReflection.World
{
    /// <summary>
    /// Reports whether the character of its own lane stands on this goal; the indicator colour shows
    /// it.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    public sealed class WorldGoal2D : MonoBehaviour
    {
        [SerializeField] private WorldLane lane = WorldLane.Real;
        [SerializeField] private LevelStateController levelController;
        [SerializeField] private SpriteRenderer indicator;

        public WorldLane Lane => lane;
        public SpriteRenderer Indicator => indicator;

        private void Awake()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        public void Configure(WorldLane configuredLane, LevelStateController controller, SpriteRenderer configuredIndicator)
        {
            lane = configuredLane;
            levelController = controller;
            indicator = configuredIndicator;
        }

        public void ResetGoal()
        {
            ShowOccupied(false);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (MatchesLane(other))
                SetOccupied(true);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (MatchesLane(other))
                SetOccupied(false);
        }

        private void SetOccupied(bool occupied)
        {
            ShowOccupied(occupied);
            levelController?.SetGoalOccupied(lane, occupied);
        }

        private void ShowOccupied(bool occupied)
        {
            if (indicator != null)
                indicator.color = occupied ? new Color(0.55f, 1f, 0.76f) : new Color(0.35f, 0.45f, 0.6f);
        }

        private bool MatchesLane(Collider2D other)
        {
            var character = other.GetComponent<CharacterController2D>();
            return lane == WorldLane.Real ? character is RealCharacterController : character is ReflectionCharacterController;
        }
    }
}
