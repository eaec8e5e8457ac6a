/*
 * Sets up one inventory button's label, colour and clickability, and passes its position among its
 * siblings to a click callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class QLHeroInventoryButton : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _title;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Color _enabledColor;
    [SerializeField]
    private Color _disabledColor;
    public void SetText(string title)
    {
        _title.text = title;
    }

    UnityEngine.Events.UnityAction<int> _onClick;
    public void SetButton(bool isEnabled, UnityEngine.Events.UnityAction<int> onClick)
    {
        _button.interactable = isEnabled;
        _title.color = isEnabled ? _enabledColor : _disabledColor;

        // Only the first callback after enabling is registered; later calls just update state, so
        // listeners never stack.
        if (_onClick == null)
        {
            _onClick = onClick;
            _button.onClick.AddListener
            (
                () =>
                {
                    // The sibling index is read at click time, so reordering changes it.
                    onClick(transform.GetSiblingIndex());
                }
            );
        }
    }

    private void OnDisable()
    {
        // Clearing both lets SetButton register again after re-enabling.
        _button.onClick.RemoveAllListeners();
        _onClick = null;
    }
}
