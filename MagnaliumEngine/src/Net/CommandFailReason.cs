namespace MagnaliumEngine.Net
{
    /// <summary>
    /// Why a command run failed; None when it did not.
    /// </summary>
    public enum CommandFailReason
    {
        None,
        UnknownCommand,
        InvalidParameters,
        CommandFormatException,
    }
}
