using EchoReflection.Input;
using UnityEngine;

namespace EchoReflection.Characters
{
    /// <summary>Uses the recorder's immediate player input stream.</summary>
    public sealed class RealCharacterController : CharacterController2D
    {
        [SerializeField] private EchoInputRecorder inputRecorder;

        public void Configure(EchoInputRecorder recorder)
        {
            inputRecorder = recorder;
        }

        protected override EchoCommand ReadCommand()
        {
            // A missing recorder means no input, not an error, so the character still falls and
            // slows to a stop.
            return inputRecorder == null ? EchoCommand.None : inputRecorder.CurrentRealCommand;
        }
    }

    /// <summary>
    /// Uses only the delayed stream. During the initial delay this deliberately holds the
    /// configured absence command because no past command exists.
    /// </summary>
    public sealed class ReflectionCharacterController : CharacterController2D
    {
        [SerializeField] private EchoInputRecorder inputRecorder;

        public void Configure(EchoInputRecorder recorder)
        {
            inputRecorder = recorder;
        }

        protected override EchoCommand ReadCommand()
        {
            // Returns None until the first recorded command is a full delay old, so during that
            // time this character only falls and decelerates.
            return inputRecorder == null ? EchoCommand.None : inputRecorder.CurrentDelayedCommand;
        }
    }
}
