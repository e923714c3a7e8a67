namespace EchoReflection.Input
{
    /// <summary>
    /// One frame of player input: horizontal movement and jump state.
    /// </summary>
    public readonly struct EchoCommand
    {
        public EchoCommand(float move, bool jumpPressed, bool jumpHeld)
        {
            Move = move;
            JumpPressed = jumpPressed;
            JumpHeld = jumpHeld;
        }

        /// <summary>
        /// A neutral command: no movement and no jump.
        /// </summary>
        public static EchoCommand None => new EchoCommand(0f, false, false);

        public float Move { get; }
        public bool JumpPressed { get; }
        public bool JumpHeld { get; }
    }
}
