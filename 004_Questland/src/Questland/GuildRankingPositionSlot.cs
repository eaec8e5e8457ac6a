/*
 * Fills one row of a guild ranking list, either as a promotion or demotion separator or as a guild
 * entry with rank, score, score icon, name, level, banner and a promote or demote marker.
 * SetupAsSlot stores the position and ranking setup, then runs each Setup step, and each step
 * reads those stored fields. Name, level and banner are filled later by an asynchronous guild
 * lookup, and the stored requested id lets a reused slot ignore an answer meant for the guild it
 * showed before. Rows of the hero's own guild get their own text color and hide the objects in
 * _toDisableWhenOurSlot.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class GuildRankingPositionSlot : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _level;
		[SerializeField] private TextMeshProUGUI _score;
		[SerializeField] private TextMeshProUGUI _rank;

		[SerializeField] private Image _iconOfScores;
		[SerializeField] private GameObject _upArrow;
		[SerializeField] private GameObject _downArrow;

		[SerializeField] private UUITextMeshProColorPalette _rankingPalette;

		/// <summary>
		/// Shown only on rows of other guilds: hidden when the row's guild id equals the hero's
		/// guild id.
		/// </summary>
		[SerializeField] private GameObject[] _toDisableWhenOurSlot;
		[SerializeField] private Color _colorForTextsOnOurSlot;
		[SerializeField] private Color _colorForTextsOnOtherSlot;

		[SerializeField] private RectTransform _bannerParent;

		/// <summary>
		/// SetupAsSeparator activates exactly one of these three layouts; SetupAsSlot activates the
		/// normal one, but only when _normalSlot is assigned.
		/// </summary>
		[SerializeField] private GameObject _normalSlot;
		[SerializeField] private GameObject _promotionSlot;
		[SerializeField] private GameObject _demotionSlot;

		private GuildRankingPosition _rankingPosition;
		/// <summary>
		/// Created on first use by GetBanner, then reused by later Setup calls.
		/// </summary>
		private QLGuildBannerAvatarBehaviour _bannerAvatar;
		private GuildsRankingsSetting.RankingSetup _setup;

		private Guilds _guilds;
		/// <summary>
		/// Id from the latest lookup request; the callback compares against it so that a slot
		/// recycled for another guild drops a late answer for the old one.
		/// </summary>
		private int _requestedGuildId;
		
		public enum Status
		{
			Normal,
			ToPromote,
			ToDemote
		}

		/// <summary>
		/// Resolved from the container on first access and then cached.
		/// </summary>
		private Guilds Guilds => _guilds ?? (_guilds = Di.Resolve<Guilds>());
		
		public void SetupAsSeparator(bool promotion)
		{
			if (promotion)
			{
				_normalSlot.SetActive(false);
				_demotionSlot.SetActive(false);
				_promotionSlot.SetActive(true);
			}
			else
			{
				_normalSlot.SetActive(false);
				_promotionSlot.SetActive(false);
				_demotionSlot.SetActive(true);
			}
		}

		/// <summary>
		/// A null position or setup only logs a warning; each step then clears its text or hides
		/// its element instead of throwing.
		/// </summary>
		public void SetupAsSlot(GuildRankingPosition position, GuildsRankingsSetting.RankingSetup setup, Status status)
		{
			if (_normalSlot != null)
			{
				_normalSlot.SetActive(true);
				_promotionSlot.SetActive(false);
				_demotionSlot.SetActive(false);
			}
			
			_rankingPosition = position;
			if (_rankingPosition == null)
			{
				GLog.Warning("Given ranking position is null");
			}

			_setup = setup;
			if (_setup == null)
			{
				GLog.Warning("Given setup for the ranking is null");
			}

			SetupGuildSpecifics();
			SetupScore();
			SetupScoreIcon();
			SetupRank();
			SetupToDisableWhenOurs();
			SetupStatus(status);
		}

		private void SetupStatus(Status status)
		{
			// Returns without touching arrows or palette when any of these three references is
			// unassigned.
			if (_upArrow == null || _downArrow == null || _rankingPalette == null)
			{
				return;
			}

			// Palette index 0 for Normal, 1 for ToPromote, 2 for ToDemote; both arrows are hidden
			// first so a recycled slot never keeps the previous arrow.
			int colorIndex = 0;
			
			_upArrow.SetActive(false);
			_downArrow.SetActive(false);
			
			switch (status)
			{
				case Status.ToPromote:
					colorIndex = 1;
					_upArrow.SetActive(true);
					break;
				case Status.ToDemote:
					colorIndex = 2;
					_downArrow.SetActive(true);
					break;
			}

			_rankingPalette.ColorIndex = colorIndex;
			_rankingPalette.updateColor();
		}

		private void SetupToDisableWhenOurs()
		{
			for (int i = 0, to = _toDisableWhenOurSlot.Length; i < to; ++i)
			{
				var go = _toDisableWhenOurSlot[i];
				// Active when no position is set or the guilds differ; with hero guild 42, a row
				// for guild 42 deactivates them.
				go.ChangeActive(_rankingPosition == null || _rankingPosition.GuildId != GameMaster.Hero.Stats.GuildID);
			}
		}

		private void SetupRank()
		{
			// Position 7 is shown as "#7".
			_rank.text = _rankingPosition != null ? string.Format("#{0}", _rankingPosition.Position) : string.Empty;
		}

		private void SetupScore()
		{
			if (_rankingPosition == null)
			{
				_score.text = string.Empty;
				return;
			}

			_score.text = StringFormatter.StatNumber(_rankingPosition.Score);
			// Forcing the mesh update makes bounds match the new text in this frame, so the width
			// below fits it.
			_score.ForceMeshUpdate();

			// Width is the rendered text width plus 5 units; empty text gives a width of 5.
			float border = string.IsNullOrEmpty(_score.text) ? 0 : _score.bounds.size.x;
			border += 5;

			_score.rectTransform.SetUIWidth(border);
		}

		private void SetupScoreIcon()
		{
			if (_setup == null)
			{
				_iconOfScores.gameObject.Deactivate();
				return;
			}
			
			_iconOfScores.sprite = _setup.ScoreSprite;
			_iconOfScores.gameObject.Activate();
		}

		private void SetupGuildSpecifics()
		{
			_name.text = string.Empty;
			_level.text = string.Empty;
			
			// The banner stays hidden until the guild arrives and SetupGuildBanner activates it.
			_bannerParent.gameObject.Deactivate();

			if (_rankingPosition == null)
			{
				return;
			}

			_requestedGuildId = _rankingPosition.GuildId;
			// Ids of zero or below leave name, level and banner empty.
			if (_requestedGuildId <= 0)
			{
				GLog.Warning("Requested guild id is < 0");
				return;
			}

			Guilds.GetGuild(_rankingPosition.GuildId, guild =>
			{
				// The callback can arrive after the slot was destroyed; Unity's overloaded ==
				// makes a destroyed component compare equal to null.
				if (this == null || this.Destroyed())
				{
					return;
				}

				if (guild == null)
				{
					GLog.Warning("Guild is null");
					return;
				}

				if (_requestedGuildId != guild.ID)
				{
					GLog.Stat("Skipping setup because requested guild have changed in the slot");
					return;
				}

				SetupName(guild);
				SetupLevel(guild);

				SetupGuildBanner(guild);
			});
		}

		private void SetupGuildBanner(Guild guild)
		{
			if (guild == null)
			{
				_bannerParent.gameObject.Deactivate();
				return;
			}
			
			var banner = GetBanner();
			if (banner == null)
			{
				GLog.Warning("banner avatar behaviour is null");
				_bannerParent.gameObject.Deactivate();
				return;
			}
			
			_bannerParent.gameObject.Activate();
			banner.Setup(guild, true);
		}

		private QLGuildBannerAvatarBehaviour GetBanner() => _bannerAvatar ?? (_bannerAvatar = ResourceLoader.CreateBannerAvatar(_bannerParent));

		private void SetupLevel(Guild guild)
		{
			if (guild == null)
			{
				_level.text = string.Empty;
				return;
			}
			
			var color = GameMaster.Hero.Stats.GuildID == guild.ID ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
			_level.color = color;
			
			// The uppercased localized short label is followed directly by the level number, with
			// no space.
			_level.text = Lexicon.GetByTextTag("T_LEVEL_SHORTCUT").ToUpper() + guild.Level;
		}

		private void SetupName(Guild guild)
		{
			if (guild == null)
			{
				_name.text = string.Empty;
				return;
			}
			
			var itsOurGuild = GameMaster.Hero.Stats.GuildID == guild.ID;
			var color = itsOurGuild ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
			_name.color = color;
			
			// The shortcut is drawn in the light color on the hero's own guild and the dark color
			// on others.
			_name.text = Guild.FormatNameWithShortcut(_name, guild.Name, guild.Shortcut, itsOurGuild ? Guild.SHORTCUT_COLOR_LIGHT : Guild.SHORTCUT_COLOR_DARK);
		}

		public void OnClickShowGuild()
		{
			if (_rankingPosition == null)
			{
				return;
			}

			if (_rankingPosition.GuildId == 0)
			{
				Log.Message(MessageType.Warning, "Can't show guild with id 0");
				return;
			}

			// The popup opens only after the server answers the request, and it receives the guild
			// object fetched here.
			var guild = _guilds.GetGuild(_rankingPosition.GuildId, true);
			if (guild == null)
			{
				Log.Message(MessageType.Warning, "Can't get guild with id: " + _rankingPosition.GuildId);
				return;
			}

			GameMaster.Network.SendRequest(new GuildGetGuildRequest(_rankingPosition.GuildId), request =>
			{
				PopupManager.Instance.ShowPopup(PopupType.GuildPreview, guild);
			});
		}
	}
}
