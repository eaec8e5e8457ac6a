/*
 * Shows the result of a boss challenge run: damage score, today's and all-time best with signed
 * differences, experience and reward count, and an animated hero level bar. Show plays the victory
 * music, fills all fields from the passed Config, then runs the base show. The claim button reads
 * "claim" and blinks only when the reward holds items or currencies. ClaimRewards closes the
 * popup, then hands control to the reward display, the OnClose callback, or the world screen, in
 * that order of preference.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLBossChallengeDamagePopupBehaviour : GenericPopupBehaviour
	{
		[SerializeField] private TMPro.TextMeshProUGUI _bossName;
		[SerializeField] private TMPro.TextMeshProUGUI _bossLevel;
		[SerializeField] private TMPro.TextMeshProUGUI _todayBest;
		[SerializeField] private TMPro.TextMeshProUGUI _score;
		[SerializeField] private TMPro.TextMeshProUGUI _allTimeBest;
		[SerializeField] private QLButtonLoader _claimButton;
		[SerializeField] private TMPro.TextMeshProUGUI _experience;
		[SerializeField] private TMPro.TextMeshProUGUI _rewardCount;
		[SerializeField] private Color _scoreBetter;
		[SerializeField] private Color _scoreWorse;
		[SerializeField] private QLProgressBar _levelProgress;
		[SerializeField] private TMPro.TextMeshProUGUI _labelLevelUp;
		[SerializeField] private TMPro.TextMeshProUGUI _heroLevel;
		[SerializeField] private GameObject _newHighScore;

		[SerializeField] private string _todayBestTranslateTag;
		[SerializeField] private string _scoreTranslateTag;
		[SerializeField] private string _allTimeBestTranslateTag;
		[SerializeField] private string _bossLevelTranslateTag;

		private Config _config;

		public override TweenBase Show(object parameter)
		{
			Audio.PlayBattleWonMusic();
			Setup(parameter as Config);

			return base.Show(parameter);
		}

		private void Setup(Config config)
		{
			if (config == null)
			{
				return;
			}

			_config = config;

			// The high-score marker appears only when this damage is strictly greater than the
			// previous all-time best.
			_newHighScore.ChangeActive(config.Damage > _config.PrevAllTimeBest);
			_allTimeBest.text = Lexicon.GetByTextTag(_allTimeBestTranslateTag, StringFormatter.StatNumber(_config.PrevAllTimeBest, false));
			_bossName.text = config.BossName ?? string.Empty;
			_score.text = Lexicon.GetByTextTag(_scoreTranslateTag, StringFormatter.StatNumber(config.Damage, false));
			_todayBest.text = Lexicon.GetByTextTag(_todayBestTranslateTag, StringFormatter.StatNumber(config.PreviousDamage, false));
			_bossLevel.text = Lexicon.GetByTextTag(_bossLevelTranslateTag, config.BossLevel.ToString());
			_experience.text = config.Reward != null ? StringFormatter.StatNumber(config.Reward.ExperienceReward, true) : 0.ToString();
			_rewardCount.text = $"x{config.RewardsCount}";
			_heroLevel.text = GameMaster.Hero.Stats.Level.ToString();
			_claimButton.IsEnabled = true;

			if (config.Reward != null && config.Reward.GetAllItemsIncludingCurrencies().Count > 0)
			{
				_claimButton.UpdateContent(Lexicon.GetByTextTag("B_CLAIM"));
				_claimButton.IsBlinkActive = true;
			}
			else
			{
				_claimButton.UpdateContent(Lexicon.GetByTextTag("B_CLOSE"));
				_claimButton.IsBlinkActive = false;
			}

			// The difference is appended in the better or worse colour, e.g. damage 1500 against a
			// previous 1200 appends +300 in the better colour. A difference of 0 appends nothing.
			long difference = config.Damage - config.PreviousDamage;
			if (difference != 0)
			{
				_todayBest.text += $"  <{StringFormatter.GetColorHash(difference > 0 ? _scoreBetter : _scoreWorse)}>({StringFormatter.StatNumber(difference, true)})";
			}

			difference = config.Damage - config.PrevAllTimeBest;
			if (difference != 0)
			{
				_allTimeBest.text += $"  <{StringFormatter.GetColorHash(difference > 0 ? _scoreBetter : _scoreWorse)}>({StringFormatter.StatNumber(difference, true)})";
			}

			SetupExpoints();
		}

		/// <summary>
		/// The popup closes first. A reward is then shown and given OnClose to call later; without
		/// a reward, OnClose runs directly; with neither, the world screen opens.
		/// </summary>
		public void ClaimRewards()
		{
			CloseSelf();

			if (_config != null && _config.Reward != null)
			{
				_config.Reward.Show(_config.OnClose);
				return;
			}

			if (_config != null && _config.OnClose != null)
			{
				_config.OnClose.Invoke();
				return;
			}

			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
		}

		public void ShowBattleLog()
		{
			PopupManager.Instance.ShowPopup(PopupType.BattleLogNew);
		}

		/// <summary>
		/// Sets up the level bar; it runs from Setup only after _config has been assigned. At max
		/// level the bar is shown full and no tween runs.
		/// </summary>
		private void SetupExpoints()
		{
			_labelLevelUp.text = string.Empty;
			_levelProgress.Value = 0;

			if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
			{
				return;
			}

			if (GameMaster.Hero.Stats.MaxLevelReached)
			{
				_labelLevelUp.text = Lexicon.GetByTextTag("I_MAX_LEVEL_REACHED");
				_levelProgress.Value = 1;
				return;
			}

			// Experience counts are measured from the start of the previous level. For example,
			// PrevExperience 900, a reward of 200 and a level start of 800 give 300; a next level
			// at 1000 gives a span of 200. Since 300 ≥ 200, a level-up is shown.
			int experiencesPrev = GameMaster.Hero.Stats.PrevExperience + (_config.Reward != null ? _config.Reward.ExperienceReward : 0) - GameMaster.Hero.Stats.PrevExperiencePreviousLevel;
			int experiencesMax = GameMaster.Hero.Stats.PrevExperienceNextLevel - GameMaster.Hero.Stats.PrevExperiencePreviousLevel;
			bool levelUp = experiencesPrev >= experiencesMax;

			if (experiencesPrev > experiencesMax)
			{
				experiencesPrev = experiencesMax;
			}

			_levelProgress.Value = GameMaster.Hero.Stats.NextLevelProgressBeforeBattle;

			// The tween starts from the pre-battle progress and runs to full on a level-up, or to
			// the ratio otherwise (e.g. 150/200 = 0.75). It waits 1 second, lasts 1 second, and
			// uses unscaled time so a paused time scale does not stop it.
			new TweenProgressBar(_levelProgress, _levelProgress.Value, levelUp ? 1 : (float)experiencesPrev / experiencesMax)
			{
				Time = 1,
				UnscaledTime = true,
				Delay = 1,
				OnFinish = () =>
				{
					// The level-up label appears only after the bar has finished filling.
					if (levelUp)
					{
						_labelLevelUp.text = Lexicon.Get(LexiconTags.I_LEVEL_UP).ToUpper();
					}
				},
			}.Play();
		}

		/// <summary>
		/// Passed to Show. Damage and PreviousDamage are the current run and today's earlier best,
		/// and PrevAllTimeBest is the all-time best before this run.
		/// </summary>
		public class Config
		{
			public string BossName;
			public int BossLevel;
			public long Damage;
			public long PreviousDamage;
			public Action OnClose;
			public int RewardsCount;
			public Reward Reward;
			public int PrevAllTimeBest;
		}
	}
}
