/*
 * Shows the star requirements for a battle stage in a panel that fades in or out. Show writes
 * three lines, one per star level, with the turn count from the stage for that level and
 * difficulty. Both directions stop the running fade before starting a new 0.3 s one. Input is
 * switched at once rather than at the end of the fade.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StarRequirementWidget : MonoBehaviour
{

    [SerializeField] private CanvasGroup _canvasGroupr = null;

    [SerializeField] private TextMeshProUGUI _starReqText1 = null;
    [SerializeField] private TextMeshProUGUI _starReqText2 = null;
    [SerializeField] private TextMeshProUGUI _starReqText3 = null;

    /// <summary>
    /// The fade in progress, kept so that a new fade can stop it.
    /// </summary>
    private Tornelia.Stone.TweenBase _animation = null;
    
    public void Show(Questland.BattleStage stage, Questland.BattleDifficulty difficulty)
    {
        // Without a stage, the panel fades out instead.
        if (stage == null)
        {
            Hide();
            return;
        }

        AnimateIn();
        
        // Each count is the stage's required turns minus one: a requirement of 6 shows 5.
        _starReqText1.text = Questland.Lexicon.GetByTextTag("T_WIN_A_FIGHT",stage.GetRequiredTurnsForStars(difficulty,1)-1);
        _starReqText2.text = Questland.Lexicon.GetByTextTag("I_WIN_IN_X_TURNS_UUI",stage.GetRequiredTurnsForStars(difficulty,2)-1);
        _starReqText3.text = Questland.Lexicon.GetByTextTag("I_WIN_IN_X_TURNS_UUI",stage.GetRequiredTurnsForStars(difficulty,3)-1);

    }

    public void Hide()
    {
        AnimateOut();

    }

    private void AnimateIn()
    {
        if (_animation != null)
        {
            _animation.Stop();
        }

        // The fade in always starts from alpha 0, whatever the panel shows now.
        _animation = new TweenCanvasGroupAlpha(_canvasGroupr.GetComponent<CanvasGroup>(), 0f, 1f)
        {
            Time = 0.3f,
        };

        _animation.Play();
        _canvasGroupr.interactable = true;
        _canvasGroupr.blocksRaycasts = true;
    }
    private void AnimateOut()
    {
        if (_animation != null)
        {
            _animation.Stop();
        }
        // The fade out starts from the current alpha, so an interrupted fade in fades smoothly
        // back.
        _animation = new TweenCanvasGroupAlpha(_canvasGroupr.GetComponent<CanvasGroup>(), _canvasGroupr.alpha, 0f)
        {
            Time = 0.3f,
        };
        _animation.Play();
        _canvasGroupr.interactable = false;
        _canvasGroupr.blocksRaycasts = false;
    }
}
