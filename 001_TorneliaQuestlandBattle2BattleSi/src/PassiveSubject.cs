namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// Hooks work with self, enemy, friend.  Subject relates relatively to the passive owner.
    ///
    /// Basically in json we have </br>
    ///     "self": {}, <---- for this case PassiveSubject is SELF</br>
    ///                                                                <---- means here the passive owner has this passive and not for attr or hook applications
    ///     "hooks": [{ "effect": "enemy"}], <---- PassiveTarget target "enemy" PassiveSubject is ENEMY</br>
    ///                                                                <---- means here for hook triggered or attr applied
    ///     "attributes": [{ "hit": ["single", "enemy"]}] <---- PassiveTarget target "enemy" PassiveSubject is ENEMY</br>
    /// </summary>
    public enum PassiveSubject
    {
        /// <summary>
        /// The subject is always relative to the owner of the passive.
        /// </summary>
        Self = 0,
        Friend = 1,
        Enemy = 2
    }
}
