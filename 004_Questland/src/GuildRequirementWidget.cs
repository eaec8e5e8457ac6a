/*
 * Shows a guild's joining requirements in a text field that fades in and out by tweening a
 * CanvasGroup's alpha. Toggle flips the shared _enabled flag: when it turns on, the text is
 * rebuilt and faded in; when it turns off, it fades out. Hide always forces the off state. At most
 * one fade is tracked in _animation, and each new fade stops the one before it.
 */
using System.Text;
using Tornelia.Stone;
using Questland;
using TMPro;
using UnityEngine;

public class GuildRequirementWidget : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private CanvasGroup _canvasGroup;

    private TweenBase _animation;
    private bool _enabled;
    
    public void Toggle(Guild guild)
    {
        // A null guild only clears the text. _enabled and the current visibility are left
        // unchanged.
        if (guild == null)
        {
            _text.text = string.Empty;
            return;
        }

        _enabled = !_enabled;

        if (!_enabled)
        {
            AnimateOut();
            return;
        }
        
        SetText(guild);
        AnimateIn();
    }
    
    public void Hide()
    {
        _enabled = false;
        AnimateOut();
    }

    private void SetText(Guild guild)
    {
        var sb = new StringBuilder();

        // A requirement is listed only when it is above zero. For example, level 10, power 0 and
        // VIP 2 give two lines.
        if (guild.ReqMinHeroLevel > 0)
        {
            sb.AppendLine($"MIN. HERO LEVEL: {guild.ReqMinHeroLevel}");
        }
            
        if (guild.ReqMinHeroPower > 0)
        {
            sb.AppendLine($"MIN. HERO POWER: {StringFormatter.BigNumberSymbolicated(guild.ReqMinHeroPower)}");
        }

        if (guild.ReqMinVipLevel > 0)
        {
            sb.AppendLine($"MIN. VIP LEVEL: {guild.ReqMinVipLevel}");
        }

        _text.text = sb.ToString();
    }

    private void AnimateIn()
    {
        // If every requirement was zero, the text is empty and nothing fades in. _enabled still
        // stays true, though, so the next Toggle fades out.
        if (_text.text == string.Empty)
        {
            return;
        }

        if (_animation != null)
        {
            _animation.Stop();
        }
        
        _animation = new TweenCanvasGroupAlpha(_canvasGroup, 0f, 1f)
        {
            Time = 0.3f,
        };
        _animation.Play();

        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;
    }

    private void AnimateOut()
    {
        if (_animation != null)
        {
            _animation.Stop();
        }

        // The fade starts from the current alpha, so cutting a fade-in short carries on from where
        // it stopped.
        _animation = new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 0f)
        {
            Time = 0.3f,
        };
        _animation.Play();

        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;
    }
}
