/*
 * Shows a single gear reward on a panel: quality colors, stars, name and stats, a large animated
 * icon, set and slot info, a share button, a new-gear marker and a transform-into-parts toggle.
 * PreloadItem stores the item and builds the main and extra-item icons ahead of time. Show keeps
 * an already stored item over its argument, then runs every Set step, and each of them reads the
 * shared _item field. PlayRewardParticles, SkipAnimation and DisableSkip drive the particles,
 * animator and skip input afterwards. The toggle state is saved in GameplaySettings, and
 * TransformToParts reports it only for items that qualify.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Questland;

public class QLRewardPanel : MonoBehaviour
{
    private const float CHAR_WIDTH = 9.5f;

    /// <summary>
    /// Its children act as stars: SetStars turns them on or off by the item's quality color index.
    /// </summary>
    [SerializeField] private QLGrid _starGrid;

    [Header("Text")]
    [SerializeField] private TextMeshProUGUI _textQuality;
    [SerializeField] private TextMeshProUGUI _textName;
    [SerializeField] private TextMeshProUGUI _textPotential;
    [SerializeField] private QLRewardStatisticSlot _healthSlot;
    [SerializeField] private QLRewardStatisticSlot _defenceSlot;
    [SerializeField] private QLRewardStatisticSlot _attackSlot;
    [SerializeField] private QLRewardStatisticSlot _magicSlot;

    [SerializeField] private UUITextMeshProColorPalette _qualityPalette;
    [SerializeField] private QLImageColorPalette _glowPalette;

    /// <summary>
    /// Only read to find the longest particle duration used when skipping.
    /// </summary>
    [SerializeField] private List<ParticleSystem> _allParticles;
    /// <summary>
    /// Their start color is taken from the glow palette on every Show.
    /// </summary>
    [SerializeField] private List<ParticleSystem> _coloredParticles;
    [SerializeField] private ParticleSystem _rewardChestParticles;

    [SerializeField] private Animator _animator;

    [SerializeField] private Transform _itemIconContainer;
    /// <summary>
    /// Shows a copy of the generated icon's sprite, scaled down, instead of the icon's own image.
    /// </summary>
    [SerializeField] private Image _animatedImage;
    [SerializeField] private Image _maskImage;
    /// <summary>
    /// While its raycastTarget is on, the skip image receives input; Show turns it on and
    /// DisableSkip turns it off.
    /// </summary>
    [SerializeField] private Image _skipImage;

    [SerializeField] private GameObject _slotContainer;
    [SerializeField] private TextMeshProUGUI _slotName;

    [SerializeField] private GameObject _setContainer;
    [SerializeField] private TMPLayoutWidthFitter _setLabel;
    [SerializeField] private RectTransform _setIconParent;
    [SerializeField] private TMPLayoutWidthFitter _setName;

    [SerializeField] private Button _shareButton;

    [SerializeField] private Transform _extraItemParent;

    [Header("New gear")]
    [SerializeField] private CanvasGroup _cgNewGear;
    [SerializeField] private SwitchBehaviour _newGearSwitchBehaviour;

    [Header("Transform into Parts")]
    [SerializeField] private Button _btnTransformToggle;
    [SerializeField] private Image _imgTransformMark;

    /// <summary>
    /// The image inside the generated icon; it is kept disabled and only its sprite and size are
    /// copied.
    /// </summary>
    private Image _itemImage;
    /// <summary>
    /// Pooled extra-item icons keyed 0..n-1; entries are added by GetExtraItemIcon and only
    /// cleared, never removed.
    /// </summary>
    private Dictionary<int, QLItemIcon> _extraItemIcons = new Dictionary<int, QLItemIcon>();
    private QLItemIcon _itemIcon;
    private QLItemIcon _setIcon;
    private GearItem _item;
    private List<GearItem> _extraItems;
    /// <summary>
    /// Filled on the first SkipAnimation and reused afterwards.
    /// </summary>
    private float? _longestParitclesDuration;

    private bool _canBeTransformed; // only colored items
    private bool _transformToggleState;


    public bool TransformToParts
    {
        // A saved "on" state counts only when the current item passed the checks in
        // SetupTransformToggle.
        get { return _transformToggleState && _canBeTransformed; }
    }


    public void Show(GearItem item = null)
    {
        // The warning only fires when there is neither an argument nor an item stored earlier by
        // PreloadItem or a previous Show.
        if (item == null && _item == null)
        {
            Log.Message(MessageType.Warning, "Can't show reward becuse given item is null");

            return;
        }

        // A stored item wins over the argument, so PreloadItem is the way to replace an item
        // already shown.
        if (_item == null)
        {
            _item = item;
        }

        // Epic or better wearables record their potential on the app-review object.
        if (_item != null && _item.IsWearable() && _item.Quality >= GearItem.ItemQuality.Epic)
        {
            GameMaster.World.AppReview.BestRewardPotential = _item.Potential;
        }

        SetPalette();
        SetStars();
        SetText();
        // SetIcon runs again even after PreloadItem; it reuses the existing icon and only
        // reapplies the config.
        SetIcon();
        SetSetName();
        SetSlotName();
        SetAnimation();
        SetShareButton();
        SetNewGear();
        SetupTransformToggle();

        // SetIcon disables this image only when it creates the icon, so it is hidden again here
        // after the icon is set.
        if (_itemImage != null)
        {
            _itemImage.enabled = false;
        }

        if (_skipImage != null)
        {
            _skipImage.raycastTarget = true;
        }
    }


    private void SetShareButton()
    {
        // ShareReward disables the button while a share is pending, so it is made clickable again
        // for the new reward.
        _shareButton.interactable = true;

        var shareable = Di.Resolve<ShareableItem>();

        // Visible only when a ShareableItem service is registered and it accepts this item.
        _shareButton.gameObject.ChangeActive(shareable != null && shareable.IsShareable(_item));
    }

    private void SetNewGear()
    {
        // With the feature flag off, the new-gear group is hidden and the item is not checked.
        if (!GameMaster.Flags.ShowChestTransformIntoPartsCheckbox)
        {
            if (_cgNewGear != null)
            {
                _cgNewGear.gameObject.Deactivate();
            }

            return;
        }

        if (_cgNewGear == null)
        {
            return;
        }

        var itemsIndex = Di.Resolve<ItemsIndex>();

        // The marker shows only for templates the items index has not yet discovered.
        _cgNewGear.gameObject.ChangeActive(!itemsIndex.HasBeenDiscovered(_item.TemplateID));
    }

    /// <summary>
    /// Unlike Show, this overwrites the stored item; extraItems must not be null because
    /// SetExtraItems reads its Count.
    /// </summary>
    public void PreloadItem(GearItem item, List<GearItem> extraItems)
    {
        if (item == null)
        {
            Log.Message(MessageType.Warning, "Can't show reward becuse given item is null");

            return;
        }

        _item = item;
        _extraItems = extraItems;

        SetIcon();
        SetExtraItems();
    }

    public void ShareReward()
    {
        var shareable = Di.Resolve<ShareableItem>();

        if (shareable == null)
        {
            return;
        }

        // The button stays disabled until the share callback returns, which blocks repeated share
        // requests.
        _shareButton.interactable = false;

        shareable.Share(_item, success =>
                               {
                                   // The callback may arrive after the panel is destroyed; Unity's
                                   // overloaded null check catches that.
                                   if (this == null || this.Destroyed())
                                   {
                                       return;
                                   }

                                   _shareButton.interactable = true;

                                   if (success)
                                   {
                                       _shareButton.gameObject.Deactivate();
                                   }
                               });
    }

    private void SetPalette()
    {
        _qualityPalette.ColorIndex = _item.GetQualityColorIndex();
        _glowPalette.ColorIndex = _item.GetQualityColorIndex();

        // Every colored particle system gets the glow palette's color for the item's quality.
        for (int i = 0; i < _coloredParticles.Count; i++)
        {
            var main = _coloredParticles[i].main;
            main.startColor = _glowPalette.getColor();
        }

        _qualityPalette.updateColor();
        _glowPalette.updateColor();
    }

    private void SetStars()
    {
        int colorIndex = _item.GetQualityColorIndex();

        // Star i is shown when the color index is at least i, so index 0 shows one star and index
        // 2 shows three.
        for (int i = 0; i < _starGrid.transform.childCount; i++)
        {
            _starGrid.transform.GetChild(i).gameObject.SetActive(colorIndex >= i);
        }

        // The grid is laid out again after changing which children are active.
        _starGrid.Reposition(false);
    }

    private void SetText()
    {
        _textQuality.text = Lexicon.GetItemQuality(_item.Quality);
        _textName.text = _item.Name.ToUpper();
        _textPotential.text = Lexicon.Get(LexiconTags.I_POTENTIAL) + ": " + _item.Potential;

        // here we make the assumption that just one of these stats can be nonzero on our NEW items
        float attack = !_item.IsOrb ? _item.GetStat(GearItem.StatType.Attack) : _item.GetOrbType() == GearItem.StatType.Attack ? _item.GetOrbStat() : 0;
        float defence = !_item.IsOrb ? _item.GetStat(GearItem.StatType.Defence) : _item.GetOrbType() == GearItem.StatType.Defence ? _item.GetOrbStat() : 0;
        float health = !_item.IsOrb ? _item.GetStat(GearItem.StatType.Health) : _item.GetOrbType() == GearItem.StatType.Health ? _item.GetOrbStat() : 0;
        // Magic has no orb branch, so it stays 0 for orbs; an orb of type Health with an orb stat
        // of 50 gives health 50 and 0 for the rest.
        float magic = !_item.IsOrb ? _item.GetStat(GearItem.StatType.Magic) : 0;

        _healthSlot.Setup(health, _item.IsOrb);
        _defenceSlot.Setup(defence, _item.IsOrb);
        _attackSlot.Setup(attack, _item.IsOrb);
        _magicSlot.Setup(magic, _item.IsOrb);
    }

    private void SetIcon()
    {
        // The main icon is created once and reused by later PreloadItem and Show calls.
        if (_itemIcon == null)
        {
            _itemIcon = ResourceLoader.CreateIcon(_itemIconContainer);
            _itemIcon.UseLoadingSprite(false);
            _itemImage = _itemIcon.GetItemIcon();
            _itemImage.enabled = false;
        }

        // Orbs use size 100 and other items 200; frame, price, level and similar decorations are
        // stripped for the preview.
        var iconConfig = new QLItemIcon.Config()
        {
            Item = _item,
            IconSize = _item.IsOrb ? 100 : 200,
            IconType = IconType.Preview,
            ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                               QLItemIcon.RemovableElement.Price |
                               QLItemIcon.RemovableElement.Selected |
                               QLItemIcon.RemovableElement.Amount |
                               QLItemIcon.RemovableElement.Frame |
                               QLItemIcon.RemovableElement.Level |
                               QLItemIcon.RemovableElement.New
        };

        _itemIcon.Set(iconConfig);
        _animatedImage.gameObject.SetActive(true);
        // The animated and mask images copy the sprite and size of the generated icon before the
        // fixed scale is applied.
        _animatedImage.sprite = _itemImage.sprite;
        _maskImage.sprite = _itemImage.sprite;
        _animatedImage.rectTransform.sizeDelta = _itemImage.rectTransform.sizeDelta;
        _animatedImage.transform.localScale = new Vector3(0.56f, 0.56f, 1f);
    }

    private void SetExtraItems()
    {
        // All pooled icons are blanked and hidden first, so leftovers from a longer earlier list
        // do not stay visible.
        ClearExtraItems();

        // The loop covers the larger of pool and list: with 5 pooled icons and 2 items, indices
        // 0-1 are filled and 2-4 stay hidden; with an empty pool and 3 items, three icons are
        // created.
        int iconCount = Mathf.Max(_extraItemIcons.Count, _extraItems.Count);

        for (int i = 0; i < iconCount; i++)
        {
            var icon = GetExtraItemIcon(i);

            if (i < _extraItems.Count)
            {
                var iconConfig = new QLItemIcon.Config()
                {
                    Item = _extraItems[i],
                    IconSize = 60,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                                       QLItemIcon.RemovableElement.Price |
                                       QLItemIcon.RemovableElement.Selected |
                                       QLItemIcon.RemovableElement.Level |
                                       QLItemIcon.RemovableElement.New
                };

                icon.Set(iconConfig);
                // Null entries in the list leave their icon hidden.
                icon.gameObject.ChangeActive(iconConfig.Item != null);
            }
        }

        // The whole extra-item area is hidden when the list is empty.
        _extraItemParent.gameObject.ChangeActive(_extraItems.Count > 0);
    }

    private QLItemIcon GetExtraItemIcon(int index)
    {
        // A new icon is created when the index reaches the pool size; the callers ask for indices
        // in order from 0, so the keys stay contiguous.
        if (_extraItemIcons.Count <= index)
        {
            _extraItemIcons[index] = ResourceLoader.CreateIcon(_extraItemParent);
        }
        return _extraItemIcons[index];
    }

    private void ClearExtraItems()
    {
        // Uses Unity's destroyed-object check, so the pooled icons are not touched after the panel
        // is destroyed.
        if (this == null || this.Destroyed())
        {
            return;
        }

        foreach (var icon in _extraItemIcons)
        {
            // A config with a null item clears what the icon displayed.
            icon.Value.Set(new QLItemIcon.Config()
            {
                Item = null
            });
            icon.Value.gameObject.ChangeActive(false);
        }
    }

    private void SetupTransformToggle()
    {
        if (!GameMaster.Flags.ShowChestTransformIntoPartsCheckbox)
        {
            if (_btnTransformToggle != null)
            {
                _btnTransformToggle.gameObject.ChangeActive(false);
            }

            return;
        }

        if (_btnTransformToggle == null)
        {
            return;
        }

        // The flag's default is written only when no saved value exists, so a player's earlier
        // choice is kept.
        if (!GameplaySettings.ChestTransformIntoPartsToggle.Exists())
        {
            GameplaySettings.ChestTransformIntoPartsToggle.Set(GameMaster.Flags.ChestTransformIntoPartsCheckboxDefaultValue);
        }

        var itemsIndex = Di.Resolve<ItemsIndex>();

        _transformToggleState = GameplaySettings.ChestTransformIntoPartsToggle.Get();
        // Only items of Epic quality or better qualify, and only if they are wearable, not orbs,
        // not parts, and their template is already discovered.
        _canBeTransformed = _item.Quality >= GearItem.ItemQuality.Epic && !_item.IsOrb && _item.IsWearable() && itemsIndex.HasBeenDiscovered(_item.TemplateID) && !_item.IsPart;

        _btnTransformToggle.gameObject.ChangeActive(_canBeTransformed);

        // The loaded value is passed through ToggleTransform, which saves it again and updates the
        // checkmark.
        ToggleTransform(_transformToggleState);
    }

    private void SetSlotName()
    {
        if (_slotContainer == null || _slotName == null)
        {
            return;
        }

        if (_item.IsWearable() ||
            _item.IsPart)
        {
            // Parts show the slot of the item they combine into.
            _slotName.text = Lexicon.GetEquipSlot(_item.IsPart ? _item.ShardCombineItem.Slot : _item.Slot).ToUpper();
            _slotContainer.Activate();
        }
        else
        {
            _slotContainer.Deactivate();
        }
    }

    private void SetSetName()
    {
        if (_setContainer == null || _setName == null || _setLabel == null)
        {
            return;
        }

        // Parts take their set from the item they combine into.
        var setItem = _item.IsPart ? _item.ShardCombineItem : _item;

        // A set ID of 0 is treated as no set, and the set container is hidden.
        if (setItem.WearableSetID == 0)
        {
            _setContainer.Deactivate();

            return;
        }

        _setContainer.Activate();

        // A missing set name is shown as empty text.
        string setName = GameMaster.World.WearableSets.GetSetName(setItem.WearableSetID) ?? string.Empty;
        _setName.SetText(setName, false);
        _setLabel.SetText(Lexicon.GetByTextTag("T_EMBLEM"), false);

        if (_setIconParent == null)
        {
            return;
        }

        var emberItem = GameMaster.World.WearableSets.GetSetIconItem(setItem.WearableSetID);

        if (emberItem == null)
        {
            return;
        }

        // SetupSetIcon can leave _setIcon null when creation fails, which is why it is checked
        // below.
        SetupSetIcon();

        var iconConfig = new QLItemIcon.Config()
        {
            Item = emberItem,
            IconSize = (int)_setIconParent.sizeDelta.x,
            ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
        };

        if (_setIcon == null)
        {
            return;
        }

        _setIcon.Set(iconConfig);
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
            Log.Message(MessageType.Warning, "QLRewardPanel: set icon not created");
        }
    }

    /// <summary>
    /// isLegendary is reset to false on every Show; the new-gear switch is on for Epic or better.
    /// </summary>
    private void SetAnimation()
    {
        if (_animator != null)
        {
            _animator.SetBool("isLegendary", false);
        }

        if (GameMaster.Flags.ShowChestTransformIntoPartsCheckbox && _newGearSwitchBehaviour != null)
        {
            _newGearSwitchBehaviour.SetValue(_item.Quality >= GearItem.ItemQuality.Epic, false);
        }
    }

    /// <summary>
    /// Takes the largest main duration among the listed systems, skipping destroyed or missing
    /// ones; the result is 0 when there are none.
    /// </summary>
    private float GetLongestParticlesDuration()
    {
        float longestDuration = 0f;
        for (int i = 0; i < _allParticles.Count; ++i)
        {
            ParticleSystem ps = _allParticles[i];
            if (ps)
            {
                var main = ps.main;
                if (main.duration > longestDuration)
                {
                    longestDuration = main.duration;
                }
            }
        }
        return longestDuration;
    }

    public void PlayRewardParticles()
    {
        // Calling this again while the particles are playing does not restart them.
        if (!_rewardChestParticles.isPlaying)
        {
            _rewardChestParticles.gameObject.SetActive(true);
            _rewardChestParticles.Play(withChildren: true);
        }
    }

    public void ShowRewardImmediately()
    {
    }

    public void SkipAnimation()
    {
        if (!_longestParitclesDuration.HasValue)
        {
            _longestParitclesDuration = GetLongestParticlesDuration();
        }
        // The chest particles are advanced by the longest listed duration and then played again.
        _rewardChestParticles.Simulate(_longestParitclesDuration.Value);
        _rewardChestParticles.Play(withChildren: true);

        if (_animator != null)
        {
            _animator.SetTrigger("skip");
        }
    }

    /// <summary>
    /// Stops the skip image from catching input until the next Show.
    /// </summary>
    public void DisableSkip()
    {
        if (_skipImage != null)
        {
            _skipImage.raycastTarget = false;
        }
    }

    public void OnClickTransformIntoParts()
    {
        if (!GameMaster.Flags.ShowChestTransformIntoPartsCheckbox)
        {
            return;
        }

        ToggleTransform(!_transformToggleState);
    }

    private void ToggleTransform(bool value)
    {
        if (!GameMaster.Flags.ShowChestTransformIntoPartsCheckbox)
        {
            return;
        }

        // Without a checkmark image, the state is neither changed nor saved, so clicks have no
        // effect.
        if (_imgTransformMark == null)
        {
            return;
        }

        _transformToggleState = value;

        // Saved so the next panel reads the same choice in SetupTransformToggle.
        GameplaySettings.ChestTransformIntoPartsToggle.Set(_transformToggleState);
        _imgTransformMark.enabled = value;
    }
}
