/*
 * Wraps one merge recipe: its result items, price, merge count and the slot requirements built
 * from its component data. Craft first checks IsCraftable, then applies the merge to the local
 * inventory and currency and increments MergeDone before it sends the merge request, so local
 * state changes before the server answers.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class MergeRecipe : DataObject<MergeRecipeData>
	{
		public uint ID { get { return Data.ID; } }

		public string Name { get { return Data.Name; } }

		public int PriceGold { get { return Data.PriceGold; } }
		
		public int PricePremium { get { return Data.PricePremium; } }
		
		public int MergeLimit { get { return Data.MergeLimit; } }
		
		public int MergeDone { get { return Data.MergeDone; } }

		/// <summary>
		/// True for zero or one results.
		/// </summary>
		public bool IsSingleResult { get { return Data.Results.Count <= 1; } }
		
		public GearItem ResultItem
		{
			get
			{
				if (Data.Results.Count < 1)
					return null;

				return DataObject<ItemData>.Create<GearItem>(Data.Results[0]);
			}
		}

		public List<GearItem> Results
		{
			get
			{
				// An empty result list gives null rather than an empty list, and null entries are
				// skipped.
				if (Data.Results.Count <= 0)
					return null;

				var results = new List<GearItem>();
				for (int i = 0, count = Data.Results.Count; i < count; i++)
				{
					var item = Data.Results[i];
					if (item != null)
						results.Add(DataObject<ItemData>.Create<GearItem>(item));
				}

				return results;
			}
		}

		private readonly List<CraftSlotRequirements> _mergeComponents = new List<CraftSlotRequirements>();
		public List<CraftSlotRequirements> Components
		{
			get
			{
				// The cache is matched to Data.Components by length only. Example: five cached and
				// three in the data removes indices 4 and 3; two cached and four in the data
				// appends wrappers for indices 2 and 3. Cached wrappers are kept and are not
				// rebuilt from the current data.
				if (_mergeComponents.Count > Data.Components.Count)
				{
					for (int i = _mergeComponents.Count - 1, j = Data.Components.Count - 1; i > j; i--)
					{
						_mergeComponents.RemoveAt(i);
					}
				}
				for (int i = 0, count = Data.Components.Count; i < count; i++)
				{
					if (_mergeComponents.Count <= i)
						_mergeComponents.Add(DataObject<CraftSlotRequirementsData>.Create<CraftSlotRequirements>(Data.Components[i]));
				}
				return _mergeComponents;
			}
		}

		public bool IsEvent
		{
			get { return Data.IsEvent; }
		}

		public bool HaveToShowConfirmation
		{
			get
			{
				switch (Data.ConfirmationType)
				{
					case CraftConfirmationType.None:
						return false;
					// Reading the property in this mode sets ConfirmationWasDisplayed, so only the
					// first read returns true.
					case CraftConfirmationType.First:
					{
						if (Data.ConfirmationWasDisplayed)
							return false;

						Data.ConfirmationWasDisplayed = true;
						return true;
					}
					case CraftConfirmationType.Always:
						return true;
				}
				
				return false;
			}
		}
		
		public void Craft(long[] componentsId, System.Action onRequestFinished = null)
		{
			if (!IsCraftable())
			{
				if (onRequestFinished != null)
				{
					onRequestFinished();
				}
				return;
			}

			//remove or update used components
			for (var i = 0; i < Components.Count; i++)
			{
				var component = Components[i];
				if (component.IsEmpty)
					continue;

				if (componentsId.Length <= i)
				{
					if (onRequestFinished != null)
					{
						onRequestFinished();
					}
					Log.Message(MessageType.Error, "List of components id is smaller then list  of mergecomponents");
					return;
				}

				var id = componentsId[i];
				var req = Components[i];
				if (req.Item != null)
				{
					var item = GameMaster.World.Items.GetItem(id);
					if (item == null)
					{
						if (onRequestFinished != null)
						{
							onRequestFinished();
						}
						Log.Message(MessageType.Error, "Can't find item with id: " + id);
						return;
					}

					// An unusable item is removed outright instead of having its amount reduced.
					if (!item.IsUsable())
					{
						GameMaster.World.Items.RemoveItem(item.ID);
						continue;
					}

					GameMaster.World.Items.ChangeItemAmount(item, -req.Amount);
				}
				// A slot with a required quality uses up the chosen item by removing it by id.
				if (!req.QualityToChoose.Equals(GearItem.ItemQuality.Unknown))
				{
					if (i < componentsId.Length)
					{
						GameMaster.World.Items.RemoveItem(componentsId[i]);
					}
				}
			}

			Data.MergeDone = Data.MergeDone+1;
			GameMaster.Hero.Stats.SpendMoney(new Currency(PriceGold, PricePremium));

			//send request
			GameMaster.Network.SendRequest(new CraftingMergeRequest(ID, componentsId), request =>
			{
				if (onRequestFinished != null)
				{
					onRequestFinished();
				}
			});
		}

		public bool IsCraftable()
		{
			if (IsEvent)
			{
				var sub = GameMaster.World.EventNew.GetSubEventByType(SubeventType.Trade);
				if (sub == null)
					return false;
			}

			for (int i = 0, count = Components.Count; i < count; i++)
			{
				CraftSlotRequirements component = Components[i];
				if (component.Item == null)
					continue;

				var item = GameMaster.World.Items.FindItemByTemplateId(component.Item.TemplateID);
				if (item == null)
				{
					return false;
				}

				// A short amount fails the check only while the found item is usable.
				if (item.Amount < component.Amount && item.IsUsable())
				{
					return false;
				}
			}
			return true;
		}
	}
}
