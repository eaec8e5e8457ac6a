/*
 * Keeps currency labels, counters, and the stamina and energy bars in line with the hero's stats
 * and inventory; each display is optional and skipped when unassigned. Game events choose what
 * refreshes. Currency changes refresh gold and premium, stat changes also refresh stamina and
 * energy, and inventory changes refresh the item-based currencies. A freeze event sets
 * _updateStats false, and the unfreeze event sets it back and refreshes everything. OnEnable also
 * refreshes everything, with instant set, so the display is correct without waiting for an event.
 */
using System;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLCurrenciesPrefabBehaviour : ExtendedMonoBehaviour
	{
		private const float MAX_FONT_SIZE = 16f;
		private const float MIN_FONT_SIZE = 12f;

		[Tooltip("Delete if not using script will not use deleted gameobjects")]
		[SerializeField] private TextMeshProUGUI _goldAmount;
		[SerializeField] private TextMeshProUGUI _premiumAmount;
		[SerializeField] private TextMeshProUGUI _staminaAmount;
		[SerializeField] private TextMeshProUGUI _energyAmount;
		[SerializeField] private TextMeshProUGUI _reforgeCurrencyAmount;
		[SerializeField] private TextMeshProUGUI _arenaTicketAmount;
		[SerializeField] private QLCurrencyCounter _goldAmountCounter;
		[SerializeField] private QLCurrencyCounter _premiumAmountCounter;
		[SerializeField] private QLCurrencyCounter _reforgeCurrencyAmountCounter;
		[SerializeField] private QLCurrencyCounter _itemUpgradeCurrencyAmountCounter;
		[SerializeField] private QLCurrencyCounter _journeyItemCurrencyAmountCounter;
		[SerializeField] private QLCurrencyCounter _pvpCurrencyAmountCounter;
		[SerializeField] private QLCurrencyCounter _dailyTaskCurrencyAmountCounter;
		[SerializeField] private QLCurrencyCounter _arenaTicketCurrencyCounter;
		[SerializeField] private QLProgressBar _staminaProgressBar;
		[SerializeField] private QLProgressBar _energyProgressBar;
		
		/// <summary>
		/// Gate checked by the updaters. While it is false, event-driven updates are ignored, and
		/// the unfreeze event catches up with a full refresh.
		/// </summary>
		private bool _updateStats = true;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.HeroStatsChanged,
				GameEventType.StatsUpdateFreeze,
				GameEventType.StatsUpdateUnfreeze,
				GameEventType.HeroInventoryChanged,
				GameEventType.HeroCurrencyChanged);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroCurrencyChanged:
					UpdateGold();
					UpdatePremium();
					break;
				case GameEventType.StatsUpdateFreeze:
					_updateStats = false;
					break;
				case GameEventType.StatsUpdateUnfreeze:
					_updateStats = true;
					// Catching up after a freeze passes instant as false, unlike OnEnable.
					UpdateAll();
					break;
				case GameEventType.HeroStatsChanged:
					UpdateGold();
					UpdatePremium();
					UpdateStamina();
					UpdateEnergy();
					break;
				case GameEventType.HeroInventoryChanged:
					UpdateReforge();
					UpdateItemUpgradeCurrency();
					UpdateJourneysItemCurrency();
					UpdateDailyTaskItemCurrency();
					UpdatePvpItemCurrency();
					UpdateArenaTicketsCurrency();
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			UpdateAll(true);
			base.OnEnable();
		}

		private void UpdateAll(bool instant = false)
		{
			UpdateGold(instant);
			UpdatePremium(instant);
			UpdateEnergy();
			UpdateStamina();
			UpdateReforge(instant);
			UpdateItemUpgradeCurrency(instant);
			UpdateJourneysItemCurrency(instant);
			UpdateDailyTaskItemCurrency(instant);
			UpdatePvpItemCurrency(instant);
			UpdateArenaTicketsCurrency(instant);
			// Runs on every full refresh and sets auto-sizing between 12 and 16 points for the
			// gold and premium labels.
			SetupTextSettings();
		}

		private void SetupTextSettings()
		{
			if (_premiumAmount != null)
			{
				_premiumAmount.enableAutoSizing = true;
				_premiumAmount.fontSizeMax = MAX_FONT_SIZE;
				_premiumAmount.fontSizeMin = MIN_FONT_SIZE;
			}
			
			if (_goldAmount != null)
			{
				_goldAmount.enableAutoSizing = true;
				_goldAmount.fontSizeMax = MAX_FONT_SIZE;
				_goldAmount.fontSizeMin = MIN_FONT_SIZE;
			}
		}

		private void UpdateGold(bool instant = false)
		{
			// Returns early when frozen or when neither the label nor the counter is assigned. The
			// counter gets the raw amount, and the label gets the form from BigNumberSymbolicated.
			if (_updateStats == false || (_goldAmount == null && _goldAmountCounter == null)) return;

			if (_goldAmountCounter != null)
			{
				_goldAmountCounter.CurrencyUpdate(GameMaster.Hero.Stats.Money.Basic, instant);
			}
			
			if (_goldAmount != null)
			{
				_goldAmount.text = StringFormatter.BigNumberSymbolicated(GameMaster.Hero.Stats.Money.Basic);
			}
		}

		private void UpdatePremium(bool instant = false)
		{
			if (_updateStats == false || (_premiumAmount == null && _premiumAmountCounter == null)) return;

			if (_premiumAmountCounter != null)
			{
				_premiumAmountCounter.CurrencyUpdate(GameMaster.Hero.Stats.Money.Premium, instant);
			}

			if (_premiumAmount != null)
			{
				_premiumAmount.text = StringFormatter.BigNumberSymbolicated(GameMaster.Hero.Stats.Money.Premium);
			}
		}
		
		private void UpdateReforge(bool instant = false)
		{
			if (_updateStats == false) return;
			// This currency is an inventory item, so its amount is the count of items with this
			// template ID.
			uint templateID = GameMaster.World.Config.ItemReforgeCurrencyTplId;
			UpdateCurrency(_reforgeCurrencyAmountCounter, templateID, instant);
			
			if (_reforgeCurrencyAmount != null)
			{
				int itemAmount = GameMaster.World.Items.ItemAmount(templateID);
				_reforgeCurrencyAmount.text = itemAmount.ToString();
			}
		}
		
		private void UpdateItemUpgradeCurrency(bool instant = false)
		{
			uint templateID = GameMaster.World.Config.ItemUpgradeCurrencyTplId;
			UpdateCurrency(_itemUpgradeCurrencyAmountCounter, templateID, instant);
		}
		
		private void UpdateArenaTicketsCurrency(bool instant = false)
		{
			// The ticket template is found by item effect, while the other currencies read their
			// template IDs from the config.
			uint templateID = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.LeagueFight);
			UpdateCurrency(_arenaTicketCurrencyCounter, templateID, instant);

			// This label is written without checking _updateStats, so it still changes during a
			// freeze; only the counter goes through that gate.
			if (_arenaTicketAmount == null) return;
			int itemAmount = GameMaster.World.Items.ItemAmount(templateID);
			_arenaTicketAmount.text = StringFormatter.BigNumberSymbolicated(itemAmount);
		}
		
		private void UpdateJourneysItemCurrency(bool instant = false)
		{
			uint templateID = GameMaster.World.Config.ItemJourneyCurrencyTplId;
			UpdateCurrency(_journeyItemCurrencyAmountCounter, templateID, instant);
		}
		
		private void UpdatePvpItemCurrency(bool instant = false)
		{
			uint templateID = GameMaster.World.Config.ItemHonorCurrencyTplId;
			UpdateCurrency(_pvpCurrencyAmountCounter, templateID, instant);
		}
		
		private void UpdateDailyTaskItemCurrency(bool instant = false)
		{
			uint templateID = GameMaster.World.Config.ItemDailyTaskCurrencyTplId;
			UpdateCurrency(_dailyTaskCurrencyAmountCounter, templateID, instant);
		}

		private void UpdateCurrency(QLCurrencyCounter counter, uint itemTemplateId, bool instant)
		{
			// Common path for the item-based counters. A missing counter or a freeze skips the
			// update; otherwise the item count for the template is passed on together with
			// instant.
			if (_updateStats == false || counter == null) return;
			
			int itemAmount = GameMaster.World.Items.ItemAmount(itemTemplateId);
			counter.CurrencyUpdate(itemAmount, instant);
		}

		private void UpdateStamina()
		{
			if (_updateStats == false) return;
			
			if (_staminaAmount != null)
			{
				// The label shows current over maximum, for example 30/60.
				_staminaAmount.text = $"{GameMaster.Hero.Stats.Stamina}/{GameMaster.World.Config.StaminaMax}";
			}

			if (_staminaProgressBar != null)
			{
				// Both operands are cast to float so the division is not an integer one: 30 of 60
				// gives 0.5 rather than 0.
				_staminaProgressBar.Value = (float)GameMaster.Hero.Stats.Stamina / (float)GameMaster.World.Config.StaminaMax;
			}
		}

		private void UpdateEnergy()
		{
			if (_updateStats == false) return;
			
			if (_energyAmount != null)
			{
				_energyAmount.text = $"{GameMaster.Hero.Stats.Energy}/{GameMaster.World.Config.EnergyMax}";
			}
			
			if (_energyProgressBar != null)
			{
				_energyProgressBar.Value = (float)GameMaster.Hero.Stats.Energy / (float)GameMaster.World.Config.EnergyMax;
			}
		}
	}
}
