/*
 * Fills one boss-challenge strip saying a hero killed a boss. Assign stores the bar data and fills
 * a localized template with the level label and level, a split marker, the nick, the boss name and
 * the boss level. It then splits the result at the marker into a level text and a rest text, and
 * sizes each by its character count. The hero avatar loads asynchronously, and ShowHero later
 * opens the stored hero's profile.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLBossChallengeStripBehaviour : ExtendedMonoBehaviour
	{
		/// <summary>
		/// Any extra occurrence in the nick or template yields more than two parts, so Assign
		/// leaves both texts unchanged and logs a warning.
		/// </summary>
		private const char SPLIT_CHAR = '¨';
		private const string T_LEVEL_SHORTCUT = "T_LEVEL_SHORTCUT";
		private const string T_BC_PLAYER_KILLED_BOSS = "T_BC_PLAYER_KILLED_BOSS";
		private const float CHAR_WIDTH = 7.3f;

		[SerializeField] private TextMeshProUGUI _levelText;
		[SerializeField] private LayoutElement _levelLayoutElement;
		[SerializeField] private TextMeshProUGUI _restText;
		[SerializeField] private LayoutElement _restTextLayoutElement;
		[SerializeField] private RawImage _heroAvatarImage;
		[SerializeField] private GraphicRaycaster _cachedRaycaster;
		[SerializeField] private RectTransform _cachedRectTransform;
		[SerializeField] private CanvasGroup _cachedCanvasGroup;

		private BossChallengeBar _barData {get; set;}

		public RectTransform CachedRectTransform => _cachedRectTransform;
		public CanvasGroup CachedCanvasGroup => _cachedCanvasGroup;

		public void SetTouchEnabled(bool enable)
		{
			_cachedRaycaster.enabled = enable;
		}

		public void Assign(BossChallengeBar barData)
		{
			_barData = barData;
			var message = Lexicon.GetByTextTag(T_BC_PLAYER_KILLED_BOSS, Lexicon.GetByTextTag(T_LEVEL_SHORTCUT) + " " + _barData.HeroLevel + " " + SPLIT_CHAR + " " + barData.HeroNick, _barData.BossName, _barData.BossLevel.ToString());
			var splitedText = message.Split(SPLIT_CHAR);

			SetAvatar(_barData.HeroId);
			SetLayoutElementsSize(splitedText);

			if(splitedText.Length == 2)
			{
				_levelText.text = splitedText[0];
				_restText.text = splitedText[1];
			}
			else 
			{
				Debug.LogFormat("BossChallengeBar - Wrong number of message parts [DETAILS]:\nSplited parts: {0}\nstring = {1}", splitedText.Length, message);
				GLog.Warning("BossChallengeBar - Wrong number of message parts.");
			}

		}

		public void ShowHero()
		{
			if (_barData != null)
				GameMaster.World.HeroProfiles.Show(_barData.HeroId, false, null, null);
		}

		private void SetAvatar(uint heroId)
		{
			HeroAvatarGetter.GetAvatar(heroId, (Texture2D texture) => {

				// The callback can arrive after the strip or image is destroyed, so it then drops
				// the texture.
				if(this == null || this.Destroyed() || _heroAvatarImage == null || _heroAvatarImage.Destroyed())
					return;

				_heroAvatarImage.texture = texture;
			}, this);
		}

		private void SetLayoutElementsSize(string[] splitedText)
		{
			if (_levelLayoutElement && _restTextLayoutElement && splitedText.Length == 2)
			{
				// Width is estimated as characters times CHAR_WIDTH; a 10-character part gets a
				// minimum width of 73.
				_levelLayoutElement.minWidth = splitedText[0].Length * CHAR_WIDTH;
				_restTextLayoutElement.minWidth = splitedText[1].Length * CHAR_WIDTH;
			}
		}
	}
}
