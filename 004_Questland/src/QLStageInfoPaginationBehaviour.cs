/*
 * Sets up one slot in a stage pagination strip. SetSlot picks the normal or boss icon, the
 * current-stage highlight, the lock overlay and the trailing dots, and passes alpha 0.5 for locked
 * slots. SetActive later toggles only the highlight.
 */
using Questland;
using TMPro;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class QLStageInfoPaginationBehaviour : MonoBehaviour
{
    [SerializeField]
    private Image _normal;

    [SerializeField]
    private Image _boss;

    [SerializeField]
    private Image _current;

    [SerializeField]
    private Image _locked;

    [SerializeField]
    private Image _dots;

    [SerializeField]
    private TextMeshProUGUI _text;

    [SerializeField]
    private Color _currentBossColor;

    [SerializeField]
    private Color _currentNormalColor;

    public void SetSlot(bool isBoss, bool isCurrent, bool isUnlocked, bool isLast, int locationNumber, int stageNumber)
    {
        _normal.gameObject.SetActive(!isBoss);
        _boss.gameObject.SetActive(isBoss);
        _current.gameObject.SetActive(isCurrent);
        // The tint is set even when the highlight is hidden, so a later SetActive(true) shows the
        // right boss or normal color.
        _current.color = ((!isBoss) ? _currentNormalColor : _currentBossColor);
        _locked.gameObject.SetActive(!isUnlocked);
        _dots.gameObject.SetActive(!isLast);
        // The label shows only on screens taller than 1000 pixels.
        _text.gameObject.SetActive(Screen.height > 1000);
        _normal.SetAlpha((!isUnlocked) ? 0.5f : 1f);
        _boss.SetAlpha((!isUnlocked) ? 0.5f : 1f);
        _locked.SetAlpha((!isUnlocked) ? 0.5f : 1f);
        _dots.SetAlpha((!isUnlocked) ? 0.5f : 1f);
        _text.SetAlpha((!isUnlocked) ? 0.5f : 1f);
        // For example, location 3 and stage 7 give "3-7".
        _text.text = locationNumber + "-" + stageNumber;
    }

    public void SetActive(bool active)
    {
        _current.gameObject.SetActive(active);
    }
}
