namespace Questland
{
    /// <summary>
    /// None is 0, so an unset rank reads as no rank rather than as Owner.
    /// </summary>
    public enum GuildRankType
    {
        None,
        Owner,
        Officer,
        Member,

        /*
         * Should always be last
         */
        COUNT
    }
}
