/*
 * Displays one guild academy tribute: its item cost, the guild's progress toward the required
 * amount, a cooldown timer and any unmet guild-level or attribute requirement. Set checks its
 * inputs, caches them and recomputes every visual state. Update counts the cooldown down each
 * frame and calls Set again once the cooldown ends, or when the slot is first shown without one.
 * OnClickTribute deducts the item locally, shows the currency reward and sends the tribute
 * request. The request's callback marks the tribute slots unseen and resets their timer.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLGuildTributeSlot : MonoBehaviour
	{
		[SerializeField] private Image _imageProgress = null;
		[SerializeField] private Image _imageBg = null;
		[SerializeField] private TextMeshProUGUI _textTimer = null;
		[SerializeField] private TextMeshProUGUI _textProgress = null;
		[SerializeField] private TextMeshProUGUI _textRequiredAttr = null;
		[SerializeField] private GameObject _objCompleted = null;
		[SerializeField] private GameObject _buttonHover = null;
		[SerializeField] private Transform _iconParent = null;
		[SerializeField] private QLButtonLoader _button = null;
		[SerializeField] private QLProgressBar _progressBar = null;

		[Header("Colors")]
		[SerializeField] private Color _activeColor = Color.white;
		[SerializeField] private Color _completedColor = Color.white;

		[Header("Sprites")]
		[SerializeField] private Sprite _activeSprite = null;
		[SerializeField] private Sprite _completedSprite = null;

		private Tribute.TributeInfo _tribute = null;
		private QLItemIcon _icon = null;
		private GuildAcademyBonus _bonus = null;
		private GuildAcademyBonuses _bonuses = null;
		private Guild _guild = null;
		private double _timeStamp = 0;

		/// <summary>
		/// Cleared in OnEnable, so each time the slot is shown with no cooldown, Update refreshes
		/// it once.
		/// </summary>
		private bool _refreshed = false;

		private void OnEnable()
		{
			_refreshed = false;
		}

		public void Set(Tribute.TributeInfo tribute, GuildAcademyBonuses bonuses, GuildAcademyBonus bonus, Guild guild)
		{
			_tribute = tribute;
			_bonus = bonus;
			_bonuses = bonuses;
			_guild = guild;

			if (_tribute == null || _guild == null || _bonus == null || _bonuses == null)
			{
				gameObject.ChangeActive(false);
				return;
			}

			// The cooldown end time for this attribute and tribute index, compared with
			// Timer.Timestamp in seconds.
			_timeStamp = bonuses.GetAttributeTimeStamp(_bonus.Attribute, _tribute.Index);

			GearItem item = tribute.Item;
			int cost = tribute.Cost;
			int required = tribute.Required;
			// A required amount of 0 hides the slot, which also keeps the progress division below
			// from dividing by zero.
			if (item == null || required == 0)
			{
				gameObject.ChangeActive(false);
				return;
			}


			// Setup slot content

			System.Collections.Generic.List<int> progresses = _guild.GetTributeAmounts(bonus.Attribute);
			bool isCooldown = GetSecondsLeft() > 0;
			// Progress is read at the tribute's Index in the guild's list of amounts for this
			// attribute.
			int progress = progresses[tribute.Index];
			bool isCompleted = progress >= required;
			// The attribute counts as at maximum when its max level equals this bonus's level
			// minus one.
			bool isAttrMaximum = _bonuses.GetMaxLevel(_bonus.Attribute) == (_bonus.Level - 1);

			_imageProgress.sprite = isCompleted ? _completedSprite : _activeSprite;
			_imageBg.color = isCompleted ? _completedColor : _activeColor;
			// The hover blocks the button during a cooldown or when a requirement is unmet, but
			// never on a completed tribute, whose button is hidden anyway.
			_buttonHover.ChangeActive((isCooldown || !IsAttributeRequirementMet() || !IsGuildRequirementMet()) && !isCompleted);

			// A cost of 0 is passed as null instead of a number.
			_button.UpdateContent(Lexicon.GetByTextTag("B_TRIBUTE"), cost == 0 ? (int?)null : cost, QLTextIconType.Unknown, null, QLTextIconType.Unknown, item.TemplateID);
			_button.IsEnabled = !isCooldown && AreRequirementsMet() && !isAttrMaximum;
			_button.gameObject.ChangeActive(!isCompleted);

			_textProgress.text = $"{StringFormatter.StatNumber(progress, false)} / {StringFormatter.StatNumber(required, false)}";
			// For example, 30 of 120 gives 0.25, and progress above the required amount gives a
			// value over 1.
			_progressBar.Value = (float)progress / required;

			_textTimer.gameObject.ChangeActive(isCooldown && !isCompleted && AreRequirementsMet());
			_textRequiredAttr.gameObject.ChangeActive(!AreRequirementsMet() && !isCompleted);
			_objCompleted.ChangeActive(isCompleted);

			gameObject.ChangeActive(true);
			SetItemIcon(item);
			SetRequiredAttribute();
		}

		private void SetRequiredAttribute()
		{
			GuildAcademyBonus.RequiredAttribute requirement = _bonus.GetRequiredGuildAttribute();
			bool guildReqMet = IsGuildRequirementMet();

			if (AreRequirementsMet())
			{
				return;
			}

			_textRequiredAttr.gameObject.ChangeActive(true);

			// The guild level is reported first. The attribute message shows only once the guild
			// level is met and an attribute requirement exists.
			if (guildReqMet && requirement != null)
			{
				_textRequiredAttr.text = Lexicon.GetByTextTag(
					"T_GUILD_TRIBUTE_REQUIRED_ATTRIBUTE",
					Lexicon.GetGuildAttribute(requirement.Attribute),
					requirement.RequiredLevel);
			}
			else
			{
				_textRequiredAttr.text = Lexicon.GetByTextTag(
					"T_GUILD_TRIBUTE_REQUIRED_GUILD_LEVEL", _bonus.RequiredGuildLevel);
			}
		}

		private bool AreRequirementsMet()
		{
			return IsGuildRequirementMet() && IsAttributeRequirementMet();
		}

		private bool IsGuildRequirementMet()
		{
			return _guild.Level >= _bonus.RequiredGuildLevel;
		}

		private bool IsAttributeRequirementMet()
		{
			GuildAcademyBonus.RequiredAttribute requirement = _bonus.GetRequiredGuildAttribute();
			if (requirement == null)
			{
				return true;
			}

			return _guild.GetAttributeLevel(requirement.Attribute) >= requirement.RequiredLevel;
		}

		private int GetSecondsLeft()
		{
			// The result is clamped at 0 and truncated, so an end time 9.6 seconds away reports 9.
			return (int) Math.Max(0d, _timeStamp - Timer.Timestamp());
		}

		private void Update()
		{
			if (_bonus == null || _tribute == null)
			{
				return;
			}

			// An expired cooldown re-runs Set once so the slot reflects the ended cooldown.
			if (_timeStamp != 0d && GetSecondsLeft() <= 0)
			{
				_refreshed = true;
				Set(_tribute, _bonuses, _bonus, _guild);
				// Set can reload _timeStamp from the bonuses, so it is zeroed afterwards to stop
				// this branch firing every frame.
				_timeStamp = 0d;
			}

			if (_timeStamp == 0d)
			{
				_textTimer.text = String.Empty;
				if (!_refreshed)
				{
					_refreshed = true;
					Set(_tribute, _bonuses, _bonus, _guild);
				}
				return;
			}

			_textTimer.text =
				Lexicon.GetByTextTag("T_GUILD_TRIBUTE_COOLDOWN",
					StringFormatter.TimeWithSymbols(GetSecondsLeft(), false, false, false, false));
		}

		private void SetItemIcon(GearItem item)
		{
			if (_icon == null)
			{
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}
			QLItemIcon.Config iconConfig = new QLItemIcon.Config
			{
				Item = item,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
				IconSize = 50
			};
			_icon.Set(iconConfig);
		}

		public void OnClickTribute()
		{
			if (_tribute == null || _bonus == null)
			{
				Log.Message(MessageType.Warning, "Tribute info is null");
				return;
			}

			if (!HeroActivity.HasEnoughItems(_tribute.Item.TemplateID, _tribute.Cost))
			{
				return;
			}

			// The cost is deducted and the reward shown before the server replies.
			GameMaster.World.Items.ChangeItemAmount(_tribute.Item, -_tribute.Cost);
			ShowReward();
			// The button stays disabled until a later Set enables it again.
			_button.IsEnabled = false;

			Action<bool, string> tributeCallback = (dataBool, dataString) =>
			{
				// This runs the same way whatever the request reports.
				_bonuses.MarkTributeSlotsUnseenAndResetTimer();
			};
			_bonus.SendTributeRequest(_tribute.Number, tributeCallback.Invoke);
		}

		private void ShowReward()
		{
			int amount = GameMaster.World.Config.GuildTributeCurrencyReward();
			// The reward amount comes from config and is given as guild currency.
			GearItem visualCurrency = GearItem.CreateItem(GameMaster.World.Config.GuildCurrencyTplId, amount);
			Reward reward = new Reward();
			reward.AddCustomItem(visualCurrency);
			reward.Claim();
			reward.Show();
		}

		private QLTextIconType GetButtonIcon(uint itemID)
		{
			if (itemID == GameMaster.World.Config.GoldTplId)
			{
				return QLTextIconType.Gold;
			}

			if (itemID == GameMaster.World.Config.PremiumTplId)
			{
				return QLTextIconType.Gems;
			}

			return QLTextIconType.Unknown;
		}
	}
}
