/*
 * A component holding an icon image and an amount label, both set in the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class IngredientAmountBar : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _amountLabel;
    }
}
