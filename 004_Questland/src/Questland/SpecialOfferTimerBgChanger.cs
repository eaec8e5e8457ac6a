/*
 * Switches the Image's sprite between the normal and special timer backgrounds, skipping the
 * assignment when the requested kind is already shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [RequireComponent(typeof(Image))]
    public class SpecialOfferTimerBgChanger : MonoBehaviour
    {
        [SerializeField] private Sprite _normalTimerBackground;
        [SerializeField] private Sprite _specialTimerBackground;
        
        private Image _image;
        /// <summary>
        /// Null until the first ChangeBackground call, so that call always assigns a sprite.
        /// </summary>
        private bool? _isUsingSpecial;
        
        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        public void ChangeBackground(bool useSpecial)
        {
            if (_isUsingSpecial.HasValue && useSpecial == _isUsingSpecial.Value)
            {
                return;
            }

            _isUsingSpecial = useSpecial;

            _image.sprite = useSpecial ? _specialTimerBackground : _normalTimerBackground;
        }
    }
}
