namespace EchoReflection.World
{
    /// <summary>Identifies a simultaneously playable world state.</summary>
    public enum WorldLane
    {
        /// <summary>
        /// Real is driven by the live command stream and Reflection by the delayed one.
        /// </summary>
        Real,
        Reflection
    }

    /// <summary>Classifies a momentum node.</summary>
    public enum MomentumNodeRole
    {
        Impulse,
        Stabilizer
    }

    /// <summary>Distinguishes collectible objects from hazards.</summary>
    public enum InteractionRole
    {
        Collectible,
        Hazard
    }

    /// <summary>Selects how a level is played.</summary>
    public enum LevelTeachingMode
    {
        Autoplay,
        Guided,
        Trial
    }
}
