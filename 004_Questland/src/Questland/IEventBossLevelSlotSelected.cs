/*
 * Declares a callback interface that is told which level was selected, as an int.
 */
namespace Questland
{
    public interface IEventBossLevelSlotSelected
    {
        void Selected(int selectedLevel);
    }
}
