/*
 * Shows one sub-challenge requirement row: a switch and coloured text that show whether the
 * inserted items meet it. For set-count requirements it also shows a min or max prefix and the
 * set's icon. The panel calls Refresh for each active row. The icon is created once on first need
 * and reused afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class SubChallengeCraftRequirementBehaviour : MonoBehaviour
    {
        [SerializeField]
        private SwitchBehaviour _switch = null;

        [SerializeField]
        private TextMeshProUGUI _prefixText = null;

        [SerializeField]
        private RectTransform _iconParent = null;

        [SerializeField]
        private TextMeshProUGUI _text = null;

        [SerializeField]
        private Color _notMeetingRequirementColor = Color.white;

        [SerializeField]
        private Color _isMeetingRequirementColor = Color.white;

        private QLItemIcon _icon = null;

        private const int ICON_SIZE = 22;

        //	Controller

        public void Refresh(SubChallengeCraftRequirement requirement, List<IItemModel> insertedItems, List<bool> amountsMetList)
        {
            // A null requirement clears the text and turns the switch off. Null inserted items
            // show the plain requirement text in the not-met colour.
            if (requirement == null)
            {
                SetSwitchValue(false);
                _text.text = string.Empty;
                return;
            }

            if (insertedItems == null)
            {
                SetSwitchValue(false);
                _text.text = requirement.ToString();
                _text.color = _notMeetingRequirementColor;
                return;
            }

            bool active = requirement.AreMeetingConditions(insertedItems);
            SetSwitchValue(active);
            Color currentColor = active ? _isMeetingRequirementColor : _notMeetingRequirementColor;

            // The requirement string is used as a format pattern, and its {0} receives the hash of
            // the current met or not-met colour.
            _text.text = string.Format(requirement.GetString(insertedItems, amountsMetList), StringFormatter.GetColorHash(currentColor));
            _text.color = currentColor;

            if (_iconParent == null || _prefixText == null)
                return;

            // Only minimum and maximum set-amount requirements show the prefix and icon; other
            // types hide both.
            if (requirement.RequirementType != ChallengeCraftRequirementType.MinimumItemsAmountOfSet &&
                requirement.RequirementType != ChallengeCraftRequirementType.MaximumItemsAmountOfSet)
            {
                _prefixText.gameObject.Deactivate();
                _iconParent.gameObject.Deactivate();
                return;
            }

            _prefixText.gameObject.Activate();
            _iconParent.gameObject.Activate();

            _prefixText.text = requirement.RequirementType == ChallengeCraftRequirementType.MinimumItemsAmountOfSet ? Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MIN") : Lexicon.GetByTextTag("I_CRAFT_REQUIREMENT_MAX");
            SetupIcon();

            GearItem setIconItem = GameMaster.World.WearableSets.GetSetIconItem(requirement.SetID);
            // With no set icon item, the icon keeps whatever it showed before.
            if (setIconItem == null)
                return;

            QLItemIcon.Config iconConfig = new QLItemIcon.Config()
            {
                Item = setIconItem,
                IconSize = ICON_SIZE,
                ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level, 
            };

            if (_icon == null)
                return;

            _icon.Set(iconConfig);
        }

        private void SetSwitchValue(bool value)
        {
            if(_switch != null)
            {
                _switch.Value = value;
            }
        }

        /// <summary>
        /// Creates the icon once under _iconParent. A failure is logged, and Refresh then skips
        /// setting it.
        /// </summary>
        private void SetupIcon()
        {
            if (_icon != null)
                return;

            _icon = ResourceLoader.CreateIcon(_iconParent.transform);
            if (_icon == null)
            {
                Log.Message(MessageType.Warning, "SubChallengeCraftRequirementBehaviour: icon not created");
            }
        }
    }
}
