/*
 * Shows one combined effect as a coloured line made of its stat icon and its name in upper case.
 * The line uses the active colour when the effect is active and the inactive colour otherwise. An
 * optional dot image is added, and its sprite and shade are set separately through SetupSprites
 * and SetupDot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLCombineBonusPreviewBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The icon enlarged by two size units, three spaces, then the name.
        /// </summary>
        private const string NAME_WITH_ICON = "<size=+2>{0}</size>   {1}";
        
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private Color _inactiveColor;
        [SerializeField] private Color _inactiveLightColor;
        [SerializeField] private Color _activeColor;
        [SerializeField] private Image _effectDot;
        
        private CombinedEffect _bonus;
        private Sprite _dotSprite;
        private Sprite _partSprite;

        public void SetupSprites(Sprite dotSprite, Sprite partSprite)
        {
            _dotSprite = dotSprite;
            _partSprite = partSprite;
        }
        
        /// <summary>
        /// Only the inactive shades are used here, and brightColor picks the lighter one. The
        /// sprites come from SetupSprites, so call that first.
        /// </summary>
        public void SetupDot(bool show, bool brightColor = false, bool usePartsIcon = false)
        {
            if (_effectDot == null)
            {
                return;
            }
            _effectDot.gameObject.SetActive(show);
            _effectDot.sprite = usePartsIcon ? _partSprite : _dotSprite;
            _effectDot.color = brightColor ? _inactiveLightColor : _inactiveColor;
        }
        
        public void Setup(CombinedEffect bonus, long itemID)
        {
            _bonus = bonus;
            // A null bonus clears the label and gives it the inactive colour.
            if (_bonus == null)
            {
                _nameLabel.text = string.Empty;
                _nameLabel.color = _inactiveColor;
                return;
            }

            Color color = _bonus.IsActive ? _activeColor : _inactiveColor;
            _nameLabel.text = string.Format(NAME_WITH_ICON
                , QLTextIconGetter.GetStatString(_bonus.Type, color)
                , _bonus.Name.ToUpper());
            _nameLabel.color = color;
        }
    }
}
