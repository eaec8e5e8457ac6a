/*
 * Renders one member row of the guild statistics popup and the stat lines inside it. Set stores
 * the stats and the mode and fills in the name and last-activity text. It then builds the
 * individual and guild stat lists from pooled QLGuildStatSubSlot instances, sets the rank icon and
 * avatar, and relabels the column headers for the mode. Sub-slots are created only when a row
 * needs more than it already has, and are hidden rather than destroyed when fewer are needed.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLGuildStatSlot : MonoBehaviour
	{
		/// <summary>
		/// The second value is wrapped in a green color tag after the first.
		/// </summary>
		private const string FORMAT_BETTER_STAT = "{0} <color=#A8ED20FF>({1})</color>";

		[SerializeField] private TextMeshProUGUI _textOnline = null;
		[SerializeField] private TextMeshProUGUI _textName = null;
		[SerializeField] private QLHeroInfoAvatarBehaviour _avatarComponent = null;
		[SerializeField] private QLGuildRankImageComponent _rankComponent = null;
		[SerializeField] private TextMeshProUGUI _textAllTime = null;
		[SerializeField] private TextMeshProUGUI _textCurrent = null;
		[SerializeField] private Transform _basicStatParent;
		[SerializeField] private Transform _advencedStatParent;
		[SerializeField] private QLGuildStatSubSlot _prefabSubSlot = null;

		private GuildMemberStats _stat = null;
		private Guilds _guilds;

		private QLGuildStatPopup.StatsMode _mode;

		/// <summary>
		/// Sub-slot pools are kept across Set calls, and index i always holds the i-th stat line.
		/// </summary>
		private readonly List<QLGuildStatSubSlot> _basicStatSlots = new List<QLGuildStatSubSlot>();
		private readonly List<QLGuildStatSubSlot> _advancedStatSlots = new List<QLGuildStatSubSlot>();

		private void Awake()
		{
			Di.TryResolve(ref _guilds);
		}

		public void Set(GuildMemberStats stat, QLGuildStatPopup.StatsMode mode)
		{
			_stat = stat;
			_mode = mode;
			// A null stat leaves the row showing whatever it showed before.
			if (_stat == null)
			{
				Log.Message(MessageType.Warning, "GuildMemberStats object is equal null");
				return;
			}
			_textOnline.text = _stat.Hero.LastActive().ToUpperInvariant();
			_textName.text = _stat.Hero.Name;

			SetupBasicStats();
			SetupAdvencedStats();
			SetupRankIcon();
			SetupAvatar();
			UpdateTexts();
		}

		/// <summary>
		/// A member not found in my guild, or no guild at all, falls back to the lowest (Member) rank icon.
		/// </summary>
		private void SetupRankIcon()
		{
			Guild guild = _guilds.GetMyGuild();
			HeroInfo member = guild == null ? null : guild.GetMember(_stat.Hero.ID);
			GuildRankType rank = member == null ? GuildRankType.Member : member.GuildRank;
			_rankComponent.Set(rank);
		}

		private void SetupAvatar() { _avatarComponent.SetupAvatar(_stat.Hero.ID); }

		private void UpdateTexts()
		{
			_textAllTime.text =
				_mode == QLGuildStatPopup.StatsMode.All
					? Lexicon.GetByTextTag("T_GUILD_STAT_POPUP_INFO_ALL_TIME")
					: Lexicon.GetByTextTag("T_GUILD_STAT_POPUP_INFO_PREVIOUS_WEEK");
			_textCurrent.text =
				_mode == QLGuildStatPopup.StatsMode.All
					? Lexicon.GetByTextTag("T_GUILD_STAT_POPUP_CURRENT_GUILD")
					: Lexicon.GetByTextTag("T_GUILD_STAT_POPUP_CURRENT_WEEK");
		}

		private void SetupBasicStats()
		{
			List<GuildMemberStat> stats = _stat.GetStatOfType(GuildMemberStatType.Individual);
			// The loop runs over the larger count so leftovers from an earlier row get hidden. For
			// example, 5 pooled slots and 3 stats hide slots 3 and 4.
			int subSlotCount = Mathf.Max(stats.Count, _basicStatSlots.Count);

			for (int ii = 0; ii < subSlotCount; ++ii)
			{
				if (ii >= stats.Count)
				{
					_basicStatSlots[ii].Set(null, null, null);
					continue;
				}

				GuildMemberStat stat = stats[ii];
				// Progress is appended only in Current mode, and only when this week beats last
				// week.
				bool isThisWeekBetterThanLast = stat.IsThisWeekBetterThanLast() && _mode == QLGuildStatPopup.StatsMode.Current;
				string statCenter = isThisWeekBetterThanLast
					? string.Format(FORMAT_BETTER_STAT,
						StringFormatter.StatNumber(stat.ThisWeekStat, false),
						StringFormatter.StatNumber(stat.ThisWeekProgress, true))
					: StringFormatter.StatNumber(stat.ThisWeekStat, false);
				QLGuildStatSubSlot slot = GetBasicSlot(ii);
				// The empty center value makes the sub-slot widen its right text.
				slot.Set(stat.GetNameForStat, string.Empty, statCenter);
			}
		}

		private void SetupAdvencedStats()
		{
			List<GuildMemberStat> stats = _stat.GetStatOfType(GuildMemberStatType.Guild);
			int subSlotCount = Mathf.Max(stats.Count, _advancedStatSlots.Count);

			for (int ii = 0; ii < subSlotCount; ++ii)
			{
				if (ii >= stats.Count)
				{
					_advancedStatSlots[ii].Set(null, null, null);
					continue;
				}

				GuildMemberStat stat = stats[ii];
				// Current mode shows previous week then this week. All shows all-time then current
				// guild, which matches the headers set in UpdateTexts.
				int centerStat = _mode == QLGuildStatPopup.StatsMode.Current ? stat.PrevWeekStat : stat.AllTimeStat;
				int rightStat = _mode == QLGuildStatPopup.StatsMode.Current ? stat.ThisWeekStat : stat.ThisGuildStat;

				QLGuildStatSubSlot slot = GetAdvencedSlot(ii);
				slot.Set(stat.GetNameForStat,
					StringFormatter.StatNumber(centerStat, false),
					StringFormatter.StatNumber(rightStat, false));
			}
		}

		private QLGuildStatSubSlot GetBasicSlot(int index)
		{
			// Indexes arrive in ascending order, so the index never exceeds the count and one Add
			// brings the pool up to it.
			if (index >= _basicStatSlots.Count)
			{
				_basicStatSlots.Add(Instantiate(_prefabSubSlot, _basicStatParent, false));
			}

			return _basicStatSlots[index];
		}

		private QLGuildStatSubSlot GetAdvencedSlot(int index)
		{
			if (index >= _advancedStatSlots.Count)
			{
				_advancedStatSlots.Add(Instantiate(_prefabSubSlot, _advencedStatParent, false));
			}

			return _advancedStatSlots[index];
		}

		public void OnClickDetails()
		{
			GameMaster.World.HeroProfiles.Show(_stat.Hero.ID);
		}
	}

	public class QLGuildStatSubSlot : MonoBehaviour
	{
		private const float MIN_WIDTH = 100f;
		private const float MAX_WIDTH = 200f;

		[SerializeField] private GameObject _bgObj;
		[SerializeField] private TextMeshProUGUI _textStatType;
		[SerializeField] private TextMeshProUGUI _textStatCenter;
		[SerializeField] private TextMeshProUGUI _textStatRight;

		public void Set(string statType, string statCenter, string statRight)
		{
			// A line with no name or no right value hides itself. This is how SetupBasicStats and
			// SetupAdvencedStats clear unused pool entries.
			if (string.IsNullOrEmpty(statType) || string.IsNullOrEmpty(statRight))
			{
				gameObject.ChangeActive(false);
				return;
			}

			_textStatType.text = statType;
			_textStatCenter.text = statCenter;
			_textStatRight.text = statRight;

			// With no center value the right text takes the full 200 units; otherwise it takes
			// 100.
			bool noSecondRight = string.IsNullOrEmpty(statCenter);
			_textStatRight.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
				noSecondRight ? MAX_WIDTH : MIN_WIDTH);

			gameObject.ChangeActive(true);
			// The background alternates by sibling index and shows on even positions, which
			// stripes the list.
			_bgObj.ChangeActive(transform.GetSiblingIndex() % 2 == 0);
		}
	}
}
