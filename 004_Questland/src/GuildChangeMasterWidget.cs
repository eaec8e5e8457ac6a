/*
 * Shows or hides a guild popup by fading its CanvasGroup. Show works as a toggle: it fills the
 * title and text, choosing the text by whether the guild master is active, and fades in, or fades
 * out if the popup was already shown. Starting a fade stops any tween still running.
 */
using Tornelia.Stone;
using Questland;
using TMPro;
using UnityEngine;

public class GuildChangeMasterWidget : MonoBehaviour
{
    [SerializeField] CanvasGroup _canvasGroup;
    [SerializeField] TextMeshProUGUI _title;
    [SerializeField] TextMeshProUGUI _information;

    TweenBase _animation;

    bool _enabled;

    public void Show()
    {
        var guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
        // Returning here, before the flip, leaves the toggle state unchanged.
        if (guild == null)
        {
            GLog.Warning("guild is null");
            
            return;
        }
        
        _enabled = !_enabled;

        if (!_enabled)
        {
            AnimateOut();

            return;
        }
        
        _title.text = Lexicon.GetByTextTag("T_GUILD_DISMISS_POPUP");
        
        // An inactive guild master gets the dismiss text, an active one the how-to-dismiss text.
        if (!guild.GuildMasterIsActive)
            _information.text = Lexicon.GetByTextTag("I_GUILD_DISMISS_POPUP");
        else
            _information.text = Lexicon.GetByTextTag("I_GUILD_HOW_TO_DISMISS_POPUP");

        AnimateIn();
    }

    public void Hide()
    {
        AnimateOut();
    }
    
    void AnimateIn()
    {
        if (_animation != null)
        {
            _animation.Stop();
        }

        _animation = new TweenCanvasGroupAlpha(_canvasGroup, 0f, 1f)
        {
            Time = 0.3f
        };

        _animation.Play();

        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;
    }
    
    void AnimateOut()
    {
        if (_animation != null)
        {
            _animation.Stop();
        }

        // Starting from the current alpha lets an interrupted fade-in go out without jumping to
        // full opacity.
        _animation = new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 0f)
        {
            Time = 0.3f
        };

        _animation.Play();
        
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;
    }
}
