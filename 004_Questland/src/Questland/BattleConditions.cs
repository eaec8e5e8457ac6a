/*
 * Reads battle UI rules from a JSON config and decides whether skip and auto-battle may be used.
 * The constructor picks a config name from the battle mode and location. Parse then deserializes
 * the JSON string stored under data/static_client_flags/<name> and writes the resulting dictionary
 * back under <name>_parsed, which is the key _entity is built on, so every getter reads nested
 * values from that parsed copy. CanUseSkip and CanUseAuto combine those values with battle mode,
 * tutorial state, hero level and VIP status, and CanUseAuto calls CanUseSkip with alerts off.
 * BattleDotsOffset applies serialized local position and rotation on enable when the Cataclysm
 * setting is on.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Utils;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
	public class BattleConditions
	{
		/// <summary>
		/// Held weakly so these conditions do not keep the battle alive; GetBattleInfo yields null
		/// once it is collected, and IsSkipAvailableForThisBattle and CanUseAuto then return false.
		/// </summary>
		private readonly WeakReference _battleInfo;
		private readonly InterEntity _entity;

		private const string DATA = "data";
		private const string CLIENT_FLAGS = "static_client_flags";
		private const string PARSED = "_parsed";

		public BattleConditions(BattleInfo battleInfo)
		{
			_battleInfo = new WeakReference(battleInfo);

			var isBossEvent = battleInfo.Config.Mode == BattleModeType.EventBoss;
			
			var isEventMap = battleInfo.Config.Mode == BattleModeType.Campaign &&
			                 battleInfo.Config.LocationType == BattleLocationType.Event;
			
			string name;
			// Boss events take precedence over campaign maps at an event location; every other
			// battle uses the plain config.
			if (isBossEvent)
			{
				name = "battle_config_BE_boss";
			}
			else if (isEventMap)
			{
				name = "battle_config_BE_campaign";
			}
			else
			{
				name = "battle_config";
			}

			GLog.Info("getting battle conditions config name: " + name);

			// Parse, run next, writes the parsed dictionary under the key this entity names.
			_entity = new InterEntity(false, DATA, CLIENT_FLAGS, name + PARSED);
			Parse(name);
		}

		private BattleInfo GetBattleInfo => _battleInfo != null ? _battleInfo.Target as BattleInfo : null;

		private void Parse(string configName)
		{
			var json = new InterEntity(false, DATA, CLIENT_FLAGS, configName).Value<string>();
			// A missing or empty config, or JSON that fails to deserialize, leaves the parsed key
			// untouched.
			if (string.IsNullOrEmpty(json)) return;

			var dict = JsonHelper.Deserialize<Dictionary<string, object>>(json, true);
			if (dict == null) return;

			var entity = new InterEntity(false, DATA, CLIENT_FLAGS);
			entity.Update(new Dictionary<string, object> {{configName + PARSED, dict}});
		}

		/// <summary>
		/// Flags are stored as integers, and only the value 1 counts as on.
		/// </summary>
		public bool IsAutoButtonOnTop()
		{
			return _entity.Value<int>(false, "auto", "top") == 1;
		}

		private int MinHeroLevelAutoEnabled()
		{
			return _entity.Value<int>(false, "auto", "hero_lvl");
		}

		private bool IsAutoEnabledWithHeroLevel()
		{
			var levelEnabled = MinHeroLevelAutoEnabled();
			// The comparison is inclusive: with hero_lvl 10, a level-10 hero passes.
			return GameMaster.Hero.Stats.Level >= levelEnabled;
		}

		private bool IsAutoEnabledWhenSkipActive()
		{
			return _entity.Value<int>(false, "auto", "on_skip") == 1;
		}

		public bool IsAutoVisibleWhenDisabled()
		{
			return _entity.Value<int>(false, "auto", "visible") == 1;
		}

		public bool IsSkipVisibleWhenDisabled()
		{
			return _entity.Value<int>(false, "skip", "visible") == 1;
		}

		private bool IsSkipForwardEnabled()
		{
			return _entity.Value<int>(false, "skip", "forward", "enabled") == 1;
		}

		private int MinHeroLevelForSkipForward()
		{
			return _entity.Value<int>(false, "skip", "forward", "hero_lvl");
		}

		private bool IsSkipForwardEnabledWithHeroLevel()
		{
			var levelEnabled = MinHeroLevelForSkipForward();
			return GameMaster.Hero.Stats.Level >= levelEnabled;
		}

		private int MinHeroLevelForSkipForwardWithVip()
		{
			return _entity.Value<int>(false, "skip", "forward", "vip_lvl");
		}

		private bool IsSkipForwardEnabledWithVipLevel()
		{
			var vipEnabled = MinHeroLevelForSkipForwardWithVip();
			// Compares against VIP status rather than hero level, despite sharing the forward-skip
			// config block.
			return GameMaster.Hero.Stats.VipStatus >= vipEnabled;
		}

		public bool IsSkipAnimationEnabled()
		{
			return _entity.Value<int>(false, "skip", "anim", "enabled") == 1;
		}

		public bool IsSkipAnimationEnabledWithSubscription(bool showAlert)
		{
			// Returns true only when the config marks animation skip as subscription-gated and the
			// Basic subscription is not active; showAlert then tells the player why.
			var withSubscription = _entity.Value<int>(false, "skip", "anim", "subs") == 1;

			if (!withSubscription) return false;

			var simpleSubscription =
                !GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);

			if (simpleSubscription && showAlert)
			{
                AlertManager.Instance.ShowAlert("I_SKIP_ANIM_SUBSCRIPTION");
			}

			return simpleSubscription;
		}

		public bool IsSkipAnimationEnabledWithVipLevel(bool showAlert)
		{
			var vipEnabled = _entity.Value<int>(false, "skip", "anim", "vip_lvl");
			// True when the player's VIP status is below the required one: vip_lvl 5 with
			// VipStatus 3 gives true and, if requested, an alert naming 5.
			var simpleVip = vipEnabled > GameMaster.Hero.Stats.VipStatus;

			if (simpleVip && showAlert)
            {
				AlertManager.Instance.ShowAlert("I_SKIP_ANIM_VIP", vipEnabled);
			}

			return simpleVip;
		}

		public bool IsSkipAvailableForThisBattle()
		{
			var info = GetBattleInfo;
			if (info == null) return false;

			// Listed modes allow skip; every other mode, including any not named here, falls
			// through to false.
			switch (info.Config.Mode)
			{
				case BattleModeType.Campaign:
				case BattleModeType.League:
				case BattleModeType.Winstreak:
				case BattleModeType.Unranked:
				case BattleModeType.BossChallenge:
				case BattleModeType.EventBoss:
					return true;

				case BattleModeType.Raid:
				case BattleModeType.Dungeon:
				case BattleModeType.Arena:
				case BattleModeType.ClanWarStage:
				case BattleModeType.GuildMonsterStage:
				case BattleModeType.Tutorial:
				case BattleModeType.CampaignPVP:
				case BattleModeType.GuildBattle:
				case BattleModeType.GuildFrontier:
				case BattleModeType.WildRaid:
				case BattleModeType.Yearevent2019Map:
				case BattleModeType.Yearevent2019Stage:
				case BattleModeType.Event2019Boss:
				case BattleModeType.Event2019Arena:
				case BattleModeType.WorldBossPVP:
				case BattleModeType.BetaTestBoss:
				case BattleModeType.CampaignBoss:
				case BattleModeType.DungeonExtreme:
				case BattleModeType.DungeonBrutal:
				case BattleModeType.GuildBossHunt:
				case BattleModeType.GuildBrawl:
				case BattleModeType.CustomInstance:
				case BattleModeType.PartyTower:
				case BattleModeType.CCBossHunt:
				case BattleModeType.CampaignPvE:
					return false;

				default:
					return false;
			}
		}

		public bool IsAutoAttackAvailableForThisBattle()
		{
			return true;
		}

		private bool IsSkipForward()
		{
			var info = GetBattleInfo;
			// True while BattlesWon is zero or less; with no battle info the lifted comparison
			// yields false.
			return info?.BattlesWon() <= 0;
		}

		public bool CanUseSkip(bool showAlerts)
		{
			if (!IsSkipAvailableForThisBattle()) return false;

			if (!QLTutorialManager.IsTutorialCompleted(TutorialType.Initial))
			{
                if (showAlerts)
                    AlertManager.Instance.ShowAlert("I_NO_SKIP_DURING_TUTORIAL");
				return false;
			}

			// Once a battle has been won, skip needs no further checks.
			if (!IsSkipForward()) return true;

			if (!IsSkipForwardEnabled())
			{
                if (showAlerts)
                    AlertManager.Instance.ShowAlert("I_NO_SKIP_FORWARD");
				return false;
			}

			// When both minimums are set, skip is refused only if the hero fails both, so either
			// level or VIP suffices. With hero_lvl 20, vip_lvl 3, level 15 and VIP 4, this check
			// and the next two pass, and skip is allowed.
			if (MinHeroLevelForSkipForward() > 0 && !IsSkipForwardEnabledWithHeroLevel() &&
				MinHeroLevelForSkipForwardWithVip() > 0 && !IsSkipForwardEnabledWithVipLevel())
			{
			    if (showAlerts)
                    AlertManager.Instance.ShowAlert(LexiconTags.I_REQUIRED_HIGHER_LEVEL_OR_VIP_STATUS,
				                MinHeroLevelForSkipForward(), MinHeroLevelForSkipForwardWithVip());
                return false;
            }

            // Only a hero-level minimum is set.
            if (MinHeroLevelForSkipForwardWithVip() == 0 && MinHeroLevelForSkipForward() > 0 && !IsSkipForwardEnabledWithHeroLevel())
            {
			    if (showAlerts)
                    AlertManager.Instance.ShowAlert("I_NO_SKIP_FORWARD_HERO_LEVEL", MinHeroLevelForSkipForward());
			    return false;
            }

            // Only a VIP minimum is set; with both minimums at zero, none of the three checks
            // applies.
            if (MinHeroLevelForSkipForward() == 0 && MinHeroLevelForSkipForwardWithVip() > 0 && !IsSkipForwardEnabledWithVipLevel())
            {
                if (showAlerts)
                    AlertManager.Instance.ShowAlert("I_NO_SKIP_FORWARD_VIP_LEVEL", MinHeroLevelForSkipForwardWithVip());
			    return false;
            }

			return true;
		}

		public bool CanUseAuto(bool showAlerts)
		{
			var info = GetBattleInfo;
			if (info == null) return false;

			// Below this level auto is refused with no alert, ahead of every other check.
			if (GameMaster.Hero.Stats.Level < GameMaster.Flags.MaxPlayerLevelForForcedAutoAttack)
				return false;

			if (!IsAutoAttackAvailableForThisBattle()) return false;

			if (QLTutorialManager.Instance != null && QLTutorialManager.Instance.IsAnyTutorialActive())
			{
				// During any tutorial, auto is allowed unless ForcedAutoAttackInTutorial is set,
				// and the skip and level checks below are bypassed.
				if (!GameMaster.Flags.ForcedAutoAttackInTutorial) return true;
				if (showAlerts)
                {
                    AlertManager.Instance.ShowAlert("I_NO_AUTO_BATTLE_DURING_TUTORIAL");
                }
				return false;
			}

			// Passes false so CanUseSkip's own alerts stay hidden; auto is blocked whenever skip
			// is usable, unless on_skip is 1.
			if (CanUseSkip(false) && !IsAutoEnabledWhenSkipActive())
			{
			    if (showAlerts)
                {
                    AlertManager.Instance.ShowAlert("I_NO_AUTO_BATTLE_WITH_SKIP");
                }
			    return false;
			}

			if (!IsAutoEnabledWithHeroLevel())
			{
			    if (showAlerts)
                    AlertManager.Instance.ShowAlert("I_NO_AUTO_BATTLE_HERO_LEVEL", MinHeroLevelAutoEnabled());
				return false;
			}

			return true;
		}
	}

    /// <summary>
    /// Moves the battle dots only when the Cataclysm setting is on; otherwise the transform keeps
    /// its existing local placement.
    /// </summary>
    public class BattleDotsOffset : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _position;
        [SerializeField]
        private Vector3 _angles;

        void OnEnable()
        {
            if (!GameplaySettings.Cataclysm.Get()) return;
            
            transform.localPosition = _position;
            transform.localEulerAngles = _angles;
        }
    }
}
