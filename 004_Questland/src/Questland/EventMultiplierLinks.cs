/*
 * Shows the active link bonus for one multiplier row, or placeholder texts when none is active.
 * Its button forwards the row index to the panel. The display refreshes on enable and on
 * ItemChanged or RefreshRows events.
 */
using System;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class EventMultiplierLinks : ExtendedMonoBehaviour
    {
        /// <summary>
        /// Zero-based row index. It matches the panel's tier index, while bonus lookups use _index
        /// + 1.
        /// </summary>
        [SerializeField]
        private int _index;

        [SerializeField]
        private EventModifiersPanelBehaviour _panel;

        [SerializeField]
        private Button _linksButton;
        
        [SerializeField]
        private TextMeshProUGUI _bonusValueText;
        
        [SerializeField]
        private TextMeshProUGUI _linkTypeText;

        [SerializeField]
        private Color _activeAttributeColor;

        [SerializeField]
        private Color _activeValueColor;

        [SerializeField]
        private Color _inactiveColor;

        /// <summary>
        /// Used by neither Setup nor the button, which take the value string from the bonus itself.
        /// </summary>
        private const string VALUE_FORMAT = "+{0}";
        private const string ATTRIBUTE_FORMAT = "{0} {1}";

        protected override void Awake()
        {
            ListenToEvents(GameEventType.ItemChanged, GameEventType.RefreshRows);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RefreshRows:
                case GameEventType.ItemChanged:
                    Setup();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            Setup();
            base.OnEnable();
        }

        private void Setup()
        {
            var multipliers = GameMaster.World.BattleEvent.EventMultipliers;
            // Bonuses are numbered from one, so _index 0 asks for bonus 1.
            var bonus = multipliers.GetActiveBonus(_index + 1);
            
            // The colours must be set before the texts, because the icon string is built from
            // _linkTypeText.color.
            _linkTypeText.color = bonus != null ? _activeAttributeColor : _inactiveColor;
            _bonusValueText.color = bonus != null ? _activeValueColor : _inactiveColor;
            
            _bonusValueText.text = bonus != null
                ? bonus.GetBonusValueString()
                : Lexicon.GetByTextTag("T_BATTLE_EVENT_NO_ACTIVE");
            // An active bonus shows its attribute icon and then the upper-cased attribute name,
            // separated by a space through ATTRIBUTE_FORMAT.
            _linkTypeText.text = bonus != null 
                ? string.Format(ATTRIBUTE_FORMAT, 
                    QLTextIconGetter.GetEventBonusIconString(bonus.Attribute, _linkTypeText.color), 
                    Lexicon.GetEventBonus(bonus.Attribute).ToUpper())  
                : Lexicon.GetByTextTag("T_BATTLE_EVENT_LINK");
        }

        public void LinksButtonClicked()
        {
            _panel.LinksButtonClicked(_index);
        }
    }
}
