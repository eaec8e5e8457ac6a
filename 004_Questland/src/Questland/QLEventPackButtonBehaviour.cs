/*
 * Opens the events panel with the ten chest subevent types. First it passes along the battle
 * event's target subevent, when one is set.
 */
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class QLEventPackButtonBehaviour : MonoBehaviour
    {
        private void GotoFirstChestOrDefault()
        {
            GameMaster.Switcher.ShowEventPanel(new[] { SubeventType.Chest1, SubeventType.Chest2, SubeventType.Chest3,
                SubeventType.Chest4, SubeventType.Chest5, SubeventType.Chest6, SubeventType.Chest7, SubeventType.Chest8, SubeventType.Chest9, SubeventType.Chest10 });
        }
        
        public void OnClick()
        {
            SubeventType targetSubevent = GameMaster.World.BattleEvent.TargetSubevent;

            // With no target, the panel still opens and a stat log records the missing target.
            if (targetSubevent == SubeventType.none)
            {
                GotoFirstChestOrDefault();
                GLog.Stat("Subevent target is not provided, cant scroll events panel to correct screen");
            }
            else
            {
                // Set before the panel is shown, so the value is already in place when the panel
                // opens.
                QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = targetSubevent;
                GotoFirstChestOrDefault();
            }
        }
    }
}
