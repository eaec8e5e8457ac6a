/*
 * Shows the battle event's active spirit link bonus and its value, in active or inactive colors.
 * The links button is forwarded to the modifiers panel with this item's serialized index. It
 * repaints when enabled and on item-changed and refresh-rows events.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class OrbsMultiplierLinks : ExtendedMonoBehaviour
	{
		[SerializeField] private int _index = default;

		[SerializeField] private EventModifiersPanelBehaviour _panel = default;
		[SerializeField] private TextMeshProUGUI _bonusValueText = default;
		[SerializeField] private TextMeshProUGUI _linkTypeText = default;

		[SerializeField] private Color _activeAttributeColor = default;
		[SerializeField] private Color _activeValueColor = default;
		[SerializeField] private Color _inactiveColor = default;
		
		protected override void CustomAwake()
		{
			ListenToEvents(GameEventType.ItemChanged, GameEventType.RefreshRows);
			base.CustomAwake();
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
		
		protected override void CustomOnEnable()
		{
			Setup();
			
			base.CustomOnEnable();
		}

		private void Setup()
		{
			var multipliers = GameMaster.World.BattleEvent.EventMultipliers;
			var activeLinks = multipliers.GetActiveSpiritBonuses();
			// Unknown also means no bonus found; it stays Unknown unless some link has a value
			// above zero.
			var linkColor = SpiritColor.Unknown;
			var bonus = 0;
			
			// Stops at the first positive entry, so when several links are positive only one is
			// displayed.
			foreach (var key in activeLinks)
			{
				if (key.Value > 0)
				{
					linkColor = key.Key;
					bonus = key.Value;
					break;
				}
			}

			var isBonusActive = linkColor != SpiritColor.Unknown;
			
			// Colors are set before the inactive early return, so both paths get them.
			_linkTypeText.color = isBonusActive ? _activeAttributeColor : _inactiveColor;
			_bonusValueText.color = isBonusActive ? _activeValueColor : _inactiveColor;

			if(isBonusActive == false)
			{
				_bonusValueText.text = Lexicon.GetByTextTag("T_BATTLE_EVENT_NO_ACTIVE");
				_linkTypeText.text = Lexicon.GetByTextTag("T_BATTLE_EVENT_LINK");
				return;
			}

			string bonusValueTag;
			if (linkColor == SpiritColor.Red)
			{
				bonusValueTag = "T_BATTLE_EVENT_ORBS_ACTIVE_LINK_NAME_RED";
			}
			else if (linkColor == SpiritColor.Blue)
			{
				bonusValueTag = "T_BATTLE_EVENT_ORBS_ACTIVE_LINK_NAME_BLUE";
			}
			else if (linkColor == SpiritColor.White)
			{
				bonusValueTag = "T_BATTLE_EVENT_ORBS_ACTIVE_LINK_NAME_WHITE";
			}
			else
			{
				// Reached only for a color other than Unknown and the three handled. Colors are
				// already applied, but both texts keep their previous values.
				GLog.Error("Unknown multiplier links spirit color", "color: ", linkColor);
				return;
			}

			_bonusValueText.text = Lexicon.GetByTextTag(bonusValueTag, bonus);
			_linkTypeText.text = Lexicon.GetByTextTag("T_BATTLE_EVENT_ORBS_ACTIVE_LINK");
		}

		public void LinksButtonClicked()
		{
			_panel.LinksButtonClicked(_index);
		}
	}
}
