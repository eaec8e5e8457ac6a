/*
 * Shows the result of a run of automatic battles, with one reward slot per battle. Show copies the
 * Config items and resets the scroll container. SetRewards then splits the total XP and upgrade
 * currency evenly across the slots and the gold with a random spread, and gives items out one per
 * slot. Slots are pooled in _slots and reused across shows: extra ones are only hidden.
 * SetupExpirencePoints animates the hero XP bar from its pre-battle value, with a second fill when
 * the hero leveled up. _progresTween is shared between runs to keep the bar tweens from stacking.
 */
using System.Collections.Generic;
using Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;

namespace Questland
{
	public class QLAutoBattleVictoryPopup : GenericPopupBehaviour
	{
		public class Config
		{
			/// <summary>
			/// Number of battles, which is also the number of slots shown. Zero leaves every slot
			/// hidden.
			/// </summary>
			public int BattlesDone;
			/// <summary>
			/// Totals for the whole run. Base and bonus values are added together before being
			/// split.
			/// </summary>
			public Reward Reward;
			public List<GearItem> Items;

			public Config()
			{
				
			}
		}

		#region Fields
		
		// level		
		[SerializeField]
		private TextMeshProUGUI _levelValue;
		[SerializeField]
		private TextMeshProUGUI _levelUpText;
		[SerializeField]
		private QLProgressBar _progress;
		
		// REWARD		
		[SerializeField]
		private GameObject _slotPrefab;
		[SerializeField]
		private RectTransform _content;

		[SerializeField] 
		private QLButtonLoader _buttonExit;

		[SerializeField]
		private RectTransform _container;
		
		/// <summary>
		/// Slot pool that only grows. Each Show hides all of it and then turns on the slots it
		/// needs.
		/// </summary>
		private List<QLAutoBattleRewardSlot> _slots;
		private Config _config;
		
		/// <summary>
		/// Set while the first bar tween is pending or playing. A new bar animation is skipped
		/// while it is not null.
		/// </summary>
		private TweenBase _progresTween;
		
		/// <summary>
		/// Copy of Config.Items, cleared on each Show so items from an earlier run don't carry
		/// over.
		/// </summary>
		private readonly List<GearItem> _items = new List<GearItem>();

		#endregion
		
		#region Methods

		public override TweenBase Show(object parameter)
		{
			Audio.PlayBattleWonMusic();

			// A missing or wrong-type parameter becomes an empty Config.
			_config = parameter as Config;
			
			if (_config == null)
			{
				_config = new Config();
			}

			_items.Clear();

			if (_config.Items != null)
			{
				_items.AddRange(_config.Items);
			}

			// Resets the scroll container to its starting position for each new result.
			_container.anchoredPosition = Vector2.zero;
			
			SetRewards();
			
			return base.Show(parameter);
		}

		protected override void Awake()
		{	
			ListenToEvents(GameEventType.LocalizationChanged);
				
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			_buttonExit.UpdateContent(Lexicon.Get(LexiconTags.B_CLOSE));
			_levelUpText.text = Lexicon.Get(LexiconTags.I_LEVEL_UP);
			base.UpdateLocalization();
		}

		#endregion
		
		#region Private API

		/*

		Rewards
		Rewards
		Rewards

		*/

