/*
 * One threshold marker on the daily-points track: a highlight when the threshold is reached, the
 * point value while it is uncollected, and an icon once it is collected; IsMarked returns the last
 * mark that was set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLQuestPointWidget : MonoBehaviour
{
    [SerializeField] private Image _activeBg;
    [SerializeField] private Image _icon;
    [SerializeField] private TextMeshProUGUI _value;

    private bool _isMarked;

    public void SetVales(bool mark, bool collected, int value = 0)
    {
        if (_activeBg == null)
        {
            return;
        }
        _activeBg.gameObject.SetActive(mark);
        _value.gameObject.SetActive((value >= 0) && !collected);
        _value.text = value.ToString();
        _isMarked = mark;
        _icon.gameObject.SetActive(collected);
    }

    public bool IsMarked()
    {
        return _isMarked;
    }
}
