namespace Tornelia.Stone.Threading
{
    /// <summary>
    /// Success and Error are the final states; Pending and Processing come before them.
    /// </summary>
    public enum FutureState
    {
        Pending,
        Processing,
        Success,
        Error,
        /// <summary>
        /// The game's name for Success.
        /// </summary>
        Completed = Success
    } ;
}