		/// <summary>
		/// Set every reward
		/// </summary>
		private void SetRewards()
		{	
			// The pool is created lazily on the first Show.
			if (_slots == null)
			{
				_slots = new List<QLAutoBattleRewardSlot>();
			}
			
			// spawn slots equal to battle done
			if (_slots.Count < _config.BattlesDone)
			{
				for (int i = 0; i < _config.BattlesDone; i++)
				{
					SpawnSlot();
				}
			}
			
			// disable all of them
			for (int i = 0; i < _slots.Count; i++)
			{
				_slots[i].gameObject.SetActive(false);
			}
			
			// sum base and bonus xp and gold reward
			int finalExperience = _config.Reward.ExperienceReward + _config.Reward.ExperienceBonusReward;
			int finalGold = _config.Reward.GoldReward + _config.Reward.GoldBonusReward;
			int finalItemUpgradeCurrencyAmount = GetItemUpgradeCurrencyAmount();
			
			// normalize slots count
			int slotsCount = _config.BattlesDone;
			
			// xp and gold must be distributed evenly
			if (slotsCount == 0)
			{
				Log.Message(MessageType.Warning, "Battle count is equal 0");
				return;
			}
			
			// Example: 10 XP over 3 battles gives [4, 3, 3].
			List<int> experienceRewardsForEachSlot = DivideEven(finalExperience, slotsCount); 
			// gold has a random spread
			List<int> goldRewardsForEachSlot = Differentiate(finalGold, slotsCount, 5);
			List<int> itemUpgradeCurrencyRewardsForEachSlot = DivideEven(finalItemUpgradeCurrencyAmount, slotsCount);

			SetupExpirencePoints();

			// items should be specified for exact rune slot
			
			// Special case for one slot
			if (slotsCount == 1 && _items.Count > 1)
			{
				// only one slot found
				_slots[0].gameObject.SetActive(true);
				_slots[0].SetReward(0 + 1, experienceRewardsForEachSlot[0], goldRewardsForEachSlot[0], itemUpgradeCurrencyRewardsForEachSlot[0]);
				_slots[0].SetItemReward(_items);
				return;
			}

			for (int i = 0; i < _config.BattlesDone; i++)
			{	
				_slots[i].gameObject.SetActive(true);
				_slots[i].SetReward(i + 1, 
					experienceRewardsForEachSlot[i], 
					goldRewardsForEachSlot[i],
					itemUpgradeCurrencyRewardsForEachSlot[i]  
				);		
			}

			// Items are matched to slots by index. Items past the end of the pool are dropped.
			for (int i = 0; i < _items.Count; i++)
			{
				if (_slots.Count <= i)
				{
					continue;
				}
				_slots[i].SetItemReward(new List<GearItem> {_items[i]});
			}
		}

		/// <summary>
		/// Divide and spread residual values between elements
		/// </summary>
		/// <param name="toDivide"></param>
		/// <param name="dividor"></param>
		/// <returns></returns>
		private List<int> DivideEven(int toDivide, int dividor)
		{
			// DivRem gives the quotient and remainder, and the first `residual` entries each get
			// one extra. Example: (10, 3) gives quotient 3 and remainder 1, so [4, 3, 3], which
			// sums back to 10.
			int residual;
			
			int division = System.Math.DivRem(toDivide, dividor, out residual);
			
			List<int> result = new List<int>();

			for (int i = 0; i < dividor; i++)
			{
				result.Add(i < residual ? division + 1 : division);
			}

			return result;
		}

		/// <summary>
		/// Distribute difference
		/// </summary>
		/// <param name="toDivide"></param>
		/// <param name="dividor"></param>
		/// <param name="spread"></param>
		/// <returns></returns>
		private List<int> Differentiate(int toDivide, int dividor, int spread)
		{
			// rely on fair division
			List<int> result = new List<int>();
			
			// Uses the largest even share as the centre of the random values. Example: 100 over 3
			// gives a centre of 34.
			int division = DivideEven(toDivide, dividor)[0];
			int sum = 0;
		    int resultSum = 0;
		 
		    // random rewards of amount
		    for (int i = 0; i < dividor ; i++)
			{
				// Unity's integer Random.Range excludes its maximum. With centre 34 and spread 5,
				// each value falls in 29..38.
				result.Add(UnityEngine.Random.Range(division - spread, division + spread));
				sum += result[i];
			}
		 
		    // scale random rewards so their sum equals toDivide
		    for (int i = 0; i < result.Count ; i++)
			{
				// Scales each value by its share of the random total. Example: 30, 35, 38 (sum
				// 103) become 29.13, 33.98, 36.89 before rounding. The sum check avoids dividing
				// by zero when the random values cancel out, as can happen with a total of 0.
				result[i] = (sum == 0) ? 0 : GMath.Round((float)result[i] / (float)sum * toDivide);
				resultSum += result[i];
			}

			// round up error
			if (resultSum != toDivide)
			{
				// The last entry absorbs any rounding difference, so the list always sums exactly
				// to toDivide.
				result[result.Count - 1] += toDivide - resultSum;
			}
		 
		    return result;
		}

