/*
 * Shows a side panel for one league ranking row: the ranked hero's four stats, stat bars scaled
 * against the league's best stat, and main-hand and off-hand gear icons. The panel slides in or
 * out. Setup stores the row and league in shared fields and cancels any running slide. It then
 * snaps the panel into place and fills icons, texts, bars and the own-hero background from those
 * fields. Later LeagueHeroDetailsChanged events re-read the ranking-details setting and animate
 * the panel with one tracked tween, which replaces any earlier one.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class LeagueSlotDetailsBehaviour : ExtendedMonoBehaviour
	{
		/// <summary>
		/// Anchored x of the panel when slid out; _xVisiblePosition below is the x when shown.
		/// Snaps and tweens change only the x component and keep y as it is.
		/// </summary>
		[SerializeField]
		private int _xHiddenPosition;
		
		[SerializeField]
		private int _xVisiblePosition;
		
		[SerializeField]
		private RectTransform _detailsTransform;

		[SerializeField]
		private CanvasGroup _details;
        
		[Header("Variables for Stats displaying")]
		[SerializeField]
		private TextMeshProUGUI[] _stats;
		
		[SerializeField]
		private RectTransform _singleBarParent;

		[SerializeField]
		private Image[] _statBars;
		
		[SerializeField]
		private Color _ourHeroStatIsBetterColor;
		
		[SerializeField]
		private Color _otherHeroStatIsBetterColor;
		
		[SerializeField]
		private Color _otherHeroStatIsEqualColor;

		[SerializeField]
		private Color _colorOfStatIcon;
		
		[Header("Properties for Offhand and Mainhand")]
		[SerializeField]
		private RectTransform _mainhandIconParent;
		
		[SerializeField]
		private RectTransform _offhandIconParent;

		[Header("Background for our hero")]
		[SerializeField]
		private CanvasGroup _backgroundForOurHero;

		/// <summary>
		/// The row and league currently shown. Both are null after an unranked Setup, which makes
		/// the event handler ignore toggles and the fill methods fall back to empty output.
		/// </summary>
		private RankingPosition _rankPosition;		
		private PvpLeague _league;
		
		/// <summary>
		/// The single running slide tween, kept so that a new slide or a Setup can stop and
		/// unregister it first and two tweens never move the panel at once.
		/// </summary>
		private TweenBase _showHideTween;
		
		/// <summary>
		/// Item icons keyed by MAINHAND_ICON_INDEX or OFFHAND_ICON_INDEX, created once and reused
		/// on every later Setup.
		/// </summary>
		private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
		
		/// <summary>
		/// The first argument is the stat icon string and the second is the formatted number.
		/// </summary>
		private const string STAT_FORMAT = "<size=13>{0}</size> {1}";
		
		/// <summary>
		/// These positions index both _stats and _statBars, so each array needs at least four
		/// entries.
		/// </summary>
		private const int HEALTH_INDEX = 0;
		private const int ATTACK_INDEX = 1;
		private const int DEFENCE_INDEX = 2;
		private const int MAGIC_INDEX = 3;
		private const int MAINHAND_ICON_INDEX = 1;
		private const int OFFHAND_ICON_INDEX = 2;
		private const float ANIM_TIME = 0.15f;

		public void Setup(RankingPosition rankingPosition, PvpLeague league)
		{
			// Fake promotion/degradation rows and unranked leagues keep no details and are hidden
			// at once. The stored _rankPosition and _league are cleared.
			var isUnrankedRankingPosition = rankingPosition != null && (rankingPosition.IsFakeDegradationRankingPosition 
																	    || rankingPosition.IsFakePromotionRankingPosition);
			var isUnrankedLeague = league != null && league.IsUnranked;
			
			if (isUnrankedRankingPosition || isUnrankedLeague)
			{
				_rankPosition = null;
				_league = null;
				RemoveOldAnimation();
				EnableCanvasGroup(false);
				
				return;
			}
			
			_league = league;
			_rankPosition = rankingPosition;

			// The old tween is removed before the snap below, so a slide that is still running
			// cannot move the panel after it has been placed.
			RemoveOldAnimation();
			SetupInitialVisibility();
			SetupHeroMainHand();
			SetupHeroOffHand();
			SetupHeroStat();
			SetupStatBars();
			SetupBackgroundForOurHero();
		}

		private void SetupBackgroundForOurHero()
		{
			if (_backgroundForOurHero == null) return;

			// Only the player's own row gets the highlight background at alpha 1; any other or
			// missing row gets alpha 0.
			_backgroundForOurHero.alpha = _rankPosition == null || _rankPosition.HeroId != GameMaster.Hero.ID ? 0 : 1;
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LeagueHeroDetailsChanged);
			
			base.Awake();
		}
		
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.LeagueHeroDetailsChanged:
					OnHeroDetailsChanged();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		private void OnHeroDetailsChanged()
		{
			// Fake rows hold no hero, so a settings toggle leaves them as they are; other rows
			// slide in or out according to the setting's current value.
			if (_rankPosition == null 
				|| _rankPosition.IsFakeDegradationRankingPosition 
				|| _rankPosition.IsFakePromotionRankingPosition) return;
			
			if (GameplaySettings.AreRankingDetailsEnabled.Get())
			{
				Show();
			}
			else
			{
				Hide();
			}
		}
		
		private void SetupInitialVisibility()
		{
			// Unlike the event path, initial placement is instant and also requires the League
			// screen to be the current one.
			var shouldShow = GameplaySettings.AreRankingDetailsEnabled.Get() && GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.League;
			
			EnableCanvasGroup(shouldShow);
			
			var p = _detailsTransform.anchoredPosition;
			
			p.x = shouldShow ? _xVisiblePosition : _xHiddenPosition;
			
			_detailsTransform.anchoredPosition = p;
		}
		
		private void EnableCanvasGroup(bool enable)
		{
			_details.alpha = enable ? 1f : 0;
			_details.interactable = enable;
			_details.blocksRaycasts = enable;
		}
		
		private void RemoveOldAnimation()
		{
			if (_showHideTween != null)
			{
				_showHideTween.Stop();
				
				TweensManager.RemoveAnimation(_showHideTween);
				
				_showHideTween = null;
			}
		}
		
		private void Show()
		{
			// The canvas group is switched on before sliding, so the panel is visible and
			// clickable while it slides in.
			RemoveOldAnimation();
			EnableCanvasGroup(true);

			_showHideTween =  new TweenAnchoredPosition(_detailsTransform, _detailsTransform.anchoredPosition, new Vector2(_xVisiblePosition, _detailsTransform.anchoredPosition.y))
			{
				Creator = this,
				Time = ANIM_TIME,
				UnscaledTime = true
			};
			
			_showHideTween.Play();
		}

		private void Hide()
		{
			RemoveOldAnimation();

			_showHideTween = new TweenAnchoredPosition(_detailsTransform, _detailsTransform.anchoredPosition, new Vector2(_xHiddenPosition, _detailsTransform.anchoredPosition.y))
			{
				Creator = this,
				Time = ANIM_TIME,
				UnscaledTime = true,
				OnFinish = () =>
				{
					// The canvas group is switched off only when the slide-out ends, so the panel
					// stays visible while moving. The tween can finish after this behaviour or its
					// group is destroyed, and Unity's overloaded == treats destroyed objects as
					// null, so the update is skipped then.
					if(this == null || this.Destroyed() || _details == null) return;

					EnableCanvasGroup(false);
				} 
			};
			
			_showHideTween.Play();
		}

		private void SetupHeroStat()
		{
			// Without a row, all texts are cleared instead of filled.
			if (_rankPosition == null)
			{
				for (int i = 0, length = _stats.Length; i < length; i++)
				{
					_stats[i].text = string.Empty;
				}
				
				return;
			}
			
			// For the player's own row, live local stats are shown instead of the values stored in
			// the row.
			if (_rankPosition.HeroId == GameMaster.Hero.ID)
			{
				SetupText(HEALTH_INDEX, (int)GameMaster.Hero.Stats.HealthStat, QLTextStatType.Health);
				SetupText(ATTACK_INDEX, (int)GameMaster.Hero.Stats.AttackStat, QLTextStatType.Attack);
				SetupText(DEFENCE_INDEX, (int)GameMaster.Hero.Stats.DefenceStat, QLTextStatType.Defence);
				SetupText(MAGIC_INDEX, (int)GameMaster.Hero.Stats.MagicStat, QLTextStatType.Magic);
			}
			else
			{
				SetupText(HEALTH_INDEX, (int)_rankPosition.HealthStat, QLTextStatType.Health);
				SetupText(ATTACK_INDEX, (int)_rankPosition.AttackStat, QLTextStatType.Attack);
				SetupText(DEFENCE_INDEX, (int)_rankPosition.DefenceStat, QLTextStatType.Defence);
				SetupText(MAGIC_INDEX, (int)_rankPosition.MagicStat, QLTextStatType.Magic);
			}
		}

		private void SetupStatBars()
		{
			if (_rankPosition == null || _league == null)
			{
				for (int i = 0, length = _statBars.Length; i < length; i++)
				{
					var bar = _statBars[i];
					
					if (bar != null)
					{
						var size = bar.rectTransform.sizeDelta;
						
						size.x = 0;
						
						bar.rectTransform.sizeDelta = size;
					}
				}
				
				return;
			}
			
			// Colours always compare the player's hero with the row. For example, our attack 1200
			// against the row's 1000 gives _ourHeroStatIsBetterColor. For the own row,
			// GetStatColor returns the equal colour.
			var healthColor = GetStatColor(GameMaster.Hero.Stats.HealthStat, _rankPosition.HealthStat);
			var attackColor = GetStatColor(GameMaster.Hero.Stats.AttackStat, _rankPosition.AttackStat);
			var defenseColor = GetStatColor(GameMaster.Hero.Stats.DefenceStat, _rankPosition.DefenceStat);
			var magicColor = GetStatColor(GameMaster.Hero.Stats.MagicStat, _rankPosition.MagicStat);

			if (_rankPosition.HeroId == GameMaster.Hero.ID)
			{
				SetupSingleStatBar(HEALTH_INDEX, (int)GameMaster.Hero.Stats.HealthStat, healthColor);
				SetupSingleStatBar(ATTACK_INDEX, (int)GameMaster.Hero.Stats.AttackStat, attackColor);
				SetupSingleStatBar(DEFENCE_INDEX, (int)GameMaster.Hero.Stats.DefenceStat, defenseColor);
				SetupSingleStatBar(MAGIC_INDEX, (int)GameMaster.Hero.Stats.MagicStat, magicColor);
			}
			else
			{
				SetupSingleStatBar(HEALTH_INDEX, (int)_rankPosition.HealthStat, healthColor);
				SetupSingleStatBar(ATTACK_INDEX, (int)_rankPosition.AttackStat, attackColor);
				SetupSingleStatBar(DEFENCE_INDEX, (int)_rankPosition.DefenceStat, defenseColor);
				SetupSingleStatBar(MAGIC_INDEX, (int)_rankPosition.MagicStat, magicColor);
			}
		}

		private void SetupSingleStatBar(int index, int value, Color color)
		{
			// Bar width is value / BestLeagueStat times the parent's width; parent 200, value 500
			// and best 1000 give 100. A missing league or a best stat of 0 falls back to 1, so the
			// division never uses zero. A value above the best stat gives a bar wider than the
			// parent.
			int bestStat = 1;

			if (_league != null)
			{
				bestStat = _league.BestLeagueStat;
			}

			if (bestStat == 0)
			{
				bestStat = 1;
			}

			float ratio = (float) value / bestStat;

			float normalizedSize = _singleBarParent.sizeDelta.x * ratio;

			var size = _statBars[index].rectTransform.sizeDelta;
				
			size.x = normalizedSize;
				
			_statBars[index].rectTransform.sizeDelta = size;
			_statBars[index].color = color;
		}

		private void SetupText(int index, int value, QLTextStatType statType)
		{
			_stats[index].text = string.Format(STAT_FORMAT, QLTextIconGetter.GetStatString(statType, _colorOfStatIcon), StringFormatter.StatNumber(value, false));
		}

		private Color GetStatColor(float ourStat, float otherStat)
		{
			if (_rankPosition != null && _rankPosition.HeroId == GameMaster.Hero.ID)
			{
				return _otherHeroStatIsEqualColor;
			}

			// Stats within 0.0001 of each other count as equal, which absorbs float rounding.
			if (GMath.AlmostEquals(ourStat, otherStat, 0.0001f))
			{
				return _otherHeroStatIsEqualColor;
			}

			return ourStat > otherStat ? _ourHeroStatIsBetterColor : _otherHeroStatIsBetterColor;
		}

		private void SetupHeroMainHand()
		{
			SetupIcon(GearItem.EquipSlot.MainHand, _mainhandIconParent, MAINHAND_ICON_INDEX); 
		}
		
		private void SetupHeroOffHand()
		{
			SetupIcon(GearItem.EquipSlot.OffHand, _offhandIconParent, OFFHAND_ICON_INDEX);
		}

		private void SetupIcon(GearItem.EquipSlot slot, RectTransform parent, int index)
		{
			if (_rankPosition == null)
			{
				parent.gameObject.Deactivate();
				return;
			}
			
			// Other heroes' gear comes from the row; the own hero's gear comes from the locally
			// equipped items.
			var item = _rankPosition.GetEquippedItemAtSlot(slot);

			if (_rankPosition.HeroId == GameMaster.World.Hero.ID)
			{
				item = null;
				item = GameMaster.Hero.Gear.GetEquippedItemAtSlot(slot);
			}

			if (item == null)
			{
				parent.gameObject.Deactivate();
				return;
			}

			// A missing item or an icon that could not be created hides the whole slot parent.
			var icon = GetIcon(index, parent);

			if (icon == null)
			{
				parent.gameObject.Deactivate();
				return;
			}
			
			parent.gameObject.Activate();
			
			// The icon is sized to the parent's width, and tapping it opens the item's popup. The
			// enhance, price, selection, amount and level elements are removed.
			var config = new QLItemIcon.Config()
			{
				Item = item,
				IconSize = (int)parent.sizeDelta.x,
				OnItemSelected = id =>
				{
					item.ShowPopup();
				},
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
				                   QLItemIcon.RemovableElement.Price |
				                   QLItemIcon.RemovableElement.Selected |
				                   QLItemIcon.RemovableElement.Amount |
				                   QLItemIcon.RemovableElement.Level,
				IconType = IconType.IconMini
			};
			
			icon.Set(config);
		}
		
		private QLItemIcon GetIcon(int i, RectTransform t)
		{
			QLItemIcon icon;
			
			// A failed CreateIcon is not cached, so the next Setup tries again.
			if (_spawnedIcons.TryGetValue(i, out icon))
			{
				return icon;
			}
			
			icon = ResourceLoader.CreateIcon(t);

			if (icon == null)
			{
				return null;
			}
			
			_spawnedIcons[i] = icon;
				
			return icon;
		}
	}
}
