using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Déactivating popup manually means
    /// that it should stay deactivated
    /// when popup state changes.
    /// 
    /// If popup implements this interface, it's
    /// disable / enable canvas properties will be
    /// changed instead of the gameObject.
    /// 
    /// This way popup can still be in-active
    /// but it state will be changed as if 
    /// it is visible.
    /// </summary>
    public interface INotDeactivatedPopup
    {
        /// <summary>
        /// Toggles the canvas instead of the gameObject, so the popup's active state is not
        /// touched.
        /// </summary>
        void DisableCanvas();

        void EnableCanvas();
    }
}
