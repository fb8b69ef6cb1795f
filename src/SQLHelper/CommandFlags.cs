using System;

namespace SQLHelper
{
    /// <summary>
    /// Power-of-two values combine as flags, so Buffered | NoCache equals 5.
    /// </summary>
    [Flags]
    public enum CommandFlags
    {
        None = 0,
        Buffered = 1,
        Pipelined = 2,
        NoCache = 4
    }
}
