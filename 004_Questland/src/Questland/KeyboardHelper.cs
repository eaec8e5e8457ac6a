/*
 * OnClicked raises FocusLostEvent; the empty default handler lets it fire with no subscribers.
 */
using System;
using UnityEngine;

namespace Questland
{
    public class KeyboardHelper : MonoBehaviour
    {
        public void OnClicked()
        {
            FocusLostEvent(this, EventArgs.Empty);
        }

        public event EventHandler FocusLostEvent = delegate { };
    }
}
