/*
 * Shows one barter shop tab (its upper-cased name, lock icon and selected colour) and reports
 * clicks by tab index through the callback from SetDelegate. SetTab stores that index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLBarterShopTabBehaviour : MonoBehaviour
{
    #region Editor fields
    
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private GameObject _lock;
    [SerializeField] private Button _button;
    [SerializeField] private Color _active;
    [SerializeField] private Color _inactive;

    #endregion

    private OnBarterTabSleceted _onBarterTabSelected;
    private int _tabIndex;
    private bool _locked;

    public void SetTab(int index, string name, bool select, bool locked)
    {
        _tabIndex = index;

        _name.text = name.ToUpper();
        _lock.SetActive(locked);
        // The selected tab's button is disabled, so clicking it again does nothing.
        _button.interactable = !select;
        _name.color = select ? _active : _inactive;
        _locked = locked;
    }
    
    public void SetDelegate(OnBarterTabSleceted onSelect)
    {
        _onBarterTabSelected = onSelect;
    }

    public void OnClick()
    {
        // Locked tabs stay clickable but report nothing.
        if (_onBarterTabSelected != null && !_locked)
        {
            _onBarterTabSelected(_tabIndex);
        }
    }
}
