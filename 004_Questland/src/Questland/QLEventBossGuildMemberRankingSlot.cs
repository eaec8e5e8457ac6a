/*
 * Fills one row of the guild boss damage ranking from a GuildMemberBossRankPosition. Rank, damage
 * score and attack count come from the position, and fame level comes from the guild member
 * record. Name, level, avatar and power come from a hero avatar fetched asynchronously, so these
 * fields are first blanked and filled again when the fetch returns. The local hero's row gets its
 * own text colors and hides the objects in _toDisableWhenOurSlot.
 */
namespace Questland
{
	using UnityEngine;
	using Tornelia.Stone;
	using Tornelia.Stone.Extensions;
	using Zenject;

	public class QLEventBossGuildMemberRankingSlot : MonoBehaviour
	{
		#pragma warning disable 0649

		[SerializeField]
		private QLHeroInfoAvatarBehaviour _avatarBehaviour;
		[SerializeField]
		private TMPro.TextMeshProUGUI _name;
		[SerializeField]
		private TMPro.TextMeshProUGUI _level;
		[SerializeField]
		private TMPro.TextMeshProUGUI _score;
		[SerializeField]
		private TMPro.TextMeshProUGUI _attacks;
		[SerializeField]
		private TMPro.TextMeshProUGUI _fameLevel;
		[SerializeField]
		private TMPro.TextMeshProUGUI _power;
		[SerializeField]
		private TMPro.TextMeshProUGUI _orderNumber;
		[SerializeField]
		private Color _colorForTextsOnOurSlot;
		[SerializeField]
		private Color _colorForTextsOnOtherSlot;
		[SerializeField]
		private Color _colorForPowerAndFameOnOtherSlot;
		[SerializeField]
		private GameObject[] _toDisableWhenOurSlot;

		#pragma warning restore 0649

		/// <summary>
		/// Null until the avatar for the current position arrives; until then the name, level,
		/// avatar and power steps show blanks.
		/// </summary>
		private HeroAvatar _heroProfile;
		private HeroInfo _member;
		private GuildMemberBossRankPosition _position;
		private Guild _guild;

		public void SetupSlot(GuildMemberBossRankPosition position)
		{
			_position = position;
			// The guild is resolved on every setup. A null position leaves no member, and the
			// null checks below handle it.
			_guild = Di.Resolve<Guilds>().GetMyGuild();
			_member = (_guild != null && _position != null) ? _guild.GetMember(_position.PlayerId) : null;
			
			SetupOurSlot();
			SetupAttacks();
			SetupDoneDamage();
			SetupFameLevel();
			SetupSlotOrder();
			SetupProfileData();
		}

		private void SetupSlotOrder()
		{
			if (_position == null)
			{
				if (_orderNumber != null)
				{
					_orderNumber.gameObject.Deactivate();
				}
				return;
			}
			
			// Position 3, for example, is shown as "#3".
			_orderNumber.text = string.Format("#{0}", _position.Position);
		}

		private void SetupDoneDamage()
		{
			// A null position shows a score of 0.
			_score.text = StringFormatter.StatNumber(_position?.Score ?? 0, false);
		}

		private void SetupAttacks()
		{
			_attacks.text = _position != null ? Lexicon.GetByTextTag("I_ATTACKS_GUILD_MEMBER_BOSS_RANKING", _position.AttacksCount) : string.Empty;
		}

		private void SetupProfileData()
		{
			// Cleared first, so a reused slot does not show the previous player's profile while
			// the new one loads.
			_heroProfile = null;
			SetupName();
			SetupLevel();
			SetupAvatar();
			SetupPower();

			
			if (_position == null)
			{
				return;
			}
			
			// The position is captured by reference. If the slot is set up with another position
			// before the callback runs, the older avatar is dropped.
			var requestedPosition = _position;
			HeroAvatars.Get(_position.PlayerId, (avatar) => {
				if (_position != requestedPosition)
				{
					return;
				}
				_heroProfile = avatar;
				SetupName();
				SetupLevel();
				SetupAvatar();
				SetupPower();
			});
		}

		private void SetupFameLevel()
		{
			if (_member == null || _guild == null)
			{
				_fameLevel.text = string.Empty;
				return;
			}

			_fameLevel.text = Lexicon.GetByTextTag("I_FAME_LEVEL_SHORTCUT", _member.FameLevel, QLTextIconGetter.GetIconString(QLTextIconType.Fame));
			// The local hero's row uses its own color; other rows use the separate power and fame
			// color.
			_fameLevel.color = _member.ID == (long)GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorForPowerAndFameOnOtherSlot;
		}

		private void SetupPower()
		{
			if (_heroProfile == null)
			{
				_power.text = string.Empty;
				return;
			}

			_power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", StringFormatter.StatNumber(_heroProfile.Power, false));
			_power.color = _heroProfile.ID == (long)GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorForPowerAndFameOnOtherSlot;
		}

		private void SetupOurSlot()
		{
			for (int i = 0, count = _toDisableWhenOurSlot.Length; i < count; i++)
			{
				var go = _toDisableWhenOurSlot[i];
				// The objects stay active unless this row belongs to the local hero. A null
				// position also leaves them active.
				go.ChangeActive(_position == null || _position.PlayerId != (long)GameMaster.Hero.ID);
			}
		}

		private void SetupScores()
		{
			if (_position == null)
			{
				_score.text = string.Empty;
				return;
			}
			
			_score.text = StringFormatter.StatNumber(_position.Score, false);
			// The mesh is rebuilt so the bounds measure the new text. The rect is then sized to
			// that width plus 5, or to 5 for empty text.
			_score.ForceMeshUpdate();
			var width = string.IsNullOrEmpty(_score.text) ? 0 : _score.bounds.size.x;
			width += 5f;
			_score.rectTransform.SetUIWidth(width);
		}

		private void SetupAvatar()
		{
			// These steps also run from the avatar callback, which can arrive after the slot is
			// destroyed.
			if (this == null || this.Destroyed())
			{
				return;
			}
			// Passes 0 when no profile has loaded.
			_avatarBehaviour.SetupAvatar(_heroProfile != null ? _heroProfile.ID : 0);
		}

		private void SetupName()
		{
			if (this == null || this.Destroyed())
			{
				return;
			}
			var color = (_heroProfile != null && _heroProfile.ID == (long)GameMaster.Hero.ID) ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
			_name.color = color;
			_name.text = _heroProfile != null ? _heroProfile.Name : string.Empty;
		}

		private void SetupLevel()
		{
			if (this == null || this.Destroyed())
			{
				return;
			}
			var color = (_heroProfile != null && _heroProfile.ID == (long)GameMaster.Hero.ID) ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
			_level.color = color;
			// The uppercased level shortcut is joined directly to the level number.
			_level.text =  _heroProfile != null ? Lexicon.GetByTextTag("T_LEVEL_SHORTCUT").ToUpper() + _heroProfile.Level : string.Empty;
		}
	}
}
