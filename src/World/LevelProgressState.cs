/*
 * Tracks one level's win condition: enough Real-lane collectibles plus both selves standing on
 * their goals at the same time.
 */
namespace EchoReflection.World
{
    public sealed class LevelProgressState
    {
        public LevelProgressState(int requiredRealCollectibles)
        {
            // Negative counts clamp to 0, so a level with no Real collectibles completes on goals
            // alone.
            RequiredRealCollectibles = requiredRealCollectibles < 0 ? 0 : requiredRealCollectibles;
        }

        public int RequiredRealCollectibles { get; }
        public int RealCollectibles { get; private set; }
        public bool RealAtGoal { get; private set; }
        public bool ReflectionAtGoal { get; private set; }

        public bool IsComplete =>
            RealCollectibles >= RequiredRealCollectibles &&
            RealAtGoal &&
            ReflectionAtGoal;

        public void CollectReal()
        {
            // The count is capped at the requirement, so extra pickups change nothing.
            if (RealCollectibles < RequiredRealCollectibles)
                RealCollectibles++;
        }

        public void SetGoal(WorldLane lane, bool occupied)
        {
            // Any lane other than Real sets the reflection flag.
            if (lane == WorldLane.Real)
                RealAtGoal = occupied;
            else
                ReflectionAtGoal = occupied;
        }

        public void Reset()
        {
            RealCollectibles = 0;
            RealAtGoal = false;
            ReflectionAtGoal = false;
        }
    }
}
