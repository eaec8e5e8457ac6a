/*
 * Exposes a single inspector-assigned text label for an item icon.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLItemIconElementText : QLItemIconElement
    {
        [SerializeField] private TextMeshProUGUI _text;
        
        public TextMeshProUGUI TextComponent => _text;
    }
}
