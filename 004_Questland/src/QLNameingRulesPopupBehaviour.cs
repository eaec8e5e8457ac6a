/*
 * Shows the naming-rules popup: Show fills the title and body from localized text tags, resets
 * scrolling to the top, sizes the body label and scroll content to the text's rendered height,
 * then returns the show animation.
 */
using Tornelia.Stone;
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class QLNameingRulesPopupBehaviour : GenericPopupBehaviour
{
    [SerializeField] TextMeshProUGUI _labelTitle;
    [SerializeField] TextMeshProUGUI _labelContent;

    [SerializeField] private ScrollRect _scrollView;
    [SerializeField] private RectTransform _scrollContent;
    
    public override TweenBase Show(object parameter)
    {
        SetupDescription();
        return ShowAnimation();
    }

    private void SetupDescription()
    {
        _labelTitle.text = Lexicon.GetByTextTag("T_RULES_OF_NAMING_TITLE");
        _labelContent.text = Lexicon.GetByTextTag("I_RULES_OF_NAMING_CONTENT");
        
        _scrollView.verticalNormalizedPosition = 1f;
            
        // Rebuilds the text mesh now so that bounds reflect the newly set content before its
        // height is read.
        _labelContent.ForceMeshUpdate();
        _labelContent.rectTransform.SetUIHeight(_labelContent.bounds.size.y);
                
        if (_scrollContent != null)
        {
            var dif = 50;
            // The scroll content is made 50 units taller than the label, e.g. 400 becomes 450.
            _scrollContent.SetUIHeight(_labelContent.bounds.size.y + dif);
        }
    }
}
