/*
 * Carries the mob ID and difficulty that FindThemAllPopupBehaviour reads when it is shown.
 */
namespace Questland
{
    public class FindThemAllParams
    {
        public int TargetMobID;
        public BattleDifficulty TargetDifficulty;
    }
}
