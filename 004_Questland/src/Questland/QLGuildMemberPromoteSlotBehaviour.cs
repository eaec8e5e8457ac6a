/*
 * A guild roster slot that shows one hero's level, name, power, rank and avatar, and forwards
 * promote or demote requests for that hero to its guild. Setup must run first, since it stores the
 * guild and hero ID that the other actions use.
 */
using TMPro;
using UnityEngine;
namespace Questland
{
	public class QLGuildMemberPromoteSlotBehaviour : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _level;
		[SerializeField]
		private TextMeshProUGUI _name;
		[SerializeField]
		private TextMeshProUGUI _power;
		[SerializeField]
		private TextMeshProUGUI _rank;
		[SerializeField]
		private QLHeroInfoAvatarBehaviour _avater;
		[SerializeField]
		private GameObject _optionsParent;
		private int _heroID;
		private Guild _guild;
		/// <summary>
		/// Moves one step toward Owner by subtracting one, but returns the rank unchanged when the
		/// result would be Owner or beyond, so a member one step below Owner stays where they are.
		/// </summary>
		private static GuildRankType PromoteRank(GuildRankType currentRank)
		{
			int promotedRank = (int)(currentRank - 1);
			return (GuildRankType)((promotedRank > (int)GuildRankType.Owner) ? promotedRank : ((int)currentRank));
		}
		private static GuildRankType DemoteRank(GuildRankType currentRank)
		{
			// Adds one, and keeps the current rank if that would reach COUNT, so the last rank
			// stays put.
			int demotedRank = (int)(currentRank + 1);
			return (GuildRankType)((demotedRank < (int)GuildRankType.COUNT) ? demotedRank : ((int)currentRank));
		}
		public void Setup(HeroInfo hero, Guild guild)
		{
			_guild = guild;
			// A null hero still fills the slot: ID and numbers become 0 and the texts become
			// empty.
			_heroID = ((hero != null) ? hero.ID : 0);
			_level.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", new object[]
			{
				(hero != null) ? hero.Level : 0
			});
			_name.text = ((hero != null && hero.Name != null) ? hero.Name : string.Empty);
			_power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", new object[]
			{
				(hero != null) ? hero.Power : 0
			});
			_avater.SetupAvatar((hero != null) ? hero.ID : 0);
			_rank.text = ((hero != null) ? hero.GuildRank.ToString() : string.Empty);
		}
		public void PromoteMember()
		{
			if (_guild == null)
			{
				return;
			}
			// The member is looked up again by ID, so the rank change starts from the guild's
			// current rank, not the one shown at Setup.
			HeroInfo member = _guild.GetMember(_heroID);
			if (member == null)
			{
				return;
			}
			// A failed edit shows the error string as given, without a Lexicon lookup.
			_guild.EditMember(_heroID, member.GuildRank - 1, delegate(bool success, string error)
			{
				if (!success)
				{
					AlertManager.Instance.ShowUntranslatedAlert(error);
				}
			});
		}
		public void DemoteMember()
		{
			if (_guild == null)
			{
				return;
			}
			HeroInfo member = _guild.GetMember(_heroID);
			if (member == null)
			{
				return;
			}
			_guild.EditMember(_heroID, member.GuildRank + 1, delegate(bool success, string error)
			{
				if (!success)
				{
					AlertManager.Instance.ShowUntranslatedAlert(error);
				}
			});
		}
		public void ShowHero()
		{
			GameMaster.World.HeroProfiles.Show(_heroID, false, null, null);
		}
		public void ShowOptions()
		{
			_optionsParent.SetActive(true);
		}
		public void HideOptions()
		{
			_optionsParent.SetActive(false);
		}
	}
}
