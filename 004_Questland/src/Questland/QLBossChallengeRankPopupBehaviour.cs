/*
 * Shows a boss challenge ranking summary: boss name and avatar, yesterday's best score, the
 * player's rank and the all-time best, filled from the Config passed to Show along with victory
 * music. Each value is inserted into a lexicon text chosen by a serialized tag.
 */
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class QLBossChallengeRankPopupBehaviour : GenericPopupBehaviour
	{
		[SerializeField] private TMPro.TextMeshProUGUI _bossName;
		[SerializeField] private TMPro.TextMeshProUGUI _yesterdayBest;
		[SerializeField] private TMPro.TextMeshProUGUI _rank;
		[SerializeField] private TMPro.TextMeshProUGUI _allTimeBest;
		[SerializeField] private QLChallengeBossAvatarGetter _avatar;

		[SerializeField] private string _yesterdayBestTranslateTag;
		[SerializeField] private string _rankTranslateTag;
		[SerializeField] private string _allTimeBestTranslateTag;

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

			_avatar.ForceAvatar(config.AvatarID);
			_allTimeBest.text = Lexicon.GetByTextTag(_allTimeBestTranslateTag, StringFormatter.StatNumber(_config.AllTimeBest, false));
			_bossName.text = config.BossName ?? string.Empty;
			// A rank of 0 or below is shown as "-" instead of a number.
			_rank.text = Lexicon.GetByTextTag(_rankTranslateTag, config.Rank > 0 ? StringFormatter.StatNumber(config.Rank, false) : "-");
			_yesterdayBest.text = Lexicon.GetByTextTag(_yesterdayBestTranslateTag, StringFormatter.StatNumber(config.YesterDayBestScore, false));
		}

		public void ClostButtonTapped()
		{
			CloseSelf();
		}

		public class Config
		{
			public string BossName;
			public int YesterDayBestScore;
			public int Rank;
			public int AllTimeBest;
			public int AvatarID;
		}
	}
}
