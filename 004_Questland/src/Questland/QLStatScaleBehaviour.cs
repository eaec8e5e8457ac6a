/*
 * Draws the labels of a stat scale, the maximum value and half of it, each in one or more text
 * fields. SetScale ignores a value equal to the current one. Otherwise it writes the labels at
 * once, or it runs for each label a color fade to the highlight color, swaps the text when that
 * fade ends, and then fades back to the normal color. Running tweens are stored per label in a
 * dictionary, so a new scale stops the previous animation before starting its own.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
public class QLStatScaleBehaviour : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI[] _halfScales;
    [SerializeField] private TextMeshProUGUI[] _maxScales;

    [Header("Tween Values")]
    [SerializeField] private Color _normalColor;
    [SerializeField] private Color _highlightColor;
    [SerializeField] private float _animationTime;

    private int _currentScale;
    private readonly Dictionary<TextMeshProUGUI, TweenBase> _labelToTweenBases = new Dictionary<TextMeshProUGUI, TweenBase>();

    public void SetScale(int scaleValue, bool animate = false)
    {
        // _currentScale starts at 0, so a first call with 0 changes nothing and the labels keep
        // their authored text.
        if (_currentScale == scaleValue)
        {
            return;
        }

        _currentScale = scaleValue;

        if (!animate)
        {
            SetupScaleLabels();
            return;
        }
        
        SetTweens();
    }

    private void SetTweens()
    {
        SetTweensForHalfScales();
        SetTweensForWholeScales();
    }

    private void SetTweensForWholeScales()
    {
        for (int i = 0, c = _maxScales.Length; i < c; i++)
        {
            var label = _maxScales[i];
            RemoveAnimation(label);
            CreateHighlightTween(() =>
            {
                // The callback runs after the fade, when the component or label may already be
                // destroyed; Unity's null comparison catches that.
                if (this == null || this.Destroyed() || transform == null || label == null)
                {
                    return;
                }
                label.text = _currentScale.BigNumberSymbolicated().ToUpper();
            }, label);
        }
    }

    private void SetTweensForHalfScales()
    {
        for (int i = 0, c = _halfScales.Length; i < c; i++)
        {
            var label = _halfScales[i];

            RemoveAnimation(label);

            CreateHighlightTween(() =>
            {
                if (this == null || this.Destroyed() || transform == null || label == null)
                {
                    return;
                }
                // Integer division: a scale of 1000 shows 500, and a scale of 25 shows 12.
                label.text = (_currentScale / 2).BigNumberSymbolicated().ToUpper();
            }, label);
        }
    }

    private void CreateHighlightTween(System.Action onHighlight, TextMeshProUGUI label)
    {
        if (label == null)
        {
            return;
        }
        
        // Each leg takes half of _animationTime, so 0.6 gives 0.3 seconds to reach the highlight
        // and 0.3 to return. The fade starts from the label's current color, so an interrupted
        // fade continues from where it stopped.
        _labelToTweenBases[label] = new TweenTMProColorFade(label, label.color, _highlightColor)
        {
            Time          = _animationTime / 2,
            Creator       = this,
            Easing        = TweenEasing.CreateSimple(EasingType.EaseOut),
            OnFinish      = () =>
            {
               if (this == null || this.Destroyed() || transform == null || label == null)
               {
                   return;
               }
               onHighlight?.Invoke();
               // The finished highlight tween is removed before the return tween is stored under
               // the same label.
               RemoveAnimation(label);
               
               _labelToTweenBases[label] = new TweenTMProColorFade(label, label.color, _normalColor)
               {
                   Time    = _animationTime / 2,
                   Creator = this,
                   Easing  = TweenEasing.CreateSimple(EasingType.EaseOut)
               };
               _labelToTweenBases[label].Play();
            }
        };
        _labelToTweenBases[label].Play();
    }

    private void RemoveAnimation(TextMeshProUGUI label)
    {
        TweenBase runningTween;
        // A label with no stored tween is left alone; a stored tween is stopped, taken out of
        // TweensManager and dropped from the dictionary.
        if (_labelToTweenBases.TryGetValue(label, out runningTween))
        {
            if (runningTween != null)
            {
                runningTween.Stop();
                TweensManager.RemoveAnimation(runningTween);
                _labelToTweenBases.Remove(label);
            }
        }
    }

    private void SetupScaleLabels()
    {
        for (int i = 0, c = _maxScales.Length; i < c; i++)
        {
            _maxScales[i].text = _currentScale.BigNumberSymbolicated().ToUpper();
        }
        
        for (int i = 0, c = _halfScales.Length; i < c; i++)
        {
            _halfScales[i].text = (_currentScale / 2).BigNumberSymbolicated().ToUpper();
        }
    }
}
}
