/*
 * Popup behaviour that adds nothing to GenericPopupBehaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Tornelia.Questland;

namespace Questland
{
    public class QLGuildBannerCreatePopupBehviour : GenericPopupBehaviour
    {
    }
}
