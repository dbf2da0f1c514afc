namespace VoidKingdoms.Game
{
    /// <summary>
    /// What a scrolling line reader does after its last line.
    /// </summary>
    public enum ScrollMode
    {
        RepeatLast,
        Restart,
        Stop,
    }
}
