namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// TriggeringFighter is resolved from whoever set off the trigger, not from a fixed side.
    /// </summary>
    public enum PassiveTarget
    {
        Self = 0,
        Friends = 1,
        Enemies = 2,
        /// <summary>
        /// Used for counter attacks
        /// </summary>
        InteractionEnemy = 3,
        /// <summary>
        /// Used for ON_HIT, ON_USE_BALLS, ON_HP_BELOW, ON_ATK_UP, ON_MAG_UP triggers
        /// </summary>
        TriggeringFighter = 4
    }
}
