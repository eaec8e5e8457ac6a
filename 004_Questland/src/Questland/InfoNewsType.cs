namespace Questland
{
    /// <summary>
    /// Count equals the number of real types, 3, so it can size arrays indexed by this enum.
    /// </summary>
    public enum InfoNewsType
    {
        Unknown,
        Forge,
        Events,

        /*
        Should always be the last!
        */
        Count
    }
}
