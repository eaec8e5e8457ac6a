using System;

namespace SRDebugger
{
    /// <summary>
    /// Callback for async actions.
    /// </summary>
    public delegate void ActionCompleteCallback(bool success);

    /// <summary>
    /// Console alignment
    /// </summary>
    public enum ConsoleAlignment
    {
        /// <summary>
        /// Top alignment
        /// </summary>
        Top,

        /// <summary>
        /// Bottom alignment
        /// </summary>
        Bottom,
    }
}
