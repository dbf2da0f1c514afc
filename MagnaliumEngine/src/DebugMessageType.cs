using System;

namespace MagnaliumEngine
{
    /// <summary>
    /// The kind of a logged message. General is no kind at all; the others are separate bits.
    /// </summary>
    [Flags]
    public enum DebugMessageType
    {
        General = 0,
        Warning = 1,
        Error = 2,
        AuditSuccess = 4,
        AuditFail = 8,
        Game = 16,
        Verbose = 32,
    }
}
