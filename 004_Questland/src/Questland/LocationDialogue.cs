/*
 * Wraps location dialogue records, keeps them in a container matched by record Id, and offers
 * static helpers that open the location dialogue popup. The after-battle helper runs a chain of
 * early exits, and each exit invokes the optional callback at once instead of showing anything.
 * Only when every check passes does it open the popup, pass the callback to the popup's close
 * event, and record the dialogue Id in the seen-dialogs setting so that later calls skip it.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class LocationDialogue : DataObject<LocationDialogueData>
    {
        public int Id
        {
            get { return Data.Id; }
        }

        public List<QLNPCDialogue.Dialogue> Dialogues
        {
            get { return Data.Dialogues; }
        }
    }

    [System.Serializable]
    public class LocationDialogues : MultiDataContainer<LocationDialogue, LocationDialogueData>
    {
        /// <summary>
        /// Two records count as the same entry when their Id values match.
        /// </summary>
        protected override bool AreSame(LocationDialogueData a, LocationDialogueData b)
        {
            return a.Id == b.Id;
        }

        protected override LocationDialogue Create(LocationDialogueData data)
        {
            return Create<LocationDialogue>(data);
        }
        
        /// <summary>
        /// Returns a new list, so callers can add or remove entries without touching the
        /// container's own list.
        /// </summary>
        public List<LocationDialogue> GetAllDescriptions()
        {
            return new List<LocationDialogue>(Objects);
        }

        /// <summary>
        /// Linear scan that returns the first object with a matching Id, or null when none matches
        /// or the container is empty.
        /// </summary>
        public LocationDialogue GetDialogue(int id)
        {
            if (Objects.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < Objects.Count; i++)
            {
                if (Objects[i].Id == id)
                {
                    return Objects[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Shows the location's end dialogue only when all of these hold: battlesWon is exactly 1,
        /// difficulty is Normal, the location has a nonzero EndDialogId, stageNo + 1 finds no stage
        /// (so stageNo is the location's last stage), and the id is not yet in DialogsSeen. For
        /// example, winning stage 5 of a location that has a stage 6 just calls onPopupHide.
        /// </summary>
        public static void ShowDialogAfterBattle(BattleLocationType type, int stageNo, int battlesWon, BattleDifficulty difficulty, System.Action onPopupHide = null)
        {
            if (battlesWon != 1 || difficulty != BattleDifficulty.Normal)
            {
                onPopupHide?.Invoke();
                return;
            }

            var location = GameMaster.World.BattleLocations.GetBattleLocationByType(type);
            if (location == null || location.EndDialogId == 0)
            {
                onPopupHide?.Invoke();
                return;
            }

            var nextStage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(location.ID, stageNo + 1);
            if (nextStage != null)
            {
                onPopupHide?.Invoke();
                return;
            }

            if (GameplaySettings.DialogsSeen.Get().Contains(location.EndDialogId))
            {
                onPopupHide?.Invoke();
                return;
            }

            // The id is recorded as seen right after the popup is requested, not when it closes.
            PopupManager.Instance.ShowPopup(PopupType.LocationDialoguePopup, new QLLocationDialoguePopup.Config{Id = location.EndDialogId}, onClosed: onPopupHide);
            GameplaySettings.DialogsSeen.Modify(dialogsSeen =>
            {
                dialogsSeen.AddUnique(location.EndDialogId);
                return dialogsSeen;
            });
        }

        /// <summary>
        /// Opens the popup whether or not the id is already in DialogsSeen, then records the id
        /// there.
        /// </summary>
        public static void ShowDialog(int id)
        {
            PopupManager.Instance.ShowPopup(PopupType.LocationDialoguePopup, new QLLocationDialoguePopup.Config{Id = id});
            GameplaySettings.DialogsSeen.Modify(dialogsSeen =>
            {
                dialogsSeen.AddUnique(id);
                return dialogsSeen;
            });
        }
    }
}
