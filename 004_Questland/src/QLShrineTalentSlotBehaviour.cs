/*
 * Extends the pet inventory slot for the shrine: besides the base display it shows a talent's
 * extract cost with its currency icon, plus a selection frame. A click reports the talent through
 * talentClickDelegate, then through OnSelect lets the panel clear all slots before this one marks
 * itself selected.
 */
using System;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;
using UnityEngine;

public class QLShrineTalentSlotBehaviour : QLInventoryPetSlotBehaviour
{
    public delegate void OnTalentClick(GearItem item);
    
    [Header("Extract")] [SerializeField] private TextMeshProUGUI _amountText;
    [SerializeField] private Transform _resourceIconParent;
    [SerializeField] private GameObject _selectFrame;
    [HideInInspector] public bool IsSelected;

    private QLItemIcon _resourceIcon;
    private GearItem _talent;
    public OnTalentClick talentClickDelegate;
    public Action OnSelect;

    public override void Setup(GearItem talent)
    {
        _talent = talent;
        base.Setup(talent);
        SetupDuplicateValue();
        // Forces the icon fully opaque after the base setup has run.
        if (_icon != null)
        {
            _icon.SetAlpha(1f);
        }
    }

    public override void OnClickPet()
    {
        // Talents with no copies ignore clicks. OnSelect must run before IsSelected is set,
        // because the reset it triggers clears every slot, this one included.
        if (talentClickDelegate != null && _talent != null && _talent.Amount > 0)
        {
            talentClickDelegate(_talent);
            if (OnSelect != null)
            {
                OnSelect();
                IsSelected = true;
                SetSelectedFrame();
            }

        }
    }
    

    private void SetupDuplicateValue()
    {
        if (_talent == null || !_talent.IsTalent())
        {
            return;
        }

        // A zero or negative cost is displayed as "0" and logged with the item ID.
        if (_talent.TemplateData.Talent.ExtractAmount > 0)
        {
            _amountText.text = _talent.TemplateData.Talent.ExtractAmount.ToString();
        }
        else
        {
            _amountText.text = "0";
            GLog.Warning("Resource amount equals 0", "Check talent item in panel ItemID: ", _talent.ID);
        }

        // The currency icon is created once per slot and re-set with an item built from the
        // talent's ExtractTemplate.
        if (_resourceIcon == null)
        {
            _resourceIcon = ResourceLoader.CreateIconOptimized(_resourceIconParent, QLItemIconElements.None);
        }
        var currency = GearItem.CreateItem(_talent.TemplateData.Talent.ExtractTemplate);
        var config = new QLItemIcon.Config()
        {
            Item = currency,
            IconSize = 22,
            ForceAmount = -1
        };
        _resourceIcon.Set(config);

    }

    public void SetSelectedFrame()
    {
        _selectFrame.ChangeActive(IsSelected);
    }
}
