/*
 * Shows how many gifts are still left in a slot once a caller-given amount has been assigned.
 */
using System;

namespace Questland
{
	public class GiftItemSlotBehaviour : ChooseGiftPopupSlotBehaviour
	{
		private int _assignedAmount;

		public void SetAmount(int amount)
		{
			_assignedAmount = amount;
			SetupAmount();
		}

		protected override void SetupAmount()
		{
			if (_item == null || _item.Amount <= 0)
			{
				_itemAmount.text = Lexicon.GetByTextTag("I_GIFTS_LEFT", 0);
			}
			else
			{
				// The count is clamped at zero: Amount 5 with 7 assigned gives Max(0, -2) = 0.
				_itemAmount.text = Lexicon.GetByTextTag("I_GIFTS_LEFT", Math.Max(0, _item.Amount - _assignedAmount));
			}
		}
	}
}
