/*
 * Shows an item icon with an amount label. The amount comes either from the item itself or from
 * what the hero currently holds of that template. A null item or a template ID of 0 hides the
 * slot.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLGuildTributeAmountSlot : MonoBehaviour
	{
		[SerializeField] private Transform _iconParent = null;
		[SerializeField] private TextMeshProUGUI _textAmount = null;

		private QLItemIcon _icon;

		public void Set(GearItem item, bool useOwnAmount = true)
		{
			if (item == null || item.TemplateID == 0)
			{
				gameObject.SetActive(false);
				return;
			}

			int amount;
			// When false, premium and basic currency come from the hero's money, and other
			// templates come from the inventory count.
			if (useOwnAmount)
			{
				amount = item.Amount;
			}
			else if (item.TemplateID == GameMaster.World.Config.PremiumTplId)
			{
				amount = GameMaster.Hero.Stats.Money.Premium;
			}
			else if (item.TemplateID == GameMaster.World.Config.GoldTplId)
			{
				amount = GameMaster.Hero.Stats.Money.Basic;
			}
			else
			{
				amount = GameMaster.World.Items.ItemAmount(item.TemplateID);
			}

			_textAmount.text = StringFormatter.BigNumberSymbolicated(amount);

			// The icon is created once and reused on later Set calls.
			if (_icon == null)
			{
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}

			QLItemIcon.Config iconConfig = new QLItemIcon.Config
			{
				Item = item,
				IconSize = 45,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
			};
			_icon.Set(iconConfig);
			gameObject.SetActive(true);
		}
	}
}
