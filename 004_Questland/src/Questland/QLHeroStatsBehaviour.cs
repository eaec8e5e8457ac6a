/*
 * Fills four text fields with the current hero's attack, defense, health and magic values and
 * their localized names. Values refresh on inventory or stat change events. A freeze event stops
 * value updates until an unfreeze event, which refreshes at once; enabling the object also lifts
 * the freeze. Every refresh first moves the object under _nonSquareParent at a zero anchored
 * position, even while frozen.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLHeroStatsBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private List<TextMeshProUGUI> _stats;
		
		[SerializeField]
		private List<GameObject> _icons;

		[SerializeField]
		private List<TextMeshProUGUI> _statNames;

		[SerializeField]
		private Transform _nonSquareParent;

		/// <summary>
		/// False between a freeze event and the next unfreeze or enable.
		/// </summary>
		private bool _updateStats = true;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.HeroStatsChanged, GameEventType.StatsUpdateFreeze, GameEventType.StatsUpdateUnfreeze, GameEventType.ScreenChanged, GameEventType.LocalizationChanged, GameEventType.HeroPanelInventoryViewed);

			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Enabling always clears a freeze left from before the object was disabled.
			_updateStats = true;
			SetStats();
		}

		protected override void UpdateLocalization()
		{
			// Index order matches _stats (attack, defense, health, magic); a shorter list simply
			// leaves the later names unset.
			if (_statNames.Count > 0)
			{
				_statNames[0].text = Lexicon.Get(LexiconTags.T_ATTACK).ToUpper();
			}

			if (_statNames.Count > 1)
			{
				_statNames[1].text = Lexicon.Get(LexiconTags.T_DEFENSE).ToUpper();
			}

			if (_statNames.Count > 2)
			{
				_statNames[2].text = Lexicon.Get(LexiconTags.T_HEALTH).ToUpper();
			}

			if (_statNames.Count > 3)
			{
				_statNames[3].text = Lexicon.Get(LexiconTags.T_MAGIC).ToUpper();
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
				case GameEventType.HeroStatsChanged:
				{
					SetStats();

					break;
				}

				case GameEventType.StatsUpdateFreeze:
				{
					_updateStats = false;

					break;
				}

				case GameEventType.StatsUpdateUnfreeze:
				{
					_updateStats = true;
					SetStats();

					break;
				}
			}

			// Every event, handled here or not, is also passed to the base handler.
			base.OnGameEvent(gameEvent);
		}

		private void SetView()
		{
			if (this == null || this.Destroyed())
			{
				return;
			}
				
			// SetParent keeps the world position by default, so the anchored position is zeroed
			// afterwards to snap into the new parent.
			transform.SetParent(_nonSquareParent);

			GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}

		private void SetStats()
		{
			if (this == null || this.Destroyed())
			{
				return;
			}

			// Reparenting happens before the freeze check, so it still runs while updates are
			// frozen.
			SetView();

			if (!_updateStats)
			{
				return;
			}

			if (_stats.Count > 0)
			{
				// Each stat is rounded before being formatted for display.
				_stats[0].text = StringFormatter.StatNumber(GMath.Round(GameMaster.Hero.Stats.AttackStat));
			}

			if (_stats.Count > 1)
			{
				_stats[1].text = StringFormatter.StatNumber(GMath.Round(GameMaster.Hero.Stats.DefenceStat));
			}

			if (_stats.Count > 2)
			{
				_stats[2].text = StringFormatter.StatNumber(GMath.Round(GameMaster.Hero.Stats.HealthStat));
			}

			if (_stats.Count > 3)
			{
				_stats[3].text = StringFormatter.StatNumber(GMath.Round(GameMaster.Hero.Stats.MagicStat));
			}

			SetIcons();
		}


		private void SetIcons()
		{
			// Icons are only switched on here and never hidden.
			for (int i = 0; i < _icons.Count; i++)
			{
				_icons[i].SetActive(true);
			}
		}
	}
}
