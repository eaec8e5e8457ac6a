/*
 * Presents one social-feed entry: hero level, nickname, avatar, reward item icon and localized
 * message text, all filled in by Assign from a SocialBar record. QLSocialBarBehaviour alternates
 * two of these, toggling their input through TouchEnabled and reading Assigned.
 */
using Tornelia.Stone.Extensions;
using PygmyMonkey.ColorPalette;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[RequireComponent(typeof(RectTransform))]
	public class QLSocialBarStripBehaviour : ExtendedMonoBehaviour
	{
		// --- public

		public bool TouchEnabled
		{
			// Turning off the GraphicRaycaster stops the strip from receiving pointer events.
			set { cachedRaycaster.enabled = value; }
		}

		public RectTransform CachedRectTransform
		{
			get { return _cachedRectTransform; }
		}

		public CanvasGroup CachedCanvasGroup
		{
			get { return _cachedCanvasGroup; }
		}

		public bool Assigned { get; private set; }

		// --- private

		private const string NICK_AND_PLACE_COLOR = "<#F0DFA3>";
		private const string COLOR_CLOSE_TAG = "</color>";

		private const char SPLIT_CHAR = '¨';

		[SerializeField]
		private TMPContentWidthFitter _levelText;
		[SerializeField]
		private TMPContentWidthFitter _heroNameText;
		[SerializeField]
		private TMP_Text _textAfterIcon;
		[SerializeField]
		private RectTransform _lootIcon;
		[SerializeField]
		private RawImage _avatarImage;

		[SerializeField]
		private RectTransform _cachedRectTransform;
		[SerializeField]
		private CanvasGroup _cachedCanvasGroup;
		[SerializeField]
		private GraphicRaycaster _cachedRaycaster;

		private SocialBar _socialBarData;

		private GraphicRaycaster cachedRaycaster
		{
			get { return _cachedRaycaster; }
		}

		private QLItemIcon _itemIcon { get; set; }

		// --- base

		protected override void Awake()
		{
#pragma warning disable 0618
			ListenToEvents(GameEventType.LocalizationChanged);
#pragma warning restore 0618
			base.Awake();
		}

		public void Assign(SocialBar socialBarData)
		{
			Assigned = true;
			_socialBarData = socialBarData;

			if (_itemIcon == null)
			{
				// The icon is created once under _lootIcon and reused by later Assign calls.
				_itemIcon = ResourceLoader.CreateIcon(_lootIcon.transform);
			}

			var gear = GearItem.CreateItem(socialBarData.RewardId, (int)socialBarData.RewardCount);
			// The rarity colour is a named palette entry indexed by the item's quality color
			// index.
			var rarityColor = ColorPaletteData.Singleton.fromName("Item_Quality#2").colorInfoList[gear.GetQualityColorIndex()].color;

			SetAvatar(socialBarData.HeroId);

			// SPLIT_CHAR is passed inside the arguments, after the level and after the tag closing
			// the nick, so the resolved text is expected to split into level, name and remaining
			// text.
			var textByTag = Lexicon.GetByTextTag("T_SOCIAL_STRIP",
				socialBarData.HeroLevel
				, SPLIT_CHAR
				, socialBarData.HeroNick + NICK_AND_PLACE_COLOR
				, COLOR_CLOSE_TAG + SPLIT_CHAR
				, "<" + StringFormatter.GetColorHash(rarityColor) + ">" + gear.Name + "</color><#F0DFA3>"
				, COLOR_CLOSE_TAG + socialBarData.Source);

			var splits = textByTag.Split(SPLIT_CHAR);
			// On any other part count the three labels keep their previous text.
			if (splits.Length == 3)
			{
				_levelText.SetText(splits[0]);
				_heroNameText.SetText(splits[1]);
				_textAfterIcon.text = splits[2];
			}
			else
			{
				GLog.Info("SocialBar - Wrong number of message parts [DETAILS]:\nSplited parts: {0}\nstring = {1}", splits.Length, textByTag);
				GLog.Warning("SocialBar - Wrong number of message parts.");
			}

			var cfg = new QLItemIcon.Config
			{
				Item = gear,
				IconType = IconType.IconMini,
				IconSize = 28,
				ShowLevel = false,
				ShowBoost = false,
				ShowEnhance = false,
				OnItemSelected = (itemID) => { gear.ShowPopup(); }
			};
			if (_itemIcon != null)
			{
				_itemIcon.Set(cfg);
			}
		}

		private void SetAvatar(uint heroId)
		{
			// The avatar arrives through a callback, which may fire after this strip or its image
			// has been destroyed, hence the checks.
			HeroAvatarGetter.GetAvatar(heroId, (texture) =>
			{
				if (this == null || this.Destroyed())
				{
					return;
				}

				if (_avatarImage == null || _avatarImage.Destroyed())
				{
					return;
				}

				_avatarImage.texture = texture;
			}, this);
		}

		public void ShowHero()
		{
			// No-op until the first Assign.
			if (_socialBarData == null)
			{
				return;
			}

			GameMaster.World.HeroProfiles.Show(_socialBarData.HeroId);
		}

		public void Reset()
		{
			// Only the flag is cleared; the displayed text, avatar and stored data stay.
			Assigned = false;
		}
	}
}
