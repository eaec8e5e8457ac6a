/*
 * A panel that holds a serialized array of ingredient amount bars.
 */
using UnityEngine;

namespace Questland
{
    public class FeastPanelBehaviour : GenericPanel
    {
        [SerializeField] private IngredientAmountBar[] _ingredientsAmountBars;

    }
}
