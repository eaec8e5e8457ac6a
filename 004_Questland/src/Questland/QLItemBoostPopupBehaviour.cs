/*
 * Runs a popup that raises one gear item's boost level by using up duplicate copies of that item
 * or, when the parts flag is on, sets of its matching part. Show stores the item id, clears the
 * cached item and calls Setup, which first collects the items to sacrifice and then fills labels,
 * icons, stars, buttons and sorting orders from that data. The boost handlers guard against the
 * boost limit, raise the local boost level, remove or reduce what they use up, and send one
 * network request whose callback only stops the looping sound. They then switch the animator to
 * the result view. OnClickClose runs Setup again, so the base view shows the new level and the
 * smaller stock.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLItemBoostPopupBehaviour : GenericPopupBehaviour
	{
		/// <summary>
		/// Animator bool names. IsAnimating switches between the base view and the boost result
		/// view, and IsActive sets the idle look from whether any boost is possible.
		/// </summary>
		private const string ANIMATOR_PARAMETER_IS_ANIMATING = "IsAnimating";
		private const string ANIMATOR_PARAMETER_IS_ACTIVE = "IsActive";

		/// <summary>
		/// Animate hides these renderers, and SetupAdditionalRenderers sorts them one above _depth.
		/// </summary>
		[SerializeField] private Renderer[] _particleRenderers;
		/// <summary>
		/// Setup passes this to SetDepth each time the popup is shown, and the particle sorting
		/// orders are built on it.
		/// </summary>
		[SerializeField] private int _depth = 0;
		[SerializeField] private Animator _boostAnimation;

		[SerializeField] private TextMeshProUGUI _labelPopupTitle;
		[SerializeField] private TextMeshProUGUI _labelNeedSecondItem;
		[SerializeField] private TextMeshProUGUI _labelBaseItem;
		[SerializeField] private TextMeshProUGUI _labelAdditionalItem;
		[SerializeField] private TextMeshProUGUI _labelBoostInfo;
		[SerializeField] private TextMeshProUGUI _itemName;
		[SerializeField] private TextMeshProUGUI _itemQuality;
		[SerializeField] private TextMeshProUGUI _itemLevelLabel;
		[SerializeField] private TextMeshProUGUI _amountLabel;
		[SerializeField] private TextMeshProUGUI _dontHaveBoostableLabel;
		/// <summary>
		/// The amount label uses the "enough" colour when PossibleBoosts is above zero and the
		/// other colour otherwise.
		/// </summary>
		[SerializeField] private Color _amountNotEnoughColor;
		[SerializeField] private Color _amountEnoughColor;
		[SerializeField] private RectTransform _wholeNextStatsContainer;
		[SerializeField] private RectTransform _maxLevelReachedContainer;

		[SerializeField] private UUITextMeshProColorPalette _itemColor;
		/// <summary>
		/// The three stat label lists are indexed 0 Health, 1 Attack, 2 Defence, 3 Magic.
		/// SetupNextLevelStats reads _differences with the count of _nextLevelStats, so it must be
		/// at least that long.
		/// </summary>
		[SerializeField] private List<TextMeshProUGUI> _currentStats;
		[SerializeField] private List<TextMeshProUGUI> _nextLevelStats;
		[SerializeField] private List<TextMeshProUGUI> _differences;
		[SerializeField] private RectTransform _qualityStarsParent;
		[SerializeField] private RectTransform _secondIconQualityStarsParent;
		[SerializeField] private Image _leftItemBackground;
		[SerializeField] private Image _rightItemBackground;
		[SerializeField] private Image _leftItemLevelBackground;
		/// <summary>
		/// Both sprite lists are indexed by the item's quality colour index, and SetupQualityFrames
		/// applies them only when that index is in range for both.
		/// </summary>
		[SerializeField] private List<Sprite> _framesBackgrounds;
		[SerializeField] private List<Sprite> _circlesBackgrounds;
		[SerializeField] private List<TextMeshProUGUI> _currentBoostValues;
		[SerializeField] private List<TextMeshProUGUI> _nextBoostLevelValues;
		/// <summary>
		/// Index 0 shows the current reforge value and index 1 the value after one more boost, so
		/// at least two entries are needed.
		/// </summary>
		[SerializeField] private List<TextMeshProUGUI> _reforgePointLabels;
		[SerializeField] private Material _grayscaleShader;
		[SerializeField] private Image _bigItemIcon;
		[SerializeField] private Image _secondBigItemIcon;
		[SerializeField] private Image _presentationIconCopy1;
		[SerializeField] private Image _presentationIconCopy2;
		[SerializeField] private QLButtonLoader _upgradeBoostButton;
		[SerializeField] private QLButtonLoader _upgradeBoostAllButton;
		[SerializeField] private QLButtonLoader _backButton;
		[SerializeField] private QLItemQualityStarsBehaviour _stars;
		[SerializeField] private QLItemQualityStarsBehaviour _secondaryStars;
		

		[Header("Prefab")]
		[SerializeField] private QlItemIconBig _itemIconBigPrefab;

		[Header("Presentation")]
		[SerializeField] private CanvasGroup _presentationContainer;
		[SerializeField] private TextMeshProUGUI _presentationItemName;
		[SerializeField] private TextMeshProUGUI _presentationQuality;
		/// <summary>
		/// These lists use the same stat order as the base lists. SetupPresentationStats loops over
		/// _nextPresentationStats.Count and also indexes _currentPresentationStats, and
		/// UpdateLocalization writes indices 0 to 3 of both name lists.
		/// </summary>
		[SerializeField] private List<TextMeshProUGUI> _currentPresentationStats;
		[SerializeField] private List<TextMeshProUGUI> _nextPresentationStats;
		[SerializeField] private List<TextMeshProUGUI> _currentPresentationNames;
		[SerializeField] private List<TextMeshProUGUI> _nextPresentationNames;
		[SerializeField] private QLItemQualityStarsBehaviour _presentationStars;
		[SerializeField] private UUITextMeshProColorPalette _qualityCollor;
		[SerializeField] private TextMeshProUGUI _presentationItemBoostLevel;
		[SerializeField] private TextMeshProUGUI _presentationItemFromBoostLevel;
		[SerializeField] private TextMeshProUGUI _presentationItemToBoostLevel;
		[SerializeField] private TextMeshProUGUI _presentationReforgeBefore;
		[SerializeField] private TextMeshProUGUI _presentationReforgeAfter;
		[SerializeField] private QLButtonLoader _buttonClose;
		[SerializeField] private GameObject _exitParent;
		[SerializeField] private Color _plusStrColor;
		/// <summary>
		/// SetPresentationDepth gives these renderers rising sorting orders from GetDepth() + 200
		/// and puts _imageCanvas one above the last of them.
		/// </summary>
		[SerializeField] private Renderer[] _particles;
		[SerializeField] private Canvas _imageCanvas;

		[SerializeField] private QLImageColorPalette[] _colorPalettes;

		/// <summary>
		/// Other gear with the same template id, with the boosted item itself removed. It is
		/// rebuilt on every Setup and is an empty list when no item loads.
		/// </summary>
		private List<GearItem> _itemsToSacrifice;
		/// <summary>
		/// The hero's stack of the part named by the item's ItemPartTemplateId, or null when the
		/// item has none.
		/// </summary>
		private GearItem _partToScrifice;
		/// <summary>
		/// Set from Show's parameter, and left at 0 when the parameter is not a long.
		/// </summary>
		private long _itemId;
		/// <summary>
		/// Cache behind the Item property. Show resets it so that reopening the popup loads the new
		/// id.
		/// </summary>
		private GearItem _item;

		/// <summary>
		/// Counts one boost per duplicate, plus one per full set of parts when parts are enabled.
		/// For example, 2 duplicates and a part Amount of 7 with PartsRequiredCount 3 give 2 + 7/3
		/// = 2 + 2 = 4, because integer division drops the remainder.
		/// </summary>
		private int PossibleBoosts
		{
			get
			{
				int count = _itemsToSacrifice == null ? 0 : _itemsToSacrifice.Count;
				if (GameMaster.Flags.IsBoostingByPartsEnabled)
				{
					count += _partToScrifice == null ? 0 : _partToScrifice.Amount / _partToScrifice.PartsRequiredCount;
				}
				return count;
			}
		}

		private GearItem Item
		{
			// Loads the item by _itemId on first access and caches it. A null result is not
			// cached, so each later access looks the item up again.
			get { return _item ?? (_item = GameMaster.World.Items.GetItem(_itemId)); }
		}

		protected override void Awake()
		{
			// Subscribes to localization changes, so UpdateLocalization runs again when the
			// language changes.
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
			
		}

		/// <summary>
		/// Rewrites the fixed captions and the short stat names at indices 0 to 3, in the same
		/// Health, Attack, Defence, Magic order as the stat label lists, then refreshes the button
		/// captions.
		/// </summary>
		protected override void UpdateLocalization()
		{
			_labelNeedSecondItem.text = Lexicon.Get(LexiconTags.T_BOOST_INFO_SECOND_ITEM);
			_labelBaseItem.text = Lexicon.Get(LexiconTags.T_BOOST_BASE_ITEM);
			_labelAdditionalItem.text = Lexicon.Get(LexiconTags.T_BOOST_ADDITIONAL_ITEM);
			_labelBoostInfo.text = Lexicon.Get(LexiconTags.T_BOOST_INFO);
			_labelPopupTitle.text = Lexicon.Get(LexiconTags.B_BOOST);
			_currentPresentationNames[0].text = Lexicon.GetStatShortcut(GearItem.StatType.Health).ToUpper();
			_nextPresentationNames[0].text = Lexicon.GetStatShortcut(GearItem.StatType.Health).ToUpper();
			_currentPresentationNames[1].text = Lexicon.GetStatShortcut(GearItem.StatType.Attack).ToUpper();
			_nextPresentationNames[1].text = Lexicon.GetStatShortcut(GearItem.StatType.Attack).ToUpper();
			_currentPresentationNames[2].text = Lexicon.GetStatShortcut(GearItem.StatType.Defence).ToUpper();
			_nextPresentationNames[2].text = Lexicon.GetStatShortcut(GearItem.StatType.Defence).ToUpper();
			_currentPresentationNames[3].text = Lexicon.GetStatShortcut(GearItem.StatType.Magic).ToUpper();
			_nextPresentationNames[3].text = Lexicon.GetStatShortcut(GearItem.StatType.Magic).ToUpper();
			_upgradeBoostButton.UpdateContent();
			_upgradeBoostAllButton.UpdateContent();
			_backButton.UpdateContent();
			base.UpdateLocalization();
		}

		/// <summary>
		/// Clears the cached item before Setup so no data from a previous show is reused. Turning
		/// IsAnimating off makes the popup open in the base view, not the result view.
		/// </summary>
		public override TweenBase Show(object parameter)
		{
			_item = null;
			_itemId = 0;
			if (parameter is long)
			{
				_itemId = (long) parameter;
			}
			_boostAnimation.SetBool(ANIMATOR_PARAMETER_IS_ANIMATING, false);
			Setup();
			return base.Show(parameter);
		}

		/// <summary>
		/// SetupItemsToSacrifice must run first, because the amount label, info label, idle state,
		/// buttons and second icon all read PossibleBoosts. CreateCopyOfIcons copies whatever
		/// sprites the two icon images hold when it runs. A missing item is only logged, and each
		/// step handles the null item itself.
		/// </summary>
		private void Setup()
		{
			if(Item == null)
			{
				Log.Message(MessageType.Error, "Item is null : id : " + _itemId);
			}
			SetDepth(_depth);
			SetupItemsToSacrifice();
			SetupAmountLabel();
			SetupLevelLabel();
			SetupBoostAbleLabelInfo();
			SetupIdleAnimationState();
			SetupName();
			SetupQuality();
			SetupQualityFrames();
			SetupStars();
			SetupButtons();
			SetupItemStats();
			SetupNextLevelStats();
			SetupSecondIcon();
			CreateBigIcon();
			CreateCopyOfIcons();
			SetupBoostLevels();
			SetupReforgePoints();
			SetupAdditionalRenderers();
			SetPresentationDepth();
			SetColorPalettes();
		}

		/// <summary>
		/// Gives each palette the item's quality colour index and asks it to recolour.
		/// </summary>
		private void SetColorPalettes()
		{
			if (Item == null || _colorPalettes == null)
			{
				return;
			}
			for (int i = 0; i < _colorPalettes.Length; i++)
			{
				_colorPalettes[i].ColorIndex = Item.GetQualityColorIndex();
				_colorPalettes[i].updateColor();
			}
		}

		/// <summary>
		/// Example: GetDepth() of 10 with three particle renderers gives orders 210, 211 and 212,
		/// and the image canvas gets 213 with overrideSorting on, so it draws above them.
		/// </summary>
		private void SetPresentationDepth()
		{
			if (_particles == null)
			{
				return;
			}
			int order = GetDepth() + 200;
			for (int i = 0; i < _particles.Length; i++)
			{
				_particles[i].sortingOrder = order;
				order++;
			}

			_imageCanvas.overrideSorting = true;
			_imageCanvas.sortingOrder = order;
		}

		/// <summary>
		/// Reads the cached _item field, which earlier Item accesses in Setup have filled. The next
		/// value uses BoostLevel + 1. For example, current 5 and next 8 give "[+3]" in the second
		/// label.
		/// </summary>
		private void SetupReforgePoints()
		{
			if (_item == null)
			{
				for (int i = 0, max = _reforgePointLabels.Count; i < max; i++)
				{
					_reforgePointLabels[i].text = string.Empty;
				}
				return;
			}
			int current = _item.ReforgePoints;
			int next = Equations.GetReforgePoints(_item.Potential, _item.Level, _item.BoostLevel + 1);
			int diff = next - current;

			TextMeshProUGUI target = _reforgePointLabels[0];

			// The same current-value text goes to both the base label and the result view's
			// "before" label.
			string tag = Lexicon.GetByTextTag("I_REFORGE_GEAR_VIGOR", "<#00ddff>" + current + "</color>");
			_presentationReforgeBefore.text = tag;
			target.text = tag;
			_reforgePointLabels[1].text = Lexicon.GetByTextTag("I_REFORGE_GEAR_VIGOR", "<#00ddff>" + next + "</color> <#b9ff00>[+" + diff + "]</color>");
		}

		private void SetupLevelLabel()
		{
			_itemLevelLabel.text = string.Empty;
			if (Item == null)
			{
				return;
			}
			_itemLevelLabel.text = Item.Level.ToString();
		}

		/// <summary>
		/// The no-boostable-item hint appears only when an item is loaded and PossibleBoosts is
		/// zero.
		/// </summary>
		private void SetupBoostAbleLabelInfo()
		{
			if (Item == null || PossibleBoosts > 0)
			{
				_dontHaveBoostableLabel.text = string.Empty;
				return;
			}
			_dontHaveBoostableLabel.text = Lexicon.Get(LexiconTags.I_BOOST_NO_SECOND_ITEM_INFO);
		}

		private void SetupAmountLabel()
		{
			if (Item == null)
			{
				_amountLabel.text = string.Empty;
				_amountLabel.color = Color.clear;
				return;
			}
			// Shows the available count against the one needed per boost, for example "3/1".
			_amountLabel.text = Lexicon.Get(LexiconTags.I_AMOUNT).ToUpper() + " " + PossibleBoosts + "/1";
			_amountLabel.color = (PossibleBoosts) > 0 ? _amountEnoughColor : _amountNotEnoughColor;
		}

		private void SetupIdleAnimationState()
		{
			if (PossibleBoosts > 0)
			{
				_boostAnimation.SetBool(ANIMATOR_PARAMETER_IS_ACTIVE, true);
			}
			else
			{
				_boostAnimation.SetBool(ANIMATOR_PARAMETER_IS_ACTIVE, false);
			}
		}

		/// <summary>
		/// Clears both lists first, so a missing item leaves them blank instead of showing values
		/// from the previous item.
		/// </summary>
		private void SetupBoostLevels()
		{
			for (int i = 0, max = _currentBoostValues.Count; i < max; i++)
			{
				_currentBoostValues[i].text = string.Empty;
			}
			for (int i = 0, max = _nextBoostLevelValues.Count; i < max; i++)
			{
				_nextBoostLevelValues[i].text = string.Empty;
			}
			if (Item == null)
			{
				return;
			}

			for (int i = 0, max = _currentBoostValues.Count; i < max; i++)
			{
				_currentBoostValues[i].text = Lexicon.Get(LexiconTags.T_CURRENT_BOOST, Item.BoostLevel);
			}
			for (int i = 0, max = _nextBoostLevelValues.Count; i < max; i++)
			{
				_nextBoostLevelValues[i].text = Lexicon.Get(LexiconTags.T_NEXT_BOOST, Item.BoostLevel + 1);
			}
		}

		/// <summary>
		/// With no item, an empty list keeps later Count and PossibleBoosts reads from failing.
		/// </summary>
		private void SetupItemsToSacrifice()
		{
			if (Item == null)
			{
				_itemsToSacrifice = new List<GearItem>();
				_partToScrifice = null;
				return;
			}

			_partToScrifice = Item.ItemPartTemplateId.HasValue ? 
				GameMaster.Hero.Gear.GetItemByTemplateId(Item.ItemPartTemplateId.Value) : 
				null;
			_itemsToSacrifice = GameMaster.Hero.Gear.GetItemsToSacrificeForBoost(Item.TemplateID);
			// The lookup is by template id, so its result can include the item being boosted, and
			// that item is taken out here.
			if (_itemsToSacrifice.Contains(Item))
			{
				_itemsToSacrifice.Remove(Item);
			}
		}

		private void SetupName()
		{
			_itemName.text = string.Empty;
			if (Item == null)
			{
				return;
			}
			// Adds a coloured " +N" only when the boost level is above zero. For example, level 2
			// gives "NAME<#RRGGBB> +2</color> ", and the format string adds the trailing space.
			_itemName.text = string.Format("{0}{1} ", Item.Name.ToUpper(), Item.BoostLevel > 0 ? ColorToTextMeshHex(_plusStrColor) + " +" + Item.BoostLevel + "</color>" : string.Empty);
		}

		/// <summary>
		/// Both palettes are reset to index 0 before the null check, so a missing item shows the
		/// default colour.
		/// </summary>
		private void SetupQuality()
		{
			_itemQuality.text = string.Empty;
			_itemColor.ColorIndex = 0;
			_itemColor.updateColor();
			_presentationQuality.text = string.Empty;
			_qualityCollor.ColorIndex = 0;
			_qualityCollor.updateColor();
			if (Item == null)
			{
				return;
			}
			_itemQuality.text = Lexicon.GetItemQuality(Item.Quality).ToUpper();
			_itemColor.ColorIndex = Item.GetQualityColorIndex();
			_itemColor.updateColor();
			_presentationQuality.text = Lexicon.GetItemQuality(Item.Quality) + " " + Lexicon.GetEquipSlot(Item.Slot).ToUpper();
			_qualityCollor.ColorIndex = Item.GetQualityColorIndex();
			_qualityCollor.updateColor();
		}

		/// <summary>
		/// Stats the item lacks keep "+0". Each stat writes to its fixed index.
		/// </summary>
		private void SetupItemStats()
		{
			for (int i = 0, max = _currentStats.Count; i < max; i++)
			{
				_currentStats[i].text = "+0";
			}
			if (Item == null)
			{
				return;
			}

			if (Item.HasStat(GearItem.StatType.Health))
			{
				_currentStats[0].text = StringFormatter.StatNumber(Equations.GetCurrentItemStat(GearItem.StatType.Health, Item), true);
			}
			if (Item.HasStat(GearItem.StatType.Attack))
			{
				_currentStats[1].text = StringFormatter.StatNumber(Equations.GetCurrentItemStat(GearItem.StatType.Attack, Item), true);
			}
			if (Item.HasStat(GearItem.StatType.Defence))
			{
				_currentStats[2].text = StringFormatter.StatNumber(Equations.GetCurrentItemStat(GearItem.StatType.Defence, Item), true);
			}
			if (Item.HasStat(GearItem.StatType.Magic))
			{
				_currentStats[3].text = StringFormatter.StatNumber(Equations.GetCurrentItemStat(GearItem.StatType.Magic, Item), true);
			}
		}

		private void SetupQualityFrames()
		{
			if (Item == null)
			{
				return;
			}
			int qualityColorIndex = Item.GetQualityColorIndex();
			if (qualityColorIndex >= 0 && qualityColorIndex < _framesBackgrounds.Count && qualityColorIndex < _circlesBackgrounds.Count)
			{
				_leftItemBackground.sprite = _framesBackgrounds[qualityColorIndex];
				_leftItemLevelBackground.sprite = _circlesBackgrounds[qualityColorIndex];
				_rightItemBackground.sprite = _framesBackgrounds[qualityColorIndex];
			}
		}

		/// <summary>
		/// Exactly one of the two containers is active: the next-stats container while BoostLevel
		/// is below the quality's boost limit, the max-level container otherwise. The difference is
		/// next minus current, for example 120 - 100 = 20.
		/// </summary>
		private void SetupNextLevelStats()
		{
			for (int i = 0, max = _nextLevelStats.Count; i < max; i++)
			{
				_nextLevelStats[i].text = "+0";
				_differences[i].text = "[+0]";
			}
			if (Item == null)
			{
				return;
			}
			
			_wholeNextStatsContainer.gameObject.SetActive(Item.BoostLevel < GameMaster.World.Config.GetBoostLimit(Item.Quality));
			_maxLevelReachedContainer.gameObject.SetActive(Item.BoostLevel >= GameMaster.World.Config.GetBoostLimit(Item.Quality));

			int nextLevelStat = 0;
			if (Item.HasStat(GearItem.StatType.Health))
			{
				nextLevelStat = Equations.GetNextBoostLevelItemStat(GearItem.StatType.Health, Item);
				_nextLevelStats[0].text = StringFormatter.StatNumber(nextLevelStat, true);
				_differences[0].text = "[" + StringFormatter.StatNumber(nextLevelStat - Equations.GetCurrentItemStat(GearItem.StatType.Health, Item), true) + "]";
			}
			if (Item.HasStat(GearItem.StatType.Attack))
			{
				nextLevelStat = Equations.GetNextBoostLevelItemStat(GearItem.StatType.Attack, Item);
				_nextLevelStats[1].text = StringFormatter.StatNumber(nextLevelStat, true);
				_differences[1].text = "[" + StringFormatter.StatNumber(nextLevelStat - Equations.GetCurrentItemStat(GearItem.StatType.Attack, Item), true) + "]";
			}
			if (Item.HasStat(GearItem.StatType.Defence))
			{
				nextLevelStat = Equations.GetNextBoostLevelItemStat(GearItem.StatType.Defence, Item);
				_nextLevelStats[2].text = StringFormatter.StatNumber(nextLevelStat, true);
				_differences[2].text = "[" + StringFormatter.StatNumber(nextLevelStat - Equations.GetCurrentItemStat(GearItem.StatType.Defence, Item), true) + "]";
			}
			if (Item.HasStat(GearItem.StatType.Magic))
			{
				nextLevelStat = Equations.GetNextBoostLevelItemStat(GearItem.StatType.Magic, Item);
				_nextLevelStats[3].text = StringFormatter.StatNumber(nextLevelStat, true);
				_differences[3].text = "[" + StringFormatter.StatNumber(nextLevelStat - Equations.GetCurrentItemStat(GearItem.StatType.Magic, Item), true) + "]";
			}
		}

		/// <summary>
		/// Callers run this before raising Item.Data.BoostLevel, so Item.BoostLevel is still the
		/// old level and boostAdd is the gain. The current column copies the base labels, which
		/// SetupItemStats filled for the old level.
		/// </summary>
		private void SetupPresentationStats(int boostAdd)
		{
			_presentationContainer.gameObject.SetActive(true);
			for (int i = 0, max = _nextPresentationStats.Count; i < max; i++)
			{
				_currentPresentationStats[i].text = "+0";
				_nextPresentationStats[i].text = "+0";
			}
			_presentationItemFromBoostLevel.text = string.Empty;
			_presentationItemToBoostLevel.text = string.Empty;
			_presentationItemBoostLevel.text = string.Empty;

			// Reforge points after adding boostAdd levels. For example, ReforgePoints 5 and a
			// computed 11 give "[+6]".
			int next = Equations.GetReforgePoints(_item.Potential, _item.Level, _item.BoostLevel + boostAdd);
			int diff = next - _item.ReforgePoints;

			_presentationReforgeAfter.text = Lexicon.GetByTextTag("I_REFORGE_GEAR_VIGOR", "<#00ddff>" + next + "</color> <#b9ff00>[+" + diff + "]</color>");
			if (Item == null)
			{
				return;
			}
			_presentationItemFromBoostLevel.text = Lexicon.GetByTextTag("B_BOOST") + " +" + Item.BoostLevel;
			_presentationItemToBoostLevel.text = Lexicon.GetByTextTag("B_BOOST") + " +" + (Item.BoostLevel + boostAdd);
			_presentationItemBoostLevel.text = "+" + (Item.BoostLevel + boostAdd);
			// The level suffix shows the new level, but only when the item's old boost level was
			// above zero.
			_presentationItemName.text = string.Format("{0}{1} ", Item.Name.ToUpper(), Item.BoostLevel > 0 ? ColorToTextMeshHex(_plusStrColor) + " +" + (Item.BoostLevel + boostAdd) + "</color>" : string.Empty);
			int nextLevelStat = 0;
			if (Item.HasStat(GearItem.StatType.Health))
			{
				_currentPresentationStats[0].text = _currentStats[0].text;
				nextLevelStat = Equations.GetMoreBoostLevelItemStat(GearItem.StatType.Health, Item, boostAdd);
				_nextPresentationStats[0].text = "+" + StringFormatter.StatNumber(nextLevelStat);
			}
			if (Item.HasStat(GearItem.StatType.Attack))
			{
				_currentPresentationStats[1].text = _currentStats[1].text;
				nextLevelStat = Equations.GetMoreBoostLevelItemStat(GearItem.StatType.Attack, Item, boostAdd);
				_nextPresentationStats[1].text = "+" + StringFormatter.StatNumber(nextLevelStat);
			}
			if (Item.HasStat(GearItem.StatType.Defence))
			{
				_currentPresentationStats[2].text = _currentStats[2].text;
				nextLevelStat = Equations.GetMoreBoostLevelItemStat(GearItem.StatType.Defence, Item, boostAdd);
				_nextPresentationStats[2].text = "+" + StringFormatter.StatNumber(nextLevelStat);
			}
			if (Item.HasStat(GearItem.StatType.Magic))
			{
				_currentPresentationStats[3].text = _currentStats[3].text;
				nextLevelStat = Equations.GetMoreBoostLevelItemStat(GearItem.StatType.Magic, Item, boostAdd);
				_nextPresentationStats[3].text = "+" + StringFormatter.StatNumber(nextLevelStat);
			}
		}

		/// <summary>
		/// The single-boost button needs at least one possible boost and a level below the limit.
		/// </summary>
		private void SetupButtons()
		{
			if (Item == null)
			{
				_upgradeBoostButton.IsEnabled = false;
				_upgradeBoostAllButton.IsEnabled = false;
				return;
			}
			_upgradeBoostButton.IsEnabled = (PossibleBoosts >= 1)
 
				&& Item.BoostLevel < GameMaster.World.Config.GetBoostLimit(Item.Quality);

			// Caps the batch at the remaining headroom. Example: limit 10, level 7 and 5 possible
			// boosts give 5 + 7 >= 10, so count becomes 3 and the caption reads "+3".
			int count = PossibleBoosts;
			if (count + Item.Data.BoostLevel >= GameMaster.World.Config.GetBoostLimit(Item.Quality))
			{
				count = GameMaster.World.Config.GetBoostLimit(Item.Quality) - Item.Data.BoostLevel;
			}

			// The batch button is shown only for more than one boost while at least two levels
			// remain. Level 9 with limit 10 gives count 1, so the button is hidden.
			var show = count > 1
			    && Item.BoostLevel + 1 < GameMaster.World.Config.GetBoostLimit(Item.Quality);
			
			_upgradeBoostAllButton.gameObject.SetActive(show);
			_upgradeBoostAllButton.IsEnabled = show;
			if (show)
			{
				// The first call refreshes the button, and the second replaces its caption with
				// the boost amount.
				_upgradeBoostAllButton.UpdateContent();
				_upgradeBoostAllButton.UpdateContent(Lexicon.Get(LexiconTags.B_BOOST) + " +" + count);
			}
		}

		private void SetupStars()
		{
			_qualityStarsParent.gameObject.SetActive(Item != null);
			_secondIconQualityStarsParent.gameObject.SetActive(Item != null);
			if (Item == null)
			{
				return;
			}
			_stars.SetQuality(Item.Quality, QLGrid.ChildAlign.Left);
			_secondaryStars.SetQuality(Item.Quality, QLGrid.ChildAlign.Left);
		}

		/// <summary>
		/// The material is picked inside the load callback: greyscale when no boost is possible,
		/// otherwise the same material as the main icon.
		/// </summary>
		private void SetupSecondIcon()
		{
			if (_secondBigItemIcon == null)
			{
				return;
			}
			_secondBigItemIcon.sprite = null;
			if (Item == null)
			{
				return;
			}

			ResourceLoader.CreateItemSpriteIcon(Item.ID, Item.AssetBundleInfo, Item.Slot, Item.Quality, _secondBigItemIcon, IconType.Preview, () =>
			{
				_secondBigItemIcon.material = (PossibleBoosts <= 0) ? _grayscaleShader : _bigItemIcon.material;
			});
		}

		/// <summary>
		/// Duplicates are used before parts. With parts disabled, PossibleBoosts counts only
		/// duplicates, so passing the guard means the duplicate list is not empty when the item
		/// path runs.
		/// </summary>
		public void OnClickBoost()
		{
			if (Item == null || GameMaster.World.Config.GetBoostLimit(Item.Quality) <= Item.BoostLevel || PossibleBoosts <= 0)
			{
				return;
			}

			bool hasItemInSlot = (_itemsToSacrifice.Count > 0);
			if (hasItemInSlot || !GameMaster.Flags.IsBoostingByPartsEnabled)
			{
				SingleBoostByItem();
				return;
			}
			SingleBoostByParts();
		}

		/// <summary>
		/// Shows the result before raising the level, so the view shows from and to. Local state
		/// changes right away, and the request callback only stops the sound. For example, a part
		/// Amount of 7 with PartsRequiredCount 3 drops to 4.
		/// </summary>
		private void SingleBoostByParts()
		{
			if (Item == null 
			    || GameMaster.World.Config.GetBoostLimit(Item.Quality) <= Item.BoostLevel 
			    || PossibleBoosts <= 0 
			    || _partToScrifice == null 
			    || _partToScrifice.Amount < _partToScrifice.PartsRequiredCount)
			{
				return;
			}
			SetupPresentationStats(1);
			_upgradeBoostButton.IsEnabled = false;
			_upgradeBoostAllButton.IsEnabled = false;
			Item.Data.BoostLevel++;

			PlayBoostSounds();
			GameMaster.Network.SendRequest(new CraftingItemBoostRequest(Item.ID, _partToScrifice.ID, 1), delegate (CraftingItemBoostRequest request)
			{
				StopBoostSounds();
			});
			GameMaster.World.Items.ChangeItemAmount(_partToScrifice, -_partToScrifice.PartsRequiredCount);
			Animate();
		}

		/// <summary>
		/// Uses the first duplicate. It is removed from the local world right after the request is
		/// sent.
		/// </summary>
		private void SingleBoostByItem()
		{
			if (Item == null || GameMaster.World.Config.GetBoostLimit(Item.Quality) <= Item.BoostLevel 
			    || PossibleBoosts <= 0)
			{
				return;
			}
			if (_itemsToSacrifice[0] == null)
			{
				Log.Message(MessageType.Error, "Item is null ");
				return;
			}

			SetupPresentationStats(1);
			_upgradeBoostButton.IsEnabled = false;
			_upgradeBoostAllButton.IsEnabled = false;
			Item.Data.BoostLevel++;
			var boostedItemId = _itemsToSacrifice[0].ID;
			PlayBoostSounds();
			GameMaster.Network.SendRequest(new CraftingItemBoostRequest(Item.ID, boostedItemId), delegate (CraftingItemBoostRequest request)
			{
				StopBoostSounds();
			});
			GameMaster.World.Items.RemoveItem(boostedItemId);
			Animate();
		}

		/// <summary>
		/// Needs at least two possible boosts. count is the smaller of the headroom and
		/// PossibleBoosts. Example: limit 10 and level 4 give headroom 6. Two duplicates plus parts
		/// Amount 10 with PartsRequiredCount 3 give 2 + 3 = 5, so count is 5.
		/// </summary>
		public void OnClickBoostAll()
		{
			if (!GameMaster.Flags.IsBoostingByPartsEnabled)
			{
				OnClickBoostAllOld();
				return;
			}
			if (Item == null || GameMaster.World.Config.GetBoostLimit(Item.Quality) <= Item.BoostLevel 
			    || PossibleBoosts <= 1)
			{
				return;
			}

			int count = Mathf.Min(GameMaster.World.Config.GetBoostLimit(Item.Quality) - Item.BoostLevel, PossibleBoosts);

			int initialCount = count;
			// consuming only same items
			var itemsToRemove = new List<long>();
			// Each duplicate taken covers one level and lowers count. In the example, two items
			// leave count at 3.
			for (int i = 0, max = _itemsToSacrifice.Count; i < max && count > 0; count--, i++)
			{
				itemsToRemove.Add(_itemsToSacrifice[i].ID);
			}

			long partId = 0;
			int partToSacrificeAmount = 0;
			// Whole part sets cover what is left, up to what the stack holds. In the example,
			// min(10/3, 3) = 3 sets, leaving count at 0.
			if (count > 0 && _partToScrifice != null)
			{
				int maximumPartsToSacrifice = _partToScrifice.Amount / _partToScrifice.PartsRequiredCount;
				partToSacrificeAmount = maximumPartsToSacrifice < count ? maximumPartsToSacrifice : count;
				count -= partToSacrificeAmount;
				partId = _partToScrifice.ID;
			}

			if (partId > 0 && partToSacrificeAmount > 0 && _partToScrifice != null)
			{
				// Takes away the parts of every set used. In the example that is 3 × 3 = 9 parts.
				int toDecrement = _partToScrifice.PartsRequiredCount * partToSacrificeAmount;
				GameMaster.World.Items.ChangeItemAmount(_partToScrifice, -toDecrement);
			}

			for (int i = 0, max = itemsToRemove.Count; i < max; i++)
			{
				long removedItemId = itemsToRemove[i];

				GameMaster.World.Items.RemoveItem(removedItemId);
			}

			// The level gain is the number of levels covered by items and part sets. In the
			// example it is 5 - 0 = 5.
			int additionBoostLevel = initialCount - count;
			SetupPresentationStats(additionBoostLevel);
			Item.Data.BoostLevel += additionBoostLevel;
			_upgradeBoostButton.IsEnabled = false;
			_upgradeBoostAllButton.IsEnabled = false;

			PlayBoostSounds();
			// The request carries the duplicate ids, the part id (0 when no parts were used) and
			// the number of part sets.
			GameMaster.Network.SendRequest(new CraftingItemBoostRequest(Item.ID, itemsToRemove, partId, partToSacrificeAmount), delegate (CraftingItemBoostRequest request)
			{
				StopBoostSounds();
			});

			Animate();
		}

		/// <summary>
		/// The start sound plays once and the loop keeps playing until StopBoostSounds runs in a
		/// request callback.
		/// </summary>
		private void PlayBoostSounds()
		{
			Audio.PlaySound("orb_upgrade_start");
			Audio.PlaySound("orb_upgrade_loop", 0f, false, true);
		}
		private void StopBoostSounds()
		{
			Audio.StopSound("orb_upgrade_loop");
			Audio.PlaySound("orb_upgrade_end");
		}

		/// <summary>
		/// Batch path that uses duplicates only and needs at least two. Example: limit 10, level 8
		/// and five duplicates cap count at 2.
		/// </summary>
		private void OnClickBoostAllOld()
		{
			if (Item == null || GameMaster.World.Config.GetBoostLimit(Item.Quality) <= Item.BoostLevel || _itemsToSacrifice.Count <= 1)
			{
				return;
			}
			if (_itemsToSacrifice[0] == null)
			{
				Log.Message(MessageType.Error, "Item is null ");
				return;
			}
			int count = _itemsToSacrifice.Count;
			if (count + Item.Data.BoostLevel >= GameMaster.World.Config.GetBoostLimit(Item.Quality))
			{
				count = GameMaster.World.Config.GetBoostLimit(Item.Quality) - Item.Data.BoostLevel;
			}
			SetupPresentationStats(count);
			Item.Data.BoostLevel += count;
			_upgradeBoostButton.IsEnabled = false;
			_upgradeBoostAllButton.IsEnabled = false;

			// The first count duplicates are used. Their ids are collected before they are removed
			// from the world.
			List<long> itemIds = new List<long>(count);
			for (int i = 0; i < count; i++)
			{
				itemIds.Add(_itemsToSacrifice[i].ID);
			}

			PlayBoostSounds();
			GameMaster.Network.SendRequest(new CraftingItemBoostRequest(Item.ID, itemIds), 
				delegate (CraftingItemBoostRequest request) {StopBoostSounds();});
			for (int i = 0; i < itemIds.Count; i++)
			{
				GameMaster.World.Items.RemoveItem(itemIds[i]);
			}

			Animate();
		}

		/// <summary>
		/// Returns to the base view and runs Setup again, so labels, buttons and sacrifice stock
		/// reflect the raised level. The result container's alpha then fades to zero over half a
		/// second.
		/// </summary>
		public void OnClickClose()
		{
			_presentationIconCopy1.gameObject.SetActive(false);
			_exitParent.gameObject.SetActive(true);
			_backButton.IsEnabled = true;
			_buttonClose.IsEnabled = false;
			Setup();
			TweenBase presentationFadeOut = new TweenCanvasGroupAlpha
			(
				_presentationContainer,
				_presentationContainer.alpha,
				0f
			);
			presentationFadeOut.Time = 0.5f;
			_boostAnimation.SetBool(ANIMATOR_PARAMETER_IS_ANIMATING, false);
			presentationFadeOut.Play();
		}

		/// <summary>
		/// Clears the old sprite before loading, so a missing item shows no icon.
		/// </summary>
		private void CreateBigIcon()
		{
			if (_bigItemIcon == null)
			{
				return;
			}

			_bigItemIcon.sprite = null;
			if (Item == null)
			{
				return;
			}

			ResourceLoader.CreateItemSpriteIcon(Item.ID, Item.AssetBundleInfo, Item.Slot, Item.Quality, _bigItemIcon, IconType.Preview, () =>
			{
			});
		}

		/// <summary>
		/// The result view's icon copies take the sprites the two big icons hold at this point in
		/// Setup.
		/// </summary>
		private void CreateCopyOfIcons()
		{
			if(_presentationIconCopy1 != null)
				_presentationIconCopy1.sprite = null;
			if(_presentationIconCopy2 != null)
				_presentationIconCopy2.sprite = null;
			if (Item == null)
			{
				return;
			}
			_presentationIconCopy1.sprite = _bigItemIcon.sprite;
			_presentationIconCopy2.sprite = _secondBigItemIcon.sprite;
		}

		/// <summary>
		/// Hides the particle renderers, fills the result stars and swaps the back button for the
		/// close button. ForceUpdateCanvases rebuilds the layout before the animator starts the
		/// result animation.
		/// </summary>
		private void Animate()
		{
			for (int i = 0; i < _particleRenderers.Length; i++)
			{
				_particleRenderers[i].gameObject.SetActive(false);
			}

			_presentationStars.SetQuality(Item.Quality, QLGrid.ChildAlign.Left);
			_exitParent.gameObject.SetActive(false);
			_backButton.IsEnabled = false;
			_buttonClose.IsEnabled = true;
			Canvas.ForceUpdateCanvases();
			_boostAnimation.SetBool(ANIMATOR_PARAMETER_IS_ANIMATING, true);
		}

		public void OnClickBack()
		{
			CloseSelf();
		}

		/// <summary>
		/// Sorts these renderers one above the popup's serialized depth.
		/// </summary>
		private void SetupAdditionalRenderers()
		{
			for (int i = 0; i < _particleRenderers.Length; i++)
			{
				_particleRenderers[i].sortingOrder = _depth + 1;
			}
		}

		/// <summary>
		/// The Color argument converts to Color32 and alpha is dropped. For example, (255, 128, 0)
		/// gives "&lt;#FF8000&gt;".
		/// </summary>
		private string ColorToTextMeshHex(Color32 color)
		{

			string hex = "<#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + ">";
			return hex;
		}

		/// <summary>
		/// Expects at least six hex digits with no leading '#' and sets alpha to 255, so "FF8000"
		/// gives (255, 128, 0, 255). A shorter string makes Substring throw, and non-hex characters
		/// make byte.Parse throw.
		/// </summary>
		private Color HexToColor(string hex)
		{

			byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
			return new Color32(r, g, b, 255);
		}
	}
}
