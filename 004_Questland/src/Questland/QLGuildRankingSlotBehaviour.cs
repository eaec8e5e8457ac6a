/*
 * Fills one guild ranking row from a HallOfFameGuildPosition: name, level, optional rank, power,
 * event points with a fame icon, and a banner avatar. The position given to SetValues is kept so
 * ShowDetails can later request that guild's data and open the guild preview popup when the
 * request answers. Calling ShowDetails before any SetValues only logs.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLGuildRankingSlotBehaviour : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _name = null;

		[SerializeField]
		private TextMeshProUGUI _levelLabel = null;

		[SerializeField]
		private TextMeshProUGUI _rankLabel = null;

		[SerializeField]
		private TextMeshProUGUI _powerLabel = null;

		[SerializeField]
		private TextMeshProUGUI _eventPointsLabel = null;

		[SerializeField]
		private Transform _bannerParent = null;

		private QLGuildBannerAvatarBehaviour _bannerAvatar;

		private HallOfFameGuildPosition _position;

		private QLGuildBannerAvatarBehaviour GetBanner()
		{
			// Creates the banner avatar under _bannerParent on first use and reuses it afterwards,
			// so repeated SetValues calls on a recycled row don't add more avatars.
			return _bannerAvatar ?? (_bannerAvatar = ResourceLoader.CreateBannerAvatar(_bannerParent));
		}

		public void SetValues(HallOfFameGuildPosition position)
		{
			_position = position;
			Guild guild = position.Guild;
			_name.text = guild.Name;
			_levelLabel.text = Lexicon.GetByTextTag("L_GUILD_LEVEL", guild.Level);
			// The rank label is optional on the prefab; rows without one skip the position.
			if (_rankLabel != null)
			{
				_rankLabel.text = position.Position.ToString();
			}
			_powerLabel.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", StringFormatter.StatNumber(guild.Power));
			_eventPointsLabel.text = QLTextIconGetter.GetIconString(QLTextIconType.Fame) + " " + StringFormatter.StatNumber(position.EventPoints);
			GetBanner().Setup(guild);
		}

		public void ShowDetails()
		{
			if (_position == null)
			{
				GLog.Info("Could not show details: position is not set");
			}
			else
			{
				// The popup opens only in the request callback and shows whichever guild _position
				// holds at that moment.
				GameMaster.Network.SendRequest(new GuildGetGuildRequest(_position.Guild.ID), delegate
				{
					PopupManager.Instance.ShowPopup(PopupType.GuildPreview, _position.Guild);
				});
			}
		}
	}
}
