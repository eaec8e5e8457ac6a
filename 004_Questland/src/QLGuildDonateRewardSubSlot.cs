/*
 * Fills one donation reward row with a gear item's icon, an "x" plus amount label and the item
 * name in upper case, or hides the row when given null. The icon is created under _iconParent on
 * first use and reused on later calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;

public class QLGuildDonateRewardSubSlot : MonoBehaviour
{
  [SerializeField]
  private RectTransform _rect;
  [SerializeField]
  private TextMeshProUGUI _textItemName;
  [SerializeField]
  private TMPContentWidthFitter _textFiter;
  [SerializeField]
  private Transform _iconParent;

  private QLItemIcon _icon;

  public void Set(GearItem item)
  {
    if (item == null)
    {
      // Returns before touching the icon or texts, so the hidden row keeps its previous contents.
      base.gameObject.ChangeActive(false);
      return;
    }
    
    // Amount is removed from the icon because it is written separately in the label below.
    QLItemIcon.Config config = new QLItemIcon.Config
    {
      Item = item,
      IconSize = 20,
      ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
    };
    GetIcon().Set(config);
    _textFiter.SetText($"x{item.Amount}", false);
    _textItemName.text = item.Name.ToUpperInvariant();
    base.gameObject.ChangeActive(true);
  }

  private QLItemIcon GetIcon()
  {
    if (_icon == null)
    {
      _icon = ResourceLoader.CreateIcon(_iconParent);
    }

    return _icon;
  }
}
