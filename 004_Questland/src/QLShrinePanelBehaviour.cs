/*
 * Shows the hero's talents in a looping grid, a preview of the chosen talent with its level
 * progress, and three extract currencies with their amounts. On enable it loads the talent
 * inventory asynchronously, optionally filters it, fills the grid and selects the first slot. The
 * grid creates slots through OnCreateGridItemDelegate, which hooks each slot's click and select
 * events back into this panel. A click runs SetupAll, which redraws preview, progress, name and
 * button and then records the talent as current. ExtractTalent and the description popup both read
 * that recorded talent and redraw the panel when they finish.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using DataEntity;
using Questland;

public class QLShrinePanelBehaviour : GenericPanel
{
    [SerializeField] private QLLoopGrid _gridWithTalents;
    [SerializeField] private SwitchBehaviour _isFilterEnabled;
    [SerializeField] private QlSortItemsBehaviour _sorter; 
    [SerializeField] private QLShrineTalentSlotBehaviour _talentSlotPrefab;

    [Header("Top")] 
    [SerializeField] private Transform _redIconParent;
    [SerializeField] private Transform _blueIconParent;
    [SerializeField] private Transform _pinkIconParent;
    [SerializeField] private TextMeshProUGUI _redAmount;
    [SerializeField] private TextMeshProUGUI _blueAmount;
    [SerializeField] private TextMeshProUGUI _pinkAmount;
    
    [Header("Middle")]
    [SerializeField] private RectTransform _previewRoot;
    [SerializeField] private TextMeshProUGUI _talentLevelText; 
    [SerializeField] private TextMeshProUGUI _talentProgressText; 
    [SerializeField] private QLProgressBar _progressBar; 
    [SerializeField] private TextMeshProUGUI _talentName;
    [SerializeField] private QLButtonLoader _button;

    private List<QLShrineTalentSlotBehaviour> _talentSlots = new List<QLShrineTalentSlotBehaviour>();
    private List<GearItem> _currentItems;
    private ItemFilter _filter;
    private QLItemIcon _itemIcon;
    private GearItem _currentSelectedTalent;
    private QLItemIcon _blueResourceIcon;
    private QLItemIcon _redResourceIcon;
    private QLItemIcon _pinkResourceIcon;
    private uint[] _currencyID;

    protected override void CustomAwake()
    {
        base.CustomAwake();
        // Without the Cataclysm setting the grid delegates are never attached, so no slots are
        // created or bound through this panel's handlers.
        if (!GameplaySettings.Cataclysm.Get())
        {
            return;
        }

        _gridWithTalents.OnGridItemCreateDelegate += OnCreateGridItemDelegate;
        _gridWithTalents.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
    }

    private void OnDestroy()
    {
        UnsubscribeTalentDelegats();
    }

    /// <summary>
    /// Detaches the handlers added in OnCreateGridItemDelegate from every slot created so far, so
    /// the slots no longer hold references back into this panel.
    /// </summary>
    private void UnsubscribeTalentDelegats()
    {
        if (_talentSlots != null)
        {
            for (var i = 0; i < _talentSlots.Count; i++)
            {
                _talentSlots[i].talentClickDelegate -= SetupAll;
                _talentSlots[i].OnSelect -= ResetAllTalent;
            }
        }
    }

    protected override void CustomOnEnable()
    {
        base.CustomOnEnable();
        // Currency IDs are re-read each time the panel opens and sorted descending; index 0, 1 and
        // 2 map to blue, red and pink, so IDs {5, 9, 7} become {9, 7, 5} and 9 is shown as blue.
        _currencyID = GameMaster.World.ItemTemplates.GetCachedExtractCurrency().ToArray();
        _currencyID = _currencyID.OrderByDescending(x => x).ToArray();
        // Clearing the old list means SelectFirstTalent selects nothing until the async callback
        // stores the fresh items.
        _currentItems = null;
        SortFilterAndSetupGridItems();
        SetupResources();
    }
    

    private void SortFilterAndSetupGridItems()
    {
        // The callback receives talents sorted by talent level; when the filter switch is on the
        // list is narrowed by _filter before it is stored, the grid is refilled and the first slot
        // is selected.
        GameMaster.World.Hero.Gear.GetInventoryItemsByTypeAsync(InventoryType.Talents, InventorySort.TalentLevel, (currentItems) =>
            {
                if (_isFilterEnabled.Value)
                {
                    currentItems = _filter.Filter(currentItems);
                }

                _currentItems = currentItems;
                if (_currentItems == null)
                {
                    GLog.Warning("_currentItems are null in pets");
                }

                SetupInventoryItems();
                SelectFirstTalent();
            }
        );
        

    }

    private void SetupInventoryItems()
    {
        if (_gridWithTalents == null)
        {
            return;
        }
        // Also called after an extraction and after the popup closes, so the slots show the
        // changed amounts.
        _gridWithTalents.AddGridItems(_currentItems);
        _gridWithTalents.Reposition();
    }

    private void SetCurrentSelectedTalent(GearItem item)
    {
        _currentSelectedTalent = item;
    }

    private void SelectFirstTalent()
    {
        // Needs both a created slot and a loaded item; an empty inventory leaves the preview as it
        // was.
        if (_talentSlots != null && _talentSlots.Count > 0 && _talentSlots[0] != null
            && _currentItems != null && _currentItems.Count > 0)
        {
            // OnClickPet runs the slot's handlers only if its talent has a positive amount,
            // clearing every slot before marking this one; SetupAll with the first item then fills
            // the preview even when that click was ignored.
            _talentSlots[0].IsSelected = true;
            _talentSlots[0].OnClickPet();
            SetupAll(_currentItems[0]);
        }
    }
    
    /// <summary>
    /// Each new slot is wired to SetupAll and ResetAllTalent and kept in _talentSlots, so selection
    /// resets and unsubscription can reach it later.
    /// </summary>
    private MonoBehaviour OnCreateGridItemDelegate()
    {
        var slot = CreateSlot();
        slot.talentClickDelegate += SetupAll;
        slot.OnSelect += ResetAllTalent;
        _talentSlots.Add(slot);
        return slot;
    }

    /// <summary>
    /// Behaviours that are not talent slots are ignored; an item that is not a GearItem is passed
    /// on as null.
    /// </summary>
    private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
    {
        var talentSlot = behaviour as QLShrineTalentSlotBehaviour;
        if (talentSlot == null)
        {
            return;
        }
        talentSlot.Setup(item as GearItem);
    }

    private void UpdateButtonContent(GearItem item)
    {
        // The button shows the default title and the cost of one extraction: ExtractAmount items
        // of the ExtractTemplate currency.
        _button.UpdateContent(
            Lexicon.GetByTextTag(_button.DefaultTitleLexiconTag),
            item.TemplateData.TalentInfo.ExtractAmount,
            QLTextIconType.Unknown,
            null,
            QLTextIconType.Unknown,
            item.TemplateData.TalentInfo.ExtractTemplate);
    }

    private void SetupName(GearItem item)
    {
        _talentName.text = item != null ? item.Name : string.Empty;
    }

    /// <summary>
    /// The item becomes _currentSelectedTalent only after the display is built from it;
    /// ShowDescriptionPopup and ExtractTalent read that field later.
    /// </summary>
    private void SetupAll(GearItem item)
    {
        PreviewSelectedTalent(item);
        SetupProgressBar(item);
        SetupName(item);
        UpdateButtonContent(item);
        SetCurrentSelectedTalent(item);
    }

    private void PreviewSelectedTalent(GearItem item)
    {
        if (item == null)
        {
            return;
        }
        if (_itemIcon == null)
        {
            _itemIcon = ResourceLoader.CreateIconOptimized(_previewRoot, QLItemIconElements.None);
        }
        // The preview icon is created once and reused; its size follows the preview root's height,
        // and tapping it opens the description popup for the current talent.
        var config = new QLItemIcon.Config()
        {
            Item = item,
            IconSize = (int) _previewRoot.sizeDelta.y,
            IconType = IconType.Preview,
            OnItemSelected = (i) =>
            {
                ShowDescriptionPopup();
            }
        };
        _itemIcon.Set(config);
    }

    private void ShowDescriptionPopup()
    {
        if (_currentSelectedTalent != null)
        {
            
            // Closing the popup calls RefreshSelectedTalent, so the preview and grid are redrawn
            // afterwards.
            PopupManager.Instance.ShowPopup(PopupType.Talent, new QLTalentPopupBehaviour.Config()
            {
                Talent = _currentSelectedTalent,
                InShrineView = true,
                OnClose = RefreshSelectedTalent
            });
        }
    }

    private uint GetTalentExtractTemplateid(GearItem talent)
    {
        return talent.TemplateData.TalentInfo.ExtractTemplate;
    }

    private void RefreshSelectedTalent()
    {
        SetupAll(_currentSelectedTalent);
        SetupInventoryItems();
    }
    
    public void ExtractTalent()
    {
        // The request is sent only when the hero holds at least ExtractAmount items of the
        // talent's extract template; otherwise the call does nothing. On the response, currency
        // counts, preview and grid are redrawn.
        if (HeroActivity.HasEnoughItems(GetTalentExtractTemplateid(_currentSelectedTalent),_currentSelectedTalent.TemplateData.TalentInfo.ExtractAmount))
        {
            var request = new CraftingTalentExtractRequest(_currentSelectedTalent.ID.ToString());
            GameMaster.Network.SendRequest(request,(r) =>
            {
                RefreshResources();
                RefreshSelectedTalent();
            });
        }
       
    }
    
    private void SetupProgressBar(GearItem item)
    {
        if (item == null || item.IsTalent() == false)
        {
            return;
        }
        
        if (_talentLevelText == null || _talentProgressText == null)
        {
            return;
        }
        
        // Level data comes from the dependency container; without it, or without the text fields,
        // the progress display is left as it was.
        var levels = Di.Resolve<TalentLevels>();
        if (levels == null)
        {
            return;
        }

        _talentLevelText.text = item.TalentLevel.ToString();
        var requirements = new UpgradeReq ();
        
        // Below the maximum level the text shows owned copies against those needed for the next
        // level, e.g. 3 owned and 5 needed gives "3 / 5" and a bar at 0.6. At max level the text
        // is cleared and requirements keeps its default-constructed value.
        if (item.TalentLevel < levels.MaxLevel)
        {
            requirements = levels.GetAllRequirementsForLevel(item.TalentLevel, item.TalentLevel + 1);
            _talentProgressText.text = $"{item.Amount} / {requirements.Amount}";
        }
        else
        {
            _talentProgressText.text = string.Empty;
        }
        
        if (_progressBar != null)
        {
            var requiredItemAmount = (float) requirements.Amount;
            // The bar is written only for a positive requirement, which avoids dividing by zero;
            // otherwise it keeps its previous value.
            if (requiredItemAmount > 0)
            {
                _progressBar.Value = (float) item.Amount / requiredItemAmount;
            }
        }
    }

    private QLShrineTalentSlotBehaviour CreateSlot()
    {
        // worldPositionStays true parents the slot under the grid while keeping its world
        // transform.
        return Instantiate(_talentSlotPrefab, _gridWithTalents.transform, true); 
    }
    
    /// <summary>
    /// Clears the flag and frame on every slot; slots call this through OnSelect before marking
    /// themselves selected.
    /// </summary>
    private void ResetAllTalent()
    {
        for (var i = 0; i < _talentSlots.Count; i++)
        {
            _talentSlots[i].IsSelected = false;
            _talentSlots[i].SetSelectedFrame();
        }
    }
    
    private void SetupResources()
    {
        // Icons and amounts are set up only when exactly three currency IDs exist.
        if (_currencyID.Length == 3)
        {
            CreateResourceIcon(_blueIconParent, GearItem.CreateItem(_currencyID[0]), ref _blueResourceIcon);
            CreateResourceIcon(_redIconParent, GearItem.CreateItem(_currencyID[1]), ref _redResourceIcon);
            CreateResourceIcon(_pinkIconParent, GearItem.CreateItem(_currencyID[2]), ref _pinkResourceIcon);
            RefreshResources();
        }

    }

    private void RefreshResources()
    {
        _blueAmount.text = GameMaster.World.Items.ItemAmount(_currencyID[0]).ToString();
        _redAmount.text = GameMaster.World.Items.ItemAmount(_currencyID[1]).ToString();
        _pinkAmount.text = GameMaster.World.Items.ItemAmount(_currencyID[2]).ToString();
    }
    
    private void CreateResourceIcon(Transform parent, GearItem item, ref QLItemIcon icon)
    {
        // The ref field keeps the icon, so it is created on the first call and re-set afterwards.
        if (icon == null)
        {
            icon = ResourceLoader.CreateIconOptimized(parent, QLItemIconElements.None);
        }

        var config = new QLItemIcon.Config()
        {
            Item = item,
            IconSize = 48,
            ForceAmount = -1 //forbid to preface "x" symbol
        };
        icon.Set(config);
    }
    
    public void Close()
    {
        // Returns to the previous screen through the screen switcher.
        GameMaster.Switcher.SwitchToPreviousScreen(null);
    }
}
