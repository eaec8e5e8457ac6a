/*
 * Wraps one extract recipe's data, exposes its fields and sends the network requests to pay for,
 * craft and select it. A recipe counts as current only if its flag is set and IsAbleToSet still
 * holds. SetAsCurrent keeps one flag set by clearing the flag on the recipe that the
 * ExtractRecipes container reports as current.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class ExtractRecipe : DataObject<ExtractRecipeData>
	{
		public uint ID { get { return Data.ID; }}
		
		public string Name { get { return Data.Name; }}
		
		public int Price { get { return Data.Price; }}
		
		public int Paid { get { return Data.Paid; }}
		
		public int ExtraIn { get { return Data.ExtraIn; }}
		
		public bool IsAvailable  { get { return Data.IsAvailable; }}

		public bool IsCurrent  
		{
			get
			{
				return Data.IsCurrent && IsAbleToSet();
			}
		}

		public uint ExtractCurrencyTemplateId
		{
			get { return GameMaster.World.Config.ExtractCurrencyTplId; }
		}

		public GearItem Component
		{
			get
			{
				if (Data.Component == null)
				{
					Log.Message(MessageType.Warning, "Extract Recipe component is null, recipe: ", ID);
				}

				return DataObject<ItemData>.Create<GearItem>(Data.Component);
			}
		}

		public uint ComponentTemplateID { get { return Data.Component.TemplateID; }}
		
		public GearItem ResultItem { get { return DataObject<ItemData>.Create<GearItem>(Data.ResultItem); }}
		
		public GearItem ExtraPart { get { return DataObject<ItemData>.Create<GearItem>(Data.ExtraPart); }}

		public void Craft(System.Action onFinishAction = null)
		{
			// Example: Paid 2 and Price 3 shows the not-paid alert and sends nothing, and the
			// callback is not run on that path.
			if (Paid < Price)
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_EXTRACT_NOT_PAID_ALERT);
				return;
			}
			GameMaster.Network.SendRequest(new CraftingExtractRequest(ID), req =>
			{
				if (onFinishAction != null)
					onFinishAction();
			});
		}
		
		public void Pay(int count = 1, System.Action onFinishAction = null)
		{
			GameMaster.Network.SendRequest(new CraftingPayExtractRecipeRequest(ID, count), req =>
			{
				if (onFinishAction != null)
					onFinishAction();
			});
		}
		
		public void SetAsCurrent()
		{
			if (!IsAbleToSet())
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_EXTRACT_DONT_HAVE_COMPONENT);
				Data.IsCurrent = false;
				return;
			}

			// An already current recipe changes nothing and sends no request.
			if (IsCurrent)
			{
				return;
			}

			var oldRecipe = GameMaster.World.ExtractRecipes.GetCurrentRecipe();
			if (oldRecipe != null)
			{
				oldRecipe.Data.IsCurrent = false;
			}

			Data.IsCurrent = true;
			// The local flags change before the request is sent, and this request has no callback.
			GameMaster.Network.SendRequest(new CraftingStoreLastRecipeRequest(ID));
		}

		public bool IsAbleToSet()
		{
			// A recipe can be selected when its data marks it available, or when the player holds
			// any item with the component's template id.
			return Data.IsAvailable || 
			       (Data.Component != null && GameMaster.World.Items.FindItemByTemplateId(Data.Component.TemplateID) != null);
		}
	}
}
