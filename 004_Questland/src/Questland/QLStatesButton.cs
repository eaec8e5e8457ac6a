/*
 * Extends the UI Button to record a press state: Clicked while the pointer is down and Normal
 * after release, each set before the base handler runs.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
    public class QLStatesButton : Button
    {
        public QLButtonState State;

        public override void OnPointerDown(PointerEventData eventData)
        {
            State = QLButtonState.Clicked;
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            State = QLButtonState.Normal;
            base.OnPointerUp(eventData);
        }
    }
}
