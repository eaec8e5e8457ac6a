/*
 * Shows claimed rewards one at a time from a queue of items, each with an animated icon,
 * quality-coloured effects, texts, potential, slot and set details. Show hides the item texts,
 * pauses currency animations and starts the popup. ShowReward always presents the head of the
 * queue without removing it. NextReward removes that head, then shows the next item or plays the
 * hide animation once the queue is empty. AddRewards can append items and callbacks while the
 * popup is open. FinishAndClose runs the collected callbacks and closes; disabling the popup
 * resumes currency animations.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using PygmyMonkey.ColorPalette;
using Questland;
using UnityEngine;

public partial class QLClaimRewardsPopup : GenericPopupBehaviour
{
	[SerializeField] private Animator _animator;
	[SerializeField] private RectTransform _iconParent;
	[SerializeField] private GameObject _particlesAnimationParent;
	/// <summary>
	/// Each entry is recoloured by UpdatePalettes only if it is one of three palette types; other
	/// entries are left unchanged.
	/// </summary>
	[SerializeField] private List<ColorPaletteObject> _palettes;
	[SerializeField] private List<ParticleSystem> _particles;
	/// <summary>
	/// Renderers whose sorting order SetDepth shifts, each relative to the value it had at the
	/// first SetDepth call.
	/// </summary>
	[SerializeField] private List<Renderer> _depthRenderers;
	[SerializeField] private Canvas _itemIconCanvas;
	[SerializeField] private GameObject _preloadingItems;
	[SerializeField] private TMPro.TextMeshProUGUI _textQuality;
	[SerializeField] private TMPro.TextMeshProUGUI _textNameWithQuality;
	[SerializeField] private TMPro.TextMeshProUGUI _textNameWithoutQuality;
	[SerializeField] private TMPro.TextMeshProUGUI _textDesc;
	[SerializeField] private TMPro.TextMeshProUGUI _newReward;
	[SerializeField] private TMPro.TextMeshProUGUI _potential;
	[SerializeField] private GameObject _slotContainer;
	[SerializeField] private TMPro.TextMeshProUGUI _slotName;

	[SerializeField] private GameObject _setContainer;
	[SerializeField] private TMPLayoutWidthFitter _setLabel;
	[SerializeField] private RectTransform _setIconParent;
	[SerializeField] private TMPLayoutWidthFitter _setName;

	[SerializeField] private ParticleSystem _mainParticle;

	public class Config
	{
		/// <summary>
		/// Items are shown from the head of this queue, and NextReward removes them as they are
		/// passed; AddRewards appends to it.
		/// </summary>
		public Queue<IItemModel> Items;
		public List<Action> OnFinish;
	}

	private const string ANIMATION_SHOW = "show_reward";
	private const string ANIMATION_HIDE = "hide_reward";

	private Config _config;
	private QLItemIcon _icon;
	private QLItemIcon _setIcon;
	/// <summary>
	/// Sorting orders captured once, index-aligned with _depthRenderers, so repeated SetDepth calls
	/// offset from the original values instead of stacking.
	/// </summary>
	private List<int> _initialDepths;
	private int? _initialItemIconDepth;
	/// <summary>
	/// Set once the last item is passed, so further NextReward calls are ignored while the hide
	/// animation plays.
	/// </summary>
	private bool _isClosing;

	protected override void Awake()
	{
		ListenToEvents(GameEventType.LocalizationChanged);

		base.Awake();
	}

	protected override void UpdateLocalization()
	{
		if (_newReward != null)
		{
			_newReward.text = Lexicon.GetByTextTag("I_NEW_REWARD");
		}
	}

	public override TweenBase Show(object parameter)
	{
		// The new-reward label and the item texts stay hidden until ShowReward fills them for the
		// first item.
		_newReward.gameObject.Deactivate();

		if (_preloadingItems != null)
		{
			_preloadingItems.Deactivate();
		}

		GameMaster.Events.Rise(GameEventType.PauseCurrencyUpdateAnimations);
		ChangeItemObjectsVisiblity(false);

		Init(parameter as Config);

		return ShowAnimation();
	}

	public override TweenBase Hide()
	{
		_particlesAnimationParent.Deactivate();
		_newReward.gameObject.Deactivate();

		return base.Hide();
	}

	public override void SetDepth(int depth)
	{
		if (this == null || this.Destroyed())
		{
			return;
		}

		// On the first call, each renderer's current sorting order is recorded. A missing renderer
		// closes the popup and stops the capture, which leaves the list shorter than
		// _depthRenderers.
		if (_initialDepths == null)
		{
			_initialDepths = new List<int>();
			for (int i = 0, count = _depthRenderers.Count; i < count; i++)
			{
				Renderer renderer = _depthRenderers[i];

				if (renderer == null || renderer.Destroyed())
				{
					CloseSelf();
					break;
				}

				_initialDepths.Add(renderer.sortingOrder);
			}
		}

		if (_initialItemIconDepth == null)
		{
			_initialItemIconDepth = _itemIconCanvas.sortingOrder;
		}

		// Each renderer gets its recorded order plus depth, e.g. a recorded 5 with depth 100
		// becomes 105. An index past the recorded list logs a warning and stops.
		for (int i = 0, count = _depthRenderers.Count; i < count; i++)
		{
			if (i >= _initialDepths.Count)
			{
				Log.Message(MessageType.Warning, "Initial depth is not created");
				break;
			}

			Renderer renderer = _depthRenderers[i];

			if (renderer == null || renderer.Destroyed())
			{
				CloseSelf();
				break;
			}

			int initialDepth = _initialDepths[i];
			renderer.sortingOrder = initialDepth + depth; // new depth
		}

		// The icon canvas must override sorting, or its own sortingOrder would be ignored and it
		// would take the parent's order.
		_itemIconCanvas.overrideSorting = true;

		if (_initialItemIconDepth != null)
		{
			_itemIconCanvas.sortingOrder = _initialItemIconDepth.Value + depth;
		}

		base.SetDepth(depth);
	}

	protected override void OnDisable()
	{
		GameMaster.Events.Rise(GameEventType.UnPauseCurrencyUpdateAnimations);
		GameMaster.Events.Rise(GameEventType.RewardClaimed);

		// Unity still reports enabled as true when OnDisable comes from the GameObject being
		// deactivated. In that case the config and this popup's delayed jobs are dropped;
		// disabling only the component keeps them.
		if (enabled)
		{
			_config = null;
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
		}

		base.OnDisable();
	}

	private void ChangeItemObjectsVisiblity(bool show)
	{
		_textQuality.gameObject.ChangeActive(show);
		_textNameWithQuality.gameObject.ChangeActive(show);
		_textNameWithoutQuality.gameObject.ChangeActive(show);
		_textDesc.gameObject.ChangeActive(show);
		_particlesAnimationParent.ChangeActive(show);
	}

	/// <summary>
	/// Collects only GearItem entries from the queue and hands them to the icon cache, which calls
	/// onFinish when done.
	/// </summary>
	private void LoadAllIcons(Action onFinish)
	{
		var iconsToDownload = new List<GearItem>();
		foreach (var item in _config.Items)
		{
			var gearItem = item as GearItem;
			if (gearItem != null)
			{
				iconsToDownload.Add(gearItem);
			}
		}

		ResourceLoader.CacheItemIcons(iconsToDownload, onFinish);
	}

	private void UpdatePalettes(int colorIndex)
	{
		for (int i = 0; i < _palettes.Count; i++)
		{
			var particle = _palettes[i] as QLParticleColorPalette;
			if (particle != null)
			{
				particle.ColorIndex = colorIndex;
				particle.updateColor();
				continue;
			}

			var image = _palettes[i] as QLImageColorPalette;
			if (image != null)
			{
				image.ColorIndex = colorIndex;
				image.updateColor();
				continue;
			}

			var text = _palettes[i] as UUITextMeshProColorPalette;
			if (text != null)
			{
				text.ColorIndex = colorIndex;
				text.updateColor();
				continue;
			}
		}
	}

	/// <summary>
	/// Returns early if the Unity object is already destroyed, since this may run from a callback
	/// after the popup is gone.
	/// </summary>
	private void ShowReward()
	{
		if (this == null || this.Destroyed())
		{
			return;
		}

		if (_config.Items == null || _config.Items.Count <= 0)
		{
			CloseSelf(); // no reward
			return;
		}

		// Peek, not Dequeue: the item stays at the head until NextReward removes it. A non-gear
		// item or a GraphicsID of 0 closes the popup.
		var item = _config.Items.Peek() as GearItem;
		if (item == null || item.GraphicsID == 0)
		{
			CloseSelf(); // no reward
			return;
		}

		// One icon is created lazily and reused, with Set replacing its content for each item.
		if (_icon == null)
		{
			_icon = ResourceLoader.CreateIcon(_iconParent);
		}

		// A FakeAmount above 1 forces that amount onto the icon preview; otherwise the icon shows
		// the item's own amount.
		if (item.FakeAmount > 1)
		{
			_icon.Set(new QLItemIcon.Config() { Item = item, IconSize = 190, ForceAmount = item.FakeAmount, ShowAmountInPreview = true });
		}
		else
		{
			_icon.Set(new QLItemIcon.Config() { Item = item, IconSize = 190 });
		}

		ChangeItemObjectsVisiblity(true);
		_animator.Play(ANIMATION_SHOW, -1, 0);
		// Stopping before playing restarts the particle effect from the beginning for each new
		// item. The reward sound is restarted in the same way below.
		_mainParticle.Stop(true);
		_mainParticle.Play(true);
		UpdatePalettes(item.GetQualityColorIndex());
		SetText(item);
		SetupPotential(item);
		SetSetName(item);
		SetSlotName(item);

		Audio.StopSound("reward_appear");
		Audio.PlaySound("reward_appear");
	}

	private void SetSlotName(GearItem item)
	{
		if (_slotContainer == null || _slotName == null)
		{
			return;
		}

		// For a part, the slot shown is that of the item it combines into.
		if (item.IsPart || item.IsWearable())
		{
			_slotName.text = Lexicon.GetEquipSlot(item.IsPart ? item.ShardCombineItem.Slot : item.Slot).ToUpper();
			_slotContainer.Activate();
			return;
		}

		_slotContainer.Deactivate();

	}

	private void SetSetName(GearItem item)
	{
		if (_setContainer == null || _setName == null || _setLabel == null)
		{
			return;
		}

		// For a part, set data comes from the combined item. A set ID of 0 means no set, so the
		// container is hidden.
		var i = item.IsPart ? item.ShardCombineItem : item;
		if (i.WearableSetID == 0)
		{
			_setContainer.Deactivate();
			return;
		}
		_setContainer.Activate();

		var setName = GameMaster.World.WearableSets.GetSetName(i.WearableSetID) ?? string.Empty;
		_setName.SetText(setName);
		_setLabel.SetText(Lexicon.GetByTextTag("T_EMBLEM"));

		// The set name and label stay visible even when there is no icon parent or icon item; only
		// the icon is skipped.
		if (_setIconParent == null)
		{
			return;
		}

		var setIconItem = GameMaster.World.WearableSets.GetSetIconItem(i.WearableSetID);
		if (setIconItem == null)
		{
			return;
		}

		SetupSetIcon();
		// The icon is sized to the parent's width, and its amount and level elements are removed.
		var config = new QLItemIcon.Config
		{
			Item = setIconItem,
			IconSize = (int)_setIconParent.sizeDelta.x,
			ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
		};

		if (_setIcon == null)
		{
			return;
		}
		_setIcon.Set(config);
		_setIconParent.gameObject.Activate();
	}

	private void SetupSetIcon()
	{
		if (_setIcon != null)
		{
			return;
		}

		_setIcon = ResourceLoader.CreateIcon(_setIconParent.transform);

		if (_setIcon == null)
		{
			Log.Message(MessageType.Warning, "QLClaimRewardsPopup: set icon not created");
		}
	}

	private void SetupPotential(GearItem item)
	{
		// Only orbs, wearables and parts show potential; for parts, the combined item's potential
		// is used. Anything else blanks the label.
		if (item == null || !item.IsOrb && !item.IsWearable() && !item.IsPart)
		{
			_potential.text = string.Empty;
			return;
		}

		_potential.text = $"{Lexicon.GetByTextTag("I_POTENTIAL")}: {(item.IsPart ? item.ShardCombineItem.Potential : item.Potential)}";
	}

	/// <summary>
	/// Sets each particle's start colour to white, with its GameObject briefly inactive. NextReward
	/// calls this before ShowReward applies the next item's quality colour.
	/// </summary>
	private void ResetColors()
	{
		for (int i = 0; i < _particles.Count; i++)
		{
			_particles[i].gameObject.SetActive(false);
			var main = _particles[i].main;
			main.startColor = Color.white;
			_particles[i].gameObject.SetActive(true);
		}
	}

	private void SetText(IItemModel item)
	{
		if (item == null)
		{
			return;
		}

		// A gold amount suffix is added when there is more than one item, or always for parts.
		var amountText = item.Amount > 1 || item.IsPart ? "<color=#FDD64AFF> x" + StringFormatter.BigNumberSymbolicated(item.Amount) + "</color>" : string.Empty;
		var quality = item.IsPart ? Lexicon.GetByTextTag("I_QUALITY_PART_OF", Lexicon.GetItemQuality(item.Quality).ToUpperInvariant()) : Lexicon.GetItemQuality(item.Quality);
		var nameAmount = item.Name.ToUpperInvariant() + amountText;
		var hasDesc = !string.IsNullOrEmpty(item.Description);

		// The texts have two layouts. With a description, the name goes to _textNameWithoutQuality
		// and the quality text is blanked. Without one, the name goes to _textNameWithQuality next
		// to the quality text.
		_textNameWithQuality.text = hasDesc ? string.Empty : nameAmount;
		_textNameWithoutQuality.text = hasDesc ? nameAmount : string.Empty;
		_textQuality.text = hasDesc ? string.Empty : quality;
		_textDesc.text = item.Description ?? string.Empty;
	}

	/// <summary>
	/// Invokes every non-null callback in list order, including any appended by AddRewards.
	/// </summary>
	private void OnFinish()
	{
		if (_config.OnFinish == null)
		{
			return;
		}

		for (int i = 0; i < _config.OnFinish.Count; i++)
		{
			if (_config.OnFinish[i] == null)
			{
				continue;
			}

			_config.OnFinish[i]();
		}
	}

	public void NextReward()
	{
		if (_isClosing)
		{
			return;
		}

		// Removes the item that was just shown. If the queue is now empty, the popup starts
		// closing; otherwise colours are reset and the new head is shown.
		if (_config.Items.Count > 0)
		{
			_config.Items.Dequeue(); // remove item which was already shown
		}

		if (!_isClosing && _config.Items.Count <= 0)
		{
			_isClosing = true;
			// The hide animation is played only from the show state. From any other state nothing
			// is played here, though _isClosing is already set.
			if (_animator.GetCurrentAnimatorStateInfo(0).IsName(ANIMATION_SHOW)) // if its playing, dont cause animator transition
			{
				_animator.Play(ANIMATION_HIDE, -1, 0); // go to hide animation and close popup
			}
			Audio.PlaySound("reward_disappear");
		}
		else
		{
			ResetColors();
			ShowReward();
		}
	}

	public void FinishAndClose()
	{
		// Callbacks run before CloseSelf, so they happen while the popup still exists.
		OnFinish();
		CloseSelf();
	}

	public void AddRewards(object configObject)
	{
		// Anything that is not a Config, or has no item queue, is ignored.
		if (configObject == null || !(configObject is Config)) return;

		Config addedConfig = (Config)configObject;
		if (addedConfig.Items == null) return;

		if (_config.OnFinish == null)
		{
			_config.OnFinish = new List<Action>();
		}

		if (addedConfig.OnFinish != null)
		{
			_config.OnFinish.AddRange(addedConfig.OnFinish);
		}

		// Items are moved rather than copied, which leaves the caller's queue empty afterwards.
		while (addedConfig.Items.Count > 0)
		{
			_config.Items.Enqueue(addedConfig.Items.Dequeue());
		}
	}
}
