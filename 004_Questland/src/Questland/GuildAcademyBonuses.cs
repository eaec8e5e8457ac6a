/*
 * Reads guild academy bonus definitions from the static data tree and the hero's tribute
 * timestamps for each attribute, and uses them to drive one cooldown timer and a per-slot seen
 * flag for the tribute badge. A data policy on the timers node recomputes that timer and raises
 * GuildHouseAcademyBonusStatusChanged whenever the node is created or updated. Slot timestamps are
 * gathered into one dictionary keyed "attribute(index)". Both the badge check and the badge reset
 * read that dictionary, so the keys saved in GuildTributeBadgeSeen must keep that format.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Zenject;

namespace Questland
{
	public class GuildAcademyBonuses
	{
		private const string STATIC_GUILD_ACADEMY = "static_guild_academy";
		private const string GUILD_ACADEMY_TIMERS = "hero_guild_academy_timers";

		private readonly InterEntity _timers;

		[Inject]
		public GuildAcademyBonuses(IDataRoot root)
		{
			// The same two steps run on create and on update: recompute the shortest remaining
			// cooldown from fresh timestamps, then notify listeners on the next frame.
			root.Policies.Add(DataRoot.CreatePolicyPath(GUILD_ACADEMY_TIMERS, true),
				new Policy(new Policy.ExecuteOnCreate(() =>
				{
					UpdateGuildTributeTimers();
					GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseAcademyBonusStatusChanged);
				}),
				new Policy.ExecuteOnUpdate(() =>
				{
					UpdateGuildTributeTimers();
					GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseAcademyBonusStatusChanged);
				})));

			_timers = new InterEntity(false, DataRoot.TagData, GUILD_ACADEMY_TIMERS);
		}

		/// <summary>
		/// Returns the stored timestamp for slot index of attribute type, or 0 when the index is
		/// past the end of the list. The badge logic treats 0 as an expired slot.
		/// </summary>
		public double GetAttributeTimeStamp(string type, int index)
		{
			List<double> list = InterEntity.GetChildren(_timers, entity => entity.Value<double>(), type);

			if (index >= list.Count)
			{
				return 0d;
			}

			return list[index];
		}

		/// <summary>
		/// Builds one bonus for each child index of the static node, rereading the data on every
		/// call. Get returns null for an invalid child, and that null is added to the list as is.
		/// </summary>
		public List<GuildAcademyBonus> GetAll()
		{
			int childrenCount = new InterEntity(false, DataRoot.TagData, STATIC_GUILD_ACADEMY).ChildrenCount();

			var list = new List<GuildAcademyBonus>();

			for (int i = 0; i < childrenCount; i++)
			{
				list.Add(Get(i));
			}

			return list;
		}

		public GuildAcademyBonus Get(int id)
		{
			var entity = new InterEntity(false, DataRoot.TagData, STATIC_GUILD_ACADEMY, id);

			if (entity.IsValid)
			{
				return new GuildAcademyBonus(entity);
			}

			return null;
		}
		
		/// <summary>
		/// Scans a freshly built list and returns the first bonus whose attribute and level both
		/// match, or null if none does.
		/// </summary>
		public GuildAcademyBonus Get(string attribute, int level)
		{
			List<GuildAcademyBonus> all = GetAll();
			for (int index = 0; index < all.Count; index++)
			{
				if (all[index].Attribute == attribute && all[index].Level == level)
				{
					return all[index];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns 0 when no bonus has this attribute. Otherwise it returns the highest level, e.g.
		/// levels 1, 3 and 2 give 3.
		/// </summary>
		public int GetMaxLevel(string attribute)
		{
			List<GuildAcademyBonus> all = GetAll();

			int maxLevel = 0;
			for (int index = 0; index < all.Count; index++)
			{
				if (all[index].Attribute == attribute)
				{
					maxLevel = Mathf.Max(maxLevel, all[index].Level);
				}
			}

			return maxLevel;
		}

		/// <summary>
		/// Overwrites the seen flag of every slot. Expired slots become seen, which clears the
		/// badge. Slots still counting down become unseen, so CanTributeGuildAcademy reports them
		/// once they expire. It then restarts the cooldown with the shortest remaining time.
		/// </summary>
		public void MarkTributeSlotsUnseenAndResetTimer()
		{
			var badgeSeenDict = GameplaySettings.GuildTributeBadgeSeen.Get();
			var tributeSlotWithTimestampsDict = GetGuildTributeSlotsWithTimestamps();

			// 0 stands for "no running slot found yet", and GetMinimumSecondsLeft replaces it with
			// the first positive value.
			int minimumSecondsLeft = 0;
			foreach (var tributeSlotKeyValue in tributeSlotWithTimestampsDict.Each())
			{
				string uniqueKey = tributeSlotKeyValue.Key;
				double timestamp = tributeSlotKeyValue.Value;

				// A slot counts as expired when it has no timestamp (0 or less) or when its time
				// has already passed.
				bool isBadgeSeen = timestamp <= 0 || timestamp < Timer.Timestamp();
				badgeSeenDict[uniqueKey] = isBadgeSeen;

				int tributeSecondsLeft = GetSecondsLeftFromTimestamp(timestamp);
				minimumSecondsLeft = GetMinimumSecondsLeft(minimumSecondsLeft, tributeSecondsLeft);
			}

			ResetTributeSlotTimer(minimumSecondsLeft);
			GameplaySettings.GuildTributeBadgeSeen.Set(badgeSeenDict);

			GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseAcademyBonusStatusChanged);
		}

		/// <summary>
		/// Computes the same shortest remaining time as MarkTributeSlotsUnseenAndResetTimer but
		/// leaves the seen flags untouched. The data policy runs it.
		/// </summary>
		private void UpdateGuildTributeTimers()
		{
			int minimumSecondsLeft = 0;
			var tributeSlotWithTimestampsDict = GetGuildTributeSlotsWithTimestamps();
			foreach (var tributeSlotKeyValue in tributeSlotWithTimestampsDict)
			{
				double timestamp = tributeSlotKeyValue.Value;
				int tributeSecondsLeft = GetSecondsLeftFromTimestamp(timestamp);
				minimumSecondsLeft = GetMinimumSecondsLeft(minimumSecondsLeft, tributeSecondsLeft);
			}

			ResetTributeSlotTimer(minimumSecondsLeft);
		}

		/// <summary>
		/// Clamps at 0 and truncates toward zero. For example, timestamp 1000.7 at now 990 gives
		/// 10, and a past timestamp gives 0.
		/// </summary>
		private int GetSecondsLeftFromTimestamp(double timestamp)
		{
			return (int)Math.Max(0, timestamp - Timer.Timestamp());
		}

		/// <summary>
		/// Keeps the smallest positive value and ignores zeros: (0, 30) gives 30, (30, 12) gives
		/// 12, and (12, 0) stays 12. Folded over all slots, the result is 0 only when no slot is
		/// still running.
		/// </summary>
		private int GetMinimumSecondsLeft(int minimumnSecondsLeft, int currentSecondsLeft)
		{
			if (currentSecondsLeft > 0)
			{
				if (minimumnSecondsLeft == 0 || currentSecondsLeft < minimumnSecondsLeft)
				{
					minimumnSecondsLeft = currentSecondsLeft;
				}
			}

			return minimumnSecondsLeft;
		}

		/// <summary>
		/// Restarts the single shared cooldown. When it ends, the status event lets listeners check
		/// the badge again.
		/// </summary>
		private void ResetTributeSlotTimer(double secondsLeft)
		{
			Timer.ResetTimer(TimerType.GuildAcademyFirstTributeCooldown, secondsLeft, () =>
			{
				GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseAcademyBonusStatusChanged);
			});
		}

		/// <summary>
		/// True as soon as one slot is expired and its flag is false. A key missing from the saved
		/// flags leaves isBadgeSeen false through TryGetValue, so a slot that was never marked
		/// counts as unseen.
		/// </summary>
		public bool CanTributeGuildAcademy()
		{
			var badgeSeenDict = GameplaySettings.GuildTributeBadgeSeen.Get();
			var tributeSlotWithTimestampsDict = GetGuildTributeSlotsWithTimestamps();

			foreach (var tributeSlotKeyValue in tributeSlotWithTimestampsDict.Each())
			{
				string uniqueKey = tributeSlotKeyValue.Key;
				double timestamp = tributeSlotKeyValue.Value;

				bool isBadgeSeen;
				badgeSeenDict.TryGetValue(uniqueKey, out isBadgeSeen);

				if (timestamp <= 0 || timestamp < Timer.Timestamp())
				{
					if (!isBadgeSeen)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Several bonuses share an attribute at different levels. Each of them rereads the same
		/// timers and writes the same keys, so those entries collapse into one per slot.
		/// </summary>
		private Dictionary<string, double> GetGuildTributeSlotsWithTimestamps()
		{
			var tributeSlotsWithValues = new Dictionary<string, double>();

			List<GuildAcademyBonus> all = GetAll();
			for (int i = 0; i < all.Count; i++)
			{
				var attributeName = all[i].Attribute;

				GetTributeValuesByName(attributeName, ref tributeSlotsWithValues);
			}

			return tributeSlotsWithValues;
		}

		private void GetTributeValuesByName(string attributeName, ref Dictionary<string, double> tributeSlotsWithValues)
		{
			var timersByAttributeName = InterEntity.GetChildren(_timers, entity => entity.Value<double>(), attributeName);
			for (int i = 0; i < timersByAttributeName.Count; i++)
			{
				string uniqueKey = GetUniqueGuildTributeSlotKey(attributeName, i);
				tributeSlotsWithValues[uniqueKey] = timersByAttributeName[i];
			}
		}

		/// <summary>
		/// For example, attribute "attack" at index 2 gives "attack(2)".
		/// </summary>
		private string GetUniqueGuildTributeSlotKey(string attribute, int index)
		{
			return string.Format("{0}({1})", attribute, index);
		}
	}
}
