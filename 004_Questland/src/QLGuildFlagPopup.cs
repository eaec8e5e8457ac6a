/*
 * Shows a flag-picking popup: Show reads a Config, hands each region slot the select callback and
 * the starting code, then plays the show animation. A slot pick stores the code and refreshes
 * every slot. Closing passes the stored code to the caller's callback, or alerts if none is
 * picked. Without a valid Config the callback stays null and closing just dismisses.
 */
using System;
using Tornelia.Stone;
using Questland;
using UnityEngine;

public class QLGuildFlagPopup : GenericPopupBehaviour
{
    public class Config
    {
        public string SelectCountryOnStart;
        public Action<string> OnSelected;
    }
    
    [SerializeField]
    private QLFlagRegionSlot[] _slots;

    private Action<string> _onSelected;
    private string _selectedFlagCode;
    
    public override TweenBase Show(object parameter)
    {
        Setup(parameter as Config);

        return ShowAnimation();
    }
    
    private void Setup(Config config)
    {
        if (config == null || config.OnSelected == null)
        {
            Log.Message(MessageType.Warning, "onSelected action cannot be null");
            return;
        }
            
        _onSelected = config.OnSelected;
        _selectedFlagCode = config.SelectCountryOnStart;
        // Slots up to the first one that reports it scrolled to its slot get true; every later
        // slot gets false.
        var isToSlotScroll = true;
        for (int i = 0; i < _slots.Length; i++)
        {
            var slot = _slots[i];
            slot.Setup(OnSelected, config.SelectCountryOnStart, isToSlotScroll);
            if (isToSlotScroll)
            {
                isToSlotScroll = !slot.IsScrolledToSlot;
            }
        }
    }
    
    public void OnClickClose()
    {
        if (_onSelected == null)
        {
            CloseSelf();
        }
        else if (string.IsNullOrEmpty(_selectedFlagCode))
        {
            AlertManager.Instance.ShowAlert("T_NO_FLAG_SELECTED");
        }
        else
        {
            _onSelected(_selectedFlagCode);
            CloseSelf();
        }
    }

    private void OnSelected(string countryCode)
    {
        if (_onSelected == null)
        {
            return;
        }
        
        _selectedFlagCode = countryCode;
        
        //refresh slots checkmarks
        for (int i = 0; i < _slots.Length; i++)
        {
            // The scroll flag is false here, so only the initial setup asks slots to scroll.
            _slots[i].Setup(OnSelected, countryCode, false);
        }
    }
}