		/*

		Experience
		Experience
		Experience

		*/		
		private void SetupExpirencePoints()
		{
			// Resets the level text, the level-up label and the bar first, so values from the
			// previous Show don't remain.
			_levelValue.text = string.Empty;
			_levelUpText.gameObject.Deactivate();
			
			_progress.Value = 0f;

			if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
			{
				return;
			}

			// At max level the bar is shown full with the max-level message, and no tween runs.
			if (GameMaster.Hero.Stats.MaxLevelReached)
			{
				// max level
				_levelValue.text = GameMaster.Hero.Stats.Level.ToString();
				_levelUpText.text = Lexicon.GetByTextTag("I_MAX_LEVEL_REACHED");
				_levelUpText.gameObject.Activate();
				_levelUpText.transform.localScale = Vector3.one;
				_progress.Value = 1f;
				return;
			}
			
			// show level up
			_levelUpText.text = Lexicon.Get(LexiconTags.I_LEVEL_UP);
			
			// show previous lvl
			_levelValue.text = GameMaster.Hero.Stats.LevelBeforeBattle.ToString();
			
			// show bar with previous values
			float nextLevelProgresBeforeBattle = GameMaster.Hero.Stats.NextLevelProgressBeforeBattle;

			// Progress inside the current level: the XP earned past the previous threshold, over
			// the XP span of that level.
			int currentExp = GameMaster.Hero.Stats.Experience - GameMaster.Hero.Stats.ExperiencePreviousLevel;
			int requairedExp = GameMaster.Hero.Stats.ExperienceNextLevel - GameMaster.Hero.Stats.ExperiencePreviousLevel;
			
			// no exp to fill bar
			if (requairedExp == 0 || _progresTween != null)
			{
				return;
			}
			
			// Only one level-up is shown, even if the hero gained several levels.
			bool levelUp = GameMaster.Hero.Stats.Level != GameMaster.Hero.Stats.LevelBeforeBattle;
			
			// bar tween
			_progress.Value = nextLevelProgresBeforeBattle;
			_levelValue.text = GameMaster.Hero.Stats.LevelBeforeBattle.ToString();
			
			// After a 1 s delay, fills the bar from its pre-battle value to full on a level-up, or
			// to the current fraction otherwise. Example: 0.8 before, a level-up, then 200 of 1000
			// XP goes 0.8 → 1, then 0 → 0.2.
			_progresTween = new TweenProgressBar(_progress, _progress.Value, levelUp ? 1f : (float)currentExp / (float)requairedExp)
			{
				Time = 1f,
				UnscaledTime = true,
				Delay = 1f,
				OnFinish = () =>
				{
					// Unity's null check stops the callback if the popup was destroyed during the
					// tween.
					if (this == null)
					{
						return;
					}
					
					_progresTween.Stop();
					// Clearing the field allows the next Show to start a new bar animation.
					_progresTween = null;
					
					if (levelUp)
					{
						if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
						{
							return;
						}
						
						_levelValue.text = GameMaster.Hero.Stats.Level.ToString();
						_levelUpText.gameObject.SetActive(true);

						new TweenProgressBar(_progress, 0f, (float)currentExp / (float)requairedExp)
						{
							Time = 1f, UnscaledTime = true
						}.Play();
					}
				}
			};

			_progresTween.Play();
		}
		
		/*

		Item upgrade
		
		*/
		protected int GetItemUpgradeCurrencyAmount()
		{
			// Returns the amount of the first reward item whose template is the item-upgrade
			// currency, or 0 if none is found.
			List<GearItem> itemRewards = _config.Reward.GetClonedItems();
			
			if (itemRewards == null)
			{
				return 0;
			}

			for (int i = 0; i < itemRewards.Count; i++)
			{	
				GearItem tempGearItem = itemRewards[i];
				
				if (tempGearItem == null)
				{
					continue;
				}
					
				if (tempGearItem.TemplateID == GameMaster.World.Config.ItemUpgradeCurrencyTplId)
				{
					return tempGearItem.Amount;
				}
			}

			return 0;
		}

		#endregion
		
		#region Spawn
		
		private void SpawnSlot()
		{
			// New slots go under the scroll content, with position and scale reset and the slot
			// hidden until SetRewards turns it on.
			GameObject go = Instantiate(_slotPrefab, _content);
			QLAutoBattleRewardSlot reward = go.GetComponent<QLAutoBattleRewardSlot>();
			
			// in case of scale
			go.transform.localPosition = Vector3.zero;	
			go.transform.localScale = Vector3.one;	
			
			// hide by default
			go.gameObject.SetActive(false);

			_slots.Add(reward);
		}
		
		#endregion
		
		#region Callbacks

		public void Close()
		{
			// Closes through the popup manager by type rather than through CloseSelf.
			PopupManager.Instance.HidePopup(PopupType.BattleVictoryAuto);
		}

		#endregion
	}
}
