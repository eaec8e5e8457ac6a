/*
 * Fills one row of a guild boss attack log with the attacker's avatar, a localized line naming the
 * player and damage score in configured colours, and the time since the attack. Setup(log) hides
 * the row for a null log; otherwise it fetches the hero avatar asynchronously and only fills and
 * activates the row when that arrives, so the label can use the hero's name.
 */
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLEventBossGuildAttackLogSlotBehaviour : MonoBehaviour
	{
		[SerializeField] private QLHeroInfoAvatarBehaviour _avatarBehaviour;
		[SerializeField] private TextMeshProUGUI _logLabel;
		[SerializeField] private TextMeshProUGUI _timeSinceAttack;
		[SerializeField] private Color _nameColor;
		[SerializeField] private Color _damageColor;

		private GuildBossAttackLog _log;
		private HeroAvatar _heroAvatar;

		public void Setup(GuildBossAttackLog log)
		{
			_log = log;
			
			if (_log == null)
			{
				gameObject.Deactivate();
				return;
			}

			HeroAvatars.Get(_log.PlayerId, avatar =>
			{
				// Guards against the slot being destroyed before the avatar request returns.
				if (this == null || this.Destroyed())
				{
					return;
				}

				_heroAvatar = avatar;
				Setup();
				gameObject.Activate();
			});
		}

		private void Setup()
		{
			SetupLogLabel();
			SetupAvatar();
			SetupTimeSinceAttack();
		}

		private void SetupTimeSinceAttack()
		{
			if (_log == null)
			{
				_timeSinceAttack.text = string.Empty;
				return;
			}

			_timeSinceAttack.text = _log.GetTimeTillNow();
		}

		private void SetupAvatar()
		{
			if (_avatarBehaviour == null || _avatarBehaviour.Destroyed())
			{
				return;
			}

			if (_log == null)
			{
				_avatarBehaviour.gameObject.Deactivate();
				return;
			}

			_avatarBehaviour.gameObject.Activate();
			_avatarBehaviour.SetupAvatar(_log.PlayerId);
		}

		public void SetupLogLabel()
		{
			// Without the fetched hero avatar there is no name to insert, so the label is left
			// empty.
			if (_log == null || _heroAvatar == null)
			{
				_logLabel.text = string.Empty;
				return;
			}

			// Colours are passed as RGBA hex strings for the localized format to embed.
			_logLabel.text = Lexicon.GetByTextTag(
				"I_GUILD_EVENT_BOSS_LOG_FORMAT",
				_heroAvatar.Name,
				StringFormatter.StatNumber(_log.Score),
				ColorUtility.ToHtmlStringRGBA(_nameColor),
				ColorUtility.ToHtmlStringRGBA(_damageColor));
		}
	}
}
