/*
 * Answers questions about the hero's items by reading the shared world item store on each call,
 * filtering by equip place, inventory type, template or effect and ordering results through
 * SortGear and ItemsComparer. Methods that change equipment mostly follow one order: edit the
 * item's Data locally, raise HeroInventoryChanged, then send a network request, so the UI
 * refreshes before the server answers. Collection equips and swaps call their completion callback
 * from the request's response handler, while hero equips run their callback before the request is
 * sent. The two static dictionaries translate between collection types and equip places. The only
 * instance state is a weak hero reference, used for inventory limits, and a potions list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Threading;
using UnityEngine;

namespace Questland
{
	public class HeroGear
	{
		/// <summary>
		/// Created empty and handed out live by Potions(); nothing in this class adds to it.
		/// </summary>
		private readonly List<GearItem> _potions;
		/// <summary>
		/// Read only in IsAbleToAddToInventory to get the hero's maximum inventory size.
		/// </summary>
		private readonly HeroWeakReference _heroRef;

		/// <summary>
		/// Only the three collections are mapped, so indexing this with any other type (such as
		/// Unknown) throws KeyNotFoundException; AddToCollection checks ContainsKey before the
		/// indexer is reached.
		/// </summary>
		private static readonly Dictionary<CollectionsType, GearItem.EquipedPlace> _collectionTypeToPlace = new Dictionary<CollectionsType, GearItem.EquipedPlace>()
		{
			{CollectionsType.Collection1, GearItem.EquipedPlace.Collection1},
			{CollectionsType.Collection2, GearItem.EquipedPlace.Collection2},
			{CollectionsType.Collection3, GearItem.EquipedPlace.Collection3}
		};

		/// <summary>
		/// Inverse of _collectionTypeToPlace; the two tables must be changed together or the round
		/// trip between place and collection breaks.
		/// </summary>
		private static readonly Dictionary<GearItem.EquipedPlace, CollectionsType> _equipPlaceToCollectionType = new Dictionary<GearItem.EquipedPlace, CollectionsType>()
		{
			{GearItem.EquipedPlace.Collection1, CollectionsType.Collection1},
			{GearItem.EquipedPlace.Collection2, CollectionsType.Collection2},
			{GearItem.EquipedPlace.Collection3, CollectionsType.Collection3}
		};

		public HeroGear(Hero hero)
		{
			_heroRef = new HeroWeakReference(hero);
			_potions = new List<GearItem>();
		}

		/// <summary>
		/// Builds a slot-to-item map of hero-equipped items, skipping null entries. When two items
		/// claim the same slot an error is logged and the later item overwrites the earlier one, so
		/// the map always holds at most one item per slot.
		/// </summary>
		public Dictionary<GearItem.EquipSlot, GearItem> GetAllEquippedItems()
		{
			var equippedItems = GameMaster.World.Items.GetEquippedItems(GearItem.EquipedPlace.Hero);
			var equippedAtSlot = new Dictionary<GearItem.EquipSlot, GearItem>();

			foreach (var item in equippedItems.EmptyIfNull())
			{
				if (item == null)
				{
					continue;
				}

				if (equippedAtSlot.ContainsKey(item.Slot))
				{
					GLog.Error("item already equipped at given slot", item.Slot);
				}

				equippedAtSlot[item.Slot] = item;
			}
			return equippedAtSlot;
		}

		/// <summary>
		/// Linear scan of hero-equipped items returning the first whose slot matches, or null when
		/// none does.
		/// </summary>
		public GearItem GetEquippedItemAtSlot(GearItem.EquipSlot slot)
		{
			var equippedItems = GameMaster.World.Items.GetEquippedItems(GearItem.EquipedPlace.Hero);
			foreach (var equippedItem in equippedItems)
			{
				if (equippedItem.Slot == slot)
				{
					return equippedItem;
				}
			}

			return null;
		}

		public List<GearItem> GetGlyphs()
		{
			return GameMaster.World.Items.GetItems(GearItem.EquipSlot.Glyphs);
		}

		/// <summary>
		/// Counts glyph entries with this exact TemplateID; a null or empty glyph list gives 0.
		/// </summary>
		public int GetSameGlyphsAmount(uint templateId)
		{
			var glyphs = GetGlyphs();

			if (glyphs == null || glyphs.Count <= 0)
				return 0;

			int amount = 0;

			for (int i = 0, cnt = glyphs.Count; i < cnt; i++)
			{
				if (glyphs[i].TemplateID == templateId)
					amount++;
			}

			return amount;
		}

		/// <summary>
		/// Returns true as soon as one hero-equipped item is below GearItem.GetMaxLvlOfItem(); with
		/// nothing equipped it returns false.
		/// </summary>
		public bool CanAnyGearBeUpgraded()
		{
			var equippedItems = GameMaster.World.Items.GetEquippedItems(GearItem.EquipedPlace.Hero);

			int MaxLevel = GearItem.GetMaxLvlOfItem();

			foreach (var item in equippedItems)
			{
				if (item.Level < MaxLevel)
				{
					return true;
				}
			}

			return false;
		} 

		/// <summary>
		/// Counts matching entries in the Unknown inventory, one per entry regardless of each
		/// entry's Amount.
		/// </summary>
		public int GetSameItemsAmount(uint templateId)
		{
			var items = GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown);

			if (items == null)
				return 0;

			int amount = 0;

			foreach (var itemPair in items)
			{
				if (itemPair.TemplateID == templateId)
					amount++;
			}

			return amount;
		} 

		/// <summary>
		/// Keeps only glyphs with IsDocked set, then orders them via SortGear; with
		/// InventorySort.None the unsorted list comes back.
		/// </summary>
		public List<GearItem> GetAllDockedGlyphs(InventorySort sort = InventorySort.None)
		{
			var glyphsInDock = new List<GearItem>();
			var allGlyphs = GameMaster.World.Items.GetInventoryItems(InventoryType.Glyphs);
			foreach (var glyph in allGlyphs)
			{
				if (!glyph.IsDocked)
					continue;

				glyphsInDock.Add(glyph);
			}

			return SortGear(sort, glyphsInDock);
		}

		/// <summary>
		/// Filters the whole store by each item's own GetInventoryType, so unlike
		/// GetInventoryItemsByType docked glyphs are not removed here.
		/// </summary>
		public List<GearItem> GetAllItems(InventoryType type, InventorySort sort)
		{
			var allItems = new List<GearItem>();

			foreach (var item in GameMaster.World.Items.GetAllItems())
			{
				if (item.GetInventoryType() == type)
				{
					allItems.Add(item);
				}
			}
			return sort == InventorySort.None? allItems : SortGear(sort, allItems);
		}

		/// <summary>
		/// Collects the IDs of GetAllItems' result into a set; the sort only affects the order in
		/// which IDs are added.
		/// </summary>
		public HashSet<long> GetAllItemIds(InventoryType type, InventorySort sort)
		{
			var allItems = GetAllItems(type, sort);
			var equippedAtCollection = new HashSet<long>();
			for (int i = 0; i < allItems.Count; i++)
			{
				equippedAtCollection.Add(allItems[i].ID);
			}

			return equippedAtCollection;
		}
		
		/// <summary>
		/// Marks inventory gear whose TemplateID is in the set from
		/// GetEquippedOnHeroAndCollectionHashSet, going through GameMaster.Hero.Gear rather than
		/// this instance.
		/// </summary>
		public HashSet<long> GetItemIdsNotAbleToEquipedInCollections()
		{
			var templateIds = GameMaster.World.Items.GetEquippedOnHeroAndCollectionHashSet();
			var allItems = GameMaster.Hero.Gear.GetAllItems(InventoryType.Gear, InventorySort.Rarity);
			
			var equippedAtCollection = new HashSet<long>();
			for (int i = 0; i < allItems.Count; i++)
			{
				if (templateIds.Contains(allItems[i].TemplateID))
				{
					equippedAtCollection.Add(allItems[i].ID);
				}
			}

			return equippedAtCollection;
		}

		/// <summary>
		/// The store's list is copied into a new List so the removals below leave the store
		/// untouched. Docked glyphs are removed walking backwards so RemoveAt never shifts an index
		/// not yet visited.
		/// </summary>
		public List<GearItem> GetInventoryItemsByType(InventoryType type, InventorySort sort = InventorySort.None)
		{
			var items = new List<GearItem>(GameMaster.World.Items.GetInventoryItems(type));
			//remove docked glyphs
			if(type == InventoryType.Glyphs)
			{
				for (int i = items.Count - 1; i >= 0; --i)
				{
					if (items[i].IsDocked)
						items.RemoveAt(i);
				}
			}
			// Schemes sorted by PartsAmount are the one case returned in reversed order.
			if (type == InventoryType.Schemes && sort == InventorySort.PartsAmount)
				return SortGear(sort, items, true);
			return SortGear(sort, items);
		}

		/// <summary>
		/// Delivers results through onFinished only; with a null callback nothing runs. Unsorted
		/// requests answer synchronously. Sorted requests run SortGear inside a Future, relying on
		/// SortGear reordering the passed list in place so returning items yields sorted order; the
		/// callback fires only when the Future succeeds. The Schemes/PartsAmount reversal of
		/// GetInventoryItemsByType is not applied here because sorting happens separately.
		/// </summary>
		public void GetInventoryItemsByTypeAsync(InventoryType type, InventorySort sort, Action<List<GearItem>> onFinished)
		{
			if (onFinished == null)
				return;
			var items = GetInventoryItemsByType(type, InventorySort.None);
			if (sort == InventorySort.None)
			{
				onFinished.Invoke(items);
				return;
			}
			var futureSort = new Future<List<GearItem>>();
			var sortType = sort;
			// The completion handler is attached before Process is started.
			futureSort.OnComplete(result =>
			{
				if (result.State == FutureState.Success)
				{
					onFinished.Invoke(result.Value);
				}
			});
			futureSort.Process(() =>
			{
				SortGear(sortType, items);
				return items;
			});
		}

		/// <summary>
		/// Same filtering and sorting as GetInventoryItemsByType, reduced to a set of IDs.
		/// </summary>
		public HashSet<long> GetInventoryItemIdsByType(InventoryType type, InventorySort sort)
		{
			var items = GetInventoryItemsByType(type, sort);
			var idsHash = new HashSet<long>();
			for (int i = 0; i < items.Count; i++)
			{
				idsHash.Add(items[i].ID);
			}

			return idsHash;
		}
		
		public HashSet<long> GetEquippedInCollectionItemsIds()
		{
			var allItems = GameMaster.World.Items.GetEquippedInCollections();
			var equippedAtCollection = new HashSet<long>();
			for (int i = 0; i < allItems.Count; i++)
			{
				equippedAtCollection.Add(allItems[i].ID);
			}

			return equippedAtCollection;
		}

		/// <summary>
		/// Returns the first item in the given shop matching both slot and quality, or null when
		/// the shop has no items or nothing matches.
		/// </summary>
		public static GearItem GetCorrespondingItemFromShop(GearItem.EquipSlot slot, GearItem.ItemQuality quality, ShopType shopType)
		{
			var shop = GameMaster.World.Shops.GetShopByType(shopType);
			var items = shop.Items;
			if (items == null)
				return null;
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Slot == slot && items[i].Quality == quality)
				{
					return items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Same lookup as the slot overload, matching on effect instead of slot.
		/// </summary>
		public static GearItem GetCorrespondingItemFromShop(GearItem.ItemEffect effect, GearItem.ItemQuality quality, ShopType shopType)
		{
			var shop = GameMaster.World.Shops.GetShopByType(shopType);
			var items = shop.Items;
			if(items == null)
				return null;
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Effect == effect && items[i].Quality == quality)
				{
					return items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// With a null list or InventorySort.None the same instance is returned unchanged.
		/// Otherwise OrderBy (a stable sort) produces a new ordered list, which is then copied back
		/// into the caller's list, so callers that ignore the return value still see sorted order.
		/// </summary>
		public static List<GearItem> SortGear(InventorySort sort, List<GearItem> list, bool reverse = false)
		{
			if (list == null || sort == InventorySort.None)
				return list;
			var comparer = new ItemsComparer(sort);
			var originalList = list;
			list = list.OrderBy(x => x, comparer).ToList();
			originalList.Clear();
			originalList.AddRange(list);
			// Reversal happens after the copy-back, so only the returned list is reversed; the
			// caller's original list stays in ascending comparer order.
			if (reverse)
				list.Reverse();

			// After any of the four stat sorts, ClearCashedStatValue is called on every item in
			// the list.
			if (SortingByStats(sort))
			{
				for (int i = 0; i < list.Count; i++)
				{
					list[i].ClearCashedStatValue();
				}
			}
			return list;
		}

		private static bool SortingByStats(InventorySort sort)
		{
			return sort == InventorySort.StatHealth || sort == InventorySort.StatAttack || sort == InventorySort.StatDefence || sort == InventorySort.StatMagic;
		}

		/// <summary>
		/// Sorts a copy of the Unknown inventory in place and returns yet another copy, so the
		/// caller gets a list it can change freely.
		/// </summary>
		public List<GearItem> SortGearItemsList(InventorySort sort)
		{
			var items = new List<GearItem>(GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown));
			SortGear(sort, items);
			return new List<GearItem>(items);
		}

		/// <summary>
		/// Resolves each ID to an item, dropping IDs the store no longer knows, sorts, then
		/// rewrites the passed hash in that order. A null hash logs a warning and returns null;
		/// InventorySort.None returns the same hash untouched. Because the input hash is cleared
		/// and refilled, the caller's set is changed as well as the returned copy.
		/// </summary>
		public HashSet<long> SortGearItemsHash(HashSet<long> hash, InventorySort sort, bool divisibleFirst = false)
		{
			if (hash == null)
			{
				Log.Message(MessageType.Warning, "null item hash");
				return null;
			}

			if (sort == InventorySort.None)
				return hash;

			var items = new List<GearItem>();
			foreach (var item in hash.Each())
			{
				var gearItem = GameMaster.World.Items.GetItem(item);
				if (gearItem == null)
					continue;
				items.Add(gearItem);
			}

			SortGear(sort, items);

			// Walking backwards, each non-divisible item is moved to the end; moved items land
			// past index i so they are never visited again. Example: sorted [A div, B no, C div, D
			// no] becomes [A, C, D, B], with divisible items first and the non-divisible group in
			// reverse of its sorted order.
			if (divisibleFirst)
			{
				for (int i = items.Count - 1; i >= 0; i--)
				{
					if (!items[i].IsAbleToDivide())
					{
						var item = items[i];
						items.RemoveAt(i);
						items.Add(item);
					}
				}
			}

			hash.Clear();
			
			foreach (var item in items.Each())
			{
				if(item == null)
					continue;
				hash.Add(item.ID);
			}

			return new HashSet<long>(hash);
		}

		public GearItem GetInventoryItemByID(long id)
		{
			return GameMaster.World.Items.GetItem(id);
		}

		/// <summary>
		/// Cycles Price → Level → Rarity → Type → Price; EnhanceLevel jumps back into the cycle at
		/// Level, and any other value is returned unchanged.
		/// </summary>
		public static InventorySort ChangeSort(InventorySort sort)
		{
			switch (sort)
			{
				case InventorySort.Price:
					sort = InventorySort.Level;
					break;
				case InventorySort.Level:
					sort = InventorySort.Rarity;
					break;
				case InventorySort.Rarity:
					sort = InventorySort.Type;
					break;
				case InventorySort.Type:
					sort = InventorySort.Price;
					break;
				case InventorySort.EnhanceLevel:
					sort = InventorySort.Level;
					break;
			}
			return sort;
		}

		/// <summary>
		/// Removes the potion from the local store and notifies listeners before sending the drink
		/// request; no response handler is attached. An unknown id only logs a warning.
		/// </summary>
		public static void DrikPotion(long itemId)
		{
			var item = GameMaster.World.Items.GetItem(itemId);

			if (item == null)
			{
				Log.Message(MessageType.Warning, "trying to drik not existing potion with id: " + itemId);
				return;
			}
		
			GameMaster.World.Items.RemoveItem(item.ID);
			GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
			GameMaster.Network.SendRequest(new ItemDrinkPotionRequest(itemId));
		}

		/// <summary>
		/// Builds the list of candidates to feed into an enhancement of the given glyph, or null if
		/// that glyph is not in the store. Enhancers are kept only if they are orb enhance
		/// materials matching the glyph's orb stat, split into one entry per unit, sorted by rarity
		/// and reversed; glyphs come from the EnhancePopup-sorted list minus the target and are
		/// reversed.
		/// </summary>
		public static List<GearItem> GetGlyphsToEnhance(long enhancedGlyph)
		{
			var glyphs = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Glyphs, InventorySort.EnhancePopup);
			var enhancers = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Items, InventorySort.None);

			var enhancedGlyphItem = GameMaster.World.Items.GetItem(enhancedGlyph);

			var sortedByRarity = new List<GearItem>();

			if(enhancedGlyphItem == null)
			{
				Log.Message(MessageType.Warning, "Can't get nessecery items for glyph enhance");
				return null;				
			}

			//enhancers
			if (enhancers != null && enhancers.Count > 0)
			{
				for (int i = enhancers.Count - 1; i >= 0; i--)
				{
					if (!enhancers[i].IsOrbEnhanceMatarial() || 
						!CanUseEnhanceMaterial(enhancedGlyphItem.GetOrbType(), enhancers[i].Effect))
					{

						enhancers.RemoveAt(i);
					}
				}

				enhancers = UnstackItems(enhancers);
				// Ascending by rarity here; the Reverse below makes this group highest rarity
				// first.
				enhancers.Sort((x, y) => x.CompareTo(y, InventorySort.Rarity));
				enhancers.Reverse();

				sortedByRarity.AddRange(enhancers);
			}

			//glyphs
			if (glyphs != null && glyphs.Count > 0)
			{
				if(glyphs.Contains(enhancedGlyphItem))
					glyphs.Remove(enhancedGlyphItem);

				glyphs.Reverse();

				sortedByRarity.AddRange(glyphs);
			}

			var sortedModified = new List<GearItem>();

			// Walking backwards undoes both reversals: the result lists glyphs first in
			// EnhancePopup order, then enhancers from lowest to highest rarity, with docked items
			// and the target glyph skipped.
			for (int i = sortedByRarity.Count - 1; i >= 0; i--)
			{
				if (sortedByRarity[i].IsDocked || sortedByRarity[i].ID == enhancedGlyph) continue;

				sortedModified.Add(sortedByRarity[i]);
			}			

			return sortedModified;
		}

		/// <summary>
		/// True when any glyph in the store has this slot as its DockOwner; a null glyph list gives
		/// false.
		/// </summary>
		public static bool IsGlyphDockedOnSlot(GearItem.EquipSlot slot)
		{
			var glyphs = GameMaster.World.Items.GetItems(GearItem.EquipSlot.Glyphs);

			if(glyphs == null)
				return false;
			
			for (int i = 0; i < glyphs.Count; i++)
			{
				if (glyphs[i].DockOwner == slot)
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Appends Amount minus one clones for each original entry, so a stack of three becomes the
		/// original plus two clones. Example: [X amount 3, Y amount 1] becomes [X, Y, X clone, X
		/// clone], count 4. A null input gives a new empty list.
		/// </summary>
		private static List<GearItem> UnstackItems(List<GearItem> items)
		{
			if(items == null)
				return new List<GearItem>();
			
			for (int i = 0, cnt = items.Count; i < cnt; i++)	//because we're modifying list itself, in foreach it can't compare itself anymore and throws exception
			{
				for (int j = items[i].Amount; j > 1; j--)
				{
					items.Add(GearItem.CloneItemWithAmount(items[i]));
				}
			}

			return items;
		}

		/// <summary>
		/// Pairs each orb stat with its own enhance effect; any other combination, including Magic,
		/// is rejected.
		/// </summary>
		private static bool CanUseEnhanceMaterial(GearItem.StatType stat, GearItem.ItemEffect effect)
		{
			return (stat == GearItem.StatType.Attack && effect == GearItem.ItemEffect.OrbEnhanceDamage) ||
					(stat == GearItem.StatType.Defence && effect == GearItem.ItemEffect.OrbEnhanceDefence) ||
					(stat == GearItem.StatType.Health && effect == GearItem.ItemEffect.OrbEnhanceHealth);
		}

		/// <summary>
		/// Refuses, with an alert, when any collection already holds an item of the same template.
		/// Otherwise the item previously in that slot is marked unequipped, the new item is marked
		/// as on the hero, listeners are notified and the optional action runs, all before the
		/// put-on request is sent with collection slot -1.
		/// </summary>
		public static bool EquipItemID(long itemId, Action action = null)
		{
			var item = GameMaster.World.Items.GetItem(itemId);

			if (item == null)
			{
				Log.Message(MessageType.Warning, "trying to equip not existing item with id: " + itemId);
				return false;
			}

			//check collection
			var onCollection = GameMaster.World.Items.GetEquippedInCollections();
			for (int i = 0; i < onCollection.Count; i++)
			{
				if (item.TemplateID == onCollection[i].TemplateID)
				{
					AlertManager.Instance.ShowAlert("I_CANNOT_EQUIP_SAME_IN_COLLECTION");
					return false;
				}
			}
		
			var currentlyEquippedItem = GameMaster.Hero.Gear.GetEquippedItemAtSlot(item.Slot);
			// Only the old item's Data is changed here; it is not passed to UpdateOrAddItem as
			// UnEquipItem does.
			if (currentlyEquippedItem != null)
				currentlyEquippedItem.Data.EquippedOn = GearItem.EquipedPlace.None;

			item.Data.EquippedOn = GearItem.EquipedPlace.Hero;
			item.Data.Origin = ItemOrigin.Hero;

			item.MarkSeen();
			
			GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);

			if (action != null)
			{
				action.Invoke();
			}

			var request = new ItemPutOnRequest(itemId, GearItem.EquipedPlace.Hero, -1);
			// The request passes through Tutorial.ModifyRequest before sending, so tutorial code
			// can alter it.
			Tutorial.ModifyRequest(request, TutorialType.Initial, 7);
			GameMaster.Network.SendRequest(request);

			return true;
		}

		/// <summary>
		/// Returns the first item anywhere in the store matching effect and quality, or null.
		/// </summary>
		public static GearItem GetUsableItemWithQuality(GearItem.ItemEffect effect, GearItem.ItemQuality quality)
		{
			var itemsSource = GameMaster.World.Items;
			foreach (var item in itemsSource.GetAllItems())
			{
				if (item.Effect == effect && item.Quality == quality)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first Unknown-inventory item matching slot and quality, or null.
		/// </summary>
		public GearItem GetInventoryItem(GearItem.EquipSlot slot, GearItem.ItemQuality quality)
		{
			var items = GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown);
			foreach (var item in items)
			{
				if (item.Slot == slot && item.Quality == quality)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when either input is null; otherwise one bool per effect. Only the first
		/// required template ID of each effect is checked.
		/// </summary>
		public List<bool> AreItemsInAnySlot(List<CombinedEffect> effects)
		{
			var equippedAtHeroAndCollection = GameMaster.World.Items.GetEquippedOnHeroAndCollections();

			if (equippedAtHeroAndCollection == null || effects == null)
				return null;
			
			var result = new List<bool>();

			for (int i = 0; i < effects.Count; i++)
			{
				var effect = effects[i];
				var requredItemsTemplateIDs = effect.GetRequiredItemsTemplateIDs();
				// Effects with no required templates add a false entry, so result[i] lines up
				// with the effect index.
				var found = requredItemsTemplateIDs.Count > 0;

				result.Add(false);

				if(!found) continue;

				// Glyph templates count as present when any matching glyph is docked; other
				// templates must match an item equipped on the hero or in a collection.
				var templateData = GameMaster.World.ItemTemplates.GetTemplateData(requredItemsTemplateIDs[0]);

				if (templateData.Slot == GearItem.EquipSlot.Glyphs)
				{
					var anyDockedGlyph = GameMaster.World.Items.IsDockedGlyphs(requredItemsTemplateIDs[0]);
					result[i] = anyDockedGlyph;
				}
				else
				{
					for (int j = 0; j < equippedAtHeroAndCollection.Count; j++)
					{
						if (equippedAtHeroAndCollection[j].TemplateID == requredItemsTemplateIDs[0])
						{
							result[i] = true;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the Amount of the first item found with this effect, not a sum over several
		/// stacks; 0 when none exists.
		/// </summary>
		public int GetItemAmount(GearItem.ItemEffect effect)
		{
			var items = GameMaster.World.Items.GetAllItems();
			foreach (var item in items)
			{
				if (item.Effect == effect)
				{
					return item.Amount;
				}
			}
			return 0;
		}

		/// <summary>
		/// Items and Schemes never block. For Gear and Glyphs the current count is compared with
		/// the hero's maximum, raised by the configured over-limit size only when overload is
		/// requested and the OverLimitInventory flag is set. Example: maximum 100, count 100 gives
		/// false; with overload, the flag set and an extra 20, 100 &lt; 120 gives true.
		/// </summary>
		public bool IsAbleToAddToInventory(InventoryType inventoryType, bool showAlert = true, bool overload = false)
		{
			if (inventoryType == InventoryType.Items || inventoryType == InventoryType.Schemes)
				return true;

			var items = GetInventoryItemsByType(inventoryType, InventorySort.None);
			int count = items.Count;

			if (inventoryType == InventoryType.Glyphs)
			{
				for (int i = 0; i < items.Count; i++)
				{
					if (items[i].IsDocked)
					{
						count--;
					}
				}
			}

			var result = count < _heroRef.Get().Stats.MaxInventorySize(inventoryType) + (overload && GameMaster.Flags.OverLimitInventory ? GameMaster.World.Config.ConstantOverLimitInventorySize : 0);

			// Only Gear and Glyphs have a popup or alert; the glyph alert reads the limit from
			// GameMaster.Hero rather than _heroRef.
			if (result == false && showAlert)
			{
				switch (inventoryType)
				{
					case InventoryType.Gear:
						PopupManager.Instance.ShowPopup(PopupType.MaxInventory);
						break;
					case InventoryType.Glyphs:
						AlertManager.Instance.ShowAlert(LexiconTags.I_ORBS_INVENTORY_FULL, GameMaster.Hero.Stats.MaxInventorySize(InventoryType.Glyphs));
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Gear is checked first and short-circuits, so a full gear inventory stops before the
		/// glyph check and at most one alert is shown.
		/// </summary>
		public bool IsAbleToAddAnyItemToInventory(bool overload = false)
		{
			if (!GameMaster.Hero.Gear.IsAbleToAddToInventory(InventoryType.Gear, true, overload))
			{
				return false;
			} 

			if (!GameMaster.Hero.Gear.IsAbleToAddToInventory(InventoryType.Glyphs, true, overload))
			{
				return false;
			} 

			return true;
		} 
		
		/// <summary>
		/// Marks the slot's item unequipped, writes it back to the store, notifies listeners and
		/// sends the take-off request; an empty slot logs an error and returns false.
		/// </summary>
		public bool UnEquipItem(GearItem.EquipSlot slot)
		{
			var item = GetEquippedItemAtSlot(slot);
			if (item == null)
			{
				Log.Message(MessageType.Error, "no equipped item at slot: " + slot);
				return false;
			}
		
			item.Data.EquippedOn = GearItem.EquipedPlace.None;
			GameMaster.World.Items.UpdateOrAddItem(item.Data);

			GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
			GameMaster.Network.SendRequest(new ItemTakeOffRequest(item.ID));
			return true;
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<GearItem> Potions()
		{
			return _potions;
		}

		public GearItem GetItem(long itemId)
		{
			return GameMaster.World.Items.GetItem(itemId);
		}

		/// <summary>
		/// Falls back to CollectionsType.Unknown for any place outside the three collections.
		/// </summary>
		public static CollectionsType GetCollectionByPlace(GearItem.EquipedPlace place)
		{
			if (_equipPlaceToCollectionType.ContainsKey(place))
			{
				return _equipPlaceToCollectionType[place];
			}
			
			return CollectionsType.Unknown;
		}

		/// <summary>
		/// Falls back to EquipedPlace.None for types outside the three collections.
		/// </summary>
		public static GearItem.EquipedPlace GetCollectionEquippedPlace(CollectionsType type)
		{
			if (_collectionTypeToPlace.ContainsKey(type))
			{
				return _collectionTypeToPlace[type];
			}
			return GearItem.EquipedPlace.None;
		}

		/// <summary>
		/// The indexer throws for unmapped types such as Unknown; the store's result is copied and
		/// wrapped read-only.
		/// </summary>
		public ReadOnlyCollection<GearItem> GetCollection(CollectionsType type)
		{
			var equipPlace = _collectionTypeToPlace[type];
			return new List<GearItem>(GameMaster.World.Items.GetEquippedItems(equipPlace)).AsReadOnly();
		}

		/// <summary>
		/// IDs are returned ordered by ascending CollectionSlot.
		/// </summary>
		public List<long> GetCollectionItemIds(CollectionsType type)
		{
			var items = new List<GearItem>(GetCollection(type));
			
			items.Sort(
				(x, y) => x.CollectionSlot.CompareTo(y.CollectionSlot)
			);

			var ids = new List<long>();
			for (int i = 0, cnt = items.Count; i < cnt; i++)
			{
				ids.Add(items[i].ID);
			}

			return ids;
		}

		public HashSet<long> GetItemIdsFromAllCollections()
		{
			var onCollection = GameMaster.World.Items.GetEquippedInCollections();
			var equippedInCollectionsIds = new HashSet<long>();
			for (int i = 0; i < onCollection.Count; i++)
			{
				equippedInCollectionsIds.Add(onCollection[i].ID);
			}
			return equippedInCollectionsIds;
		}

		/// <summary>
		/// Null items or unmapped types call onFinish at once and return false. Items already in
		/// any collection are swapped, items on the hero are rejected, and anything else is
		/// equipped into the slot. True means a request was started; completion arrives through
		/// onFinish. onFinish is invoked here without a null check, so it must be non-null on those
		/// early-return paths.
		/// </summary>
		public bool AddToCollection(GearItem newItem, GearItem oldItem, CollectionsType type, int slotNumber, Action onFinish)
		{
			if (newItem == null)
			{
				Log.Message(MessageType.Warning, "trying to add null item to collection: " + type);
				onFinish();
				return false;
			}

			if (!_collectionTypeToPlace.ContainsKey(type))
			{
				Log.Message(MessageType.Error, "trying to add item to unknonwn collection quality: " + type);
				onFinish();
				return false;
			}

			if (newItem.EquippedOn == GearItem.EquipedPlace.Collection1
			    || newItem.EquippedOn == GearItem.EquipedPlace.Collection2
			    || newItem.EquippedOn == GearItem.EquipedPlace.Collection3)
			{
				//newItem je equippnuty na niektorej kolekcií užívateľa - swapujem itemy
				SwapGearsInCollection(newItem, type, slotNumber, onFinish);
                return true;
			}
			
			if (newItem.EquippedOn == GearItem.EquipedPlace.Hero)
			{
				Log.Message(MessageType.Error, "unable to add item to collection, item not in inventory: " + newItem.EquippedOn);
				onFinish();
				return false;
			}

			EquipGearInCollection(newItem, type, slotNumber, onFinish);
			return true;
		}

		/// <summary>
		/// If the item is already at the target collection and slot, onFinish runs immediately and
		/// no request is sent. Otherwise listeners are notified before the swap request, without
		/// changing local Data, and onFinish runs from the response callback.
		/// </summary>
		private void SwapGearsInCollection(GearItem newItem, CollectionsType type, int slotNumber, Action onFinish)
		{
			if (newItem == null)
			{
				Log.Message(MessageType.Warning, "trying to swap null item in collection: {0} , slot: {1}", type, slotNumber);
				onFinish();
				return;
			}

			var newItemCollectionType = newItem.GetEquipedOnCollectionType();
			var newItemSlotNumber = newItem.CollectionSlot;

			if (newItemCollectionType == type && newItemSlotNumber == slotNumber)
			{
				if (onFinish != null)
					onFinish();
				return;
			}

			GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
			GameMaster.Network.SendRequest(new CollectionSwapItemRequest(newItemCollectionType, newItemSlotNumber, type, slotNumber),
				request =>
				{
					if (onFinish != null)
					{
						onFinish();
					}
				});
		}

		/// <summary>
		/// Unequips the first item in the target collection occupying this slot number and writes
		/// it back to the store, then assigns the new item's place and slot locally. onFinish runs
		/// only from the response callback.
		/// </summary>
		private void EquipGearInCollection(GearItem item, CollectionsType type, int slotNumber, Action onFinish)
		{
			var equipPlace = _collectionTypeToPlace[type];
			var oldItems = GetCollection(type);

			//find currently equipped item to unequip it
			for (int i = 0; i < oldItems.Count; i++)
			{
				if (oldItems[i].CollectionSlot == slotNumber)
				{
					oldItems[i].Data.EquippedOn = GearItem.EquipedPlace.None;
					oldItems[i].Data.CollectionSlot = 0;
					GameMaster.World.Items.UpdateOrAddItem(oldItems[i].Data);
					break;
				}
			}

			//equip new item
			item.Data.EquippedOn = equipPlace;
			item.Data.CollectionSlot = slotNumber;
			
			GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);

			GameMaster.Network.SendRequest(new ItemPutOnRequest(item.ID, equipPlace, slotNumber),
				request =>
				{
					if (onFinish != null)
					{
						onFinish();
					}
				});
		}
		
		/// <summary>
		/// Requires a non-null item with a collection slot above zero that is neither on the hero
		/// nor unequipped; type is only used in the error message. The item is cleared, marked
		/// seen, stored, announced and then the take-off request is sent.
		/// </summary>
		public bool UnEquipCollectionItem(GearItem item, CollectionsType type)
		{
			if (item == null || item.CollectionSlot <= 0 || item.EquippedOn == GearItem.EquipedPlace.Hero || item.EquippedOn == GearItem.EquipedPlace.None)
			{
				Log.Message(MessageType.Error, "item not in collection: " + type);
				return false;
			}

			item.Data.EquippedOn = GearItem.EquipedPlace.None;
			item.Data.CollectionSlot = 0;
			item.MarkSeen();

			GameMaster.World.Items.UpdateOrAddItem(item.Data);
			GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
			GameMaster.Network.SendRequest(new ItemTakeOffRequest(item.ID));
			return true;
		}

		public GearItem GetUsableItem(GearItem.ItemEffect effect)
		{
			return GameMaster.World.Items.GetInventoryItem(effect);
		}

		/// <summary>
		/// Returns the Amount of the single stack found by GetUsableItem, or 0.
		/// </summary>
		public int GetUsableItemCount(GearItem.ItemEffect effect)
		{
			var usable = GetUsableItem(effect);
			return usable == null ? 0 : usable.Amount;
		}

		public void MarkAllPartsAsViewed()
		{
			GearItem.MarkSeen(GameMaster.World.Items.GetInventoryItemsForSlot(GearItem.EquipSlot.ExactShard));
		}

		/// <summary>
		/// Filters the rarity-sorted, undocked glyph inventory by orb stat, keeping the rarity
		/// order.
		/// </summary>
		public List<GearItem> GetInventoryOrbsOfType(GearItem.StatType stat)
		{
			var orbs = GetInventoryItemsByType(InventoryType.Glyphs, InventorySort.Rarity);
			var filteredOrbs = new List<GearItem>();

			for (int i = 0, cnt = orbs.Count; i < cnt; i++)
			{
				var item = orbs[i];
				if (item.GetOrbType() == stat)
				{
					filteredOrbs.Add(item);
				}
			}
			return filteredOrbs;
		}

		/// <summary>
		/// Returns the first unequipped item of this template, or null when the lookup returns null
		/// or every match is equipped.
		/// </summary>
		public GearItem GetItemByTemplateId(uint templateId)
		{
			var itemsIds = GameMaster.World.Items.FindItemsByTemplateId(templateId);

			if (itemsIds == null)
				return null;
			
			for (int i = 0, cnt = itemsIds.Count; i < cnt; i++)
			{
				if (itemsIds[i].EquippedOn != GearItem.EquipedPlace.None)
					continue;

				if (itemsIds[i].TemplateID == templateId)
					return itemsIds[i];
			}

			return null;
		}
		
		/// <summary>
		/// Keeps unequipped items, skipping docked orbs; a null lookup logs an error and returns an
		/// empty list.
		/// </summary>
		public List<GearItem> GetUnequipedItemsAndOrbsByTemplateId(uint templateId)
		{
			var itemsIds = GameMaster.World.Items.FindItemsByTemplateId(templateId);
			var res = new List<GearItem>();
			if (itemsIds == null)
			{
				Log.Message(MessageType.Error, "items are null");
				return res;
			}

			for (int i = 0, cnt = itemsIds.Count; i < cnt; i++)
			{
				if (itemsIds[i].EquippedOn != GearItem.EquipedPlace.None)
					continue;
				if (itemsIds[i].IsOrb && itemsIds[i].IsDocked) continue;
				res.Add(itemsIds[i]);
			}

			return res;
		}

		/// <summary>
		/// Needs either a template ID or an effect; when both are given the template wins. The
		/// first matching Items-inventory stack is reduced by amount only if it holds enough.
		/// Example: amount 2 with a stack of 1 returns false and changes nothing.
		/// </summary>
		public bool SpendUsableItemFromInventory(int amount = 1, uint templateId = 0, GearItem.ItemEffect byEffect = GearItem.ItemEffect.Unknown)
		{
			if (templateId == 0 && byEffect == GearItem.ItemEffect.Unknown)
				return false;

			GearItem item = null;
			
			if (templateId != 0)
			{
				var inventoryItems = GetInventoryItemsByType(InventoryType.Items, InventorySort.None);
				for (int i = 0, cnt = inventoryItems.Count; i < cnt; i++)
				{
					var inventoryItem = inventoryItems[i];
					if (inventoryItem.TemplateID == templateId)
					{
						item = inventoryItem;
						break;
					}
				}
			}
			else if (byEffect != GearItem.ItemEffect.Unknown)
			{
				item = GetUsableItem(byEffect);
			}

			if (item == null || item.Amount < amount)
			{
				return false;
			}

			GameMaster.World.Items.ChangeItemAmount(item, -amount);
			return true;
		}

		/// <summary>
		/// Non-pet slots return null; otherwise the pet comes from the hero's current pet
		/// configuration, with a warning logged when the slot is empty.
		/// </summary>
		public GearItem GetPetFromSlot(GearItem.EquipSlot slot)
		{
			if (slot != GearItem.EquipSlot.PetOne && slot != GearItem.EquipSlot.PetTwo && slot != GearItem.EquipSlot.PetThree)
				return null;

			var petConfig = GameMaster.Hero.PetConfigs.GetConfiguration(GameMaster.Hero.CurrentPetConfig);
			GearItem petItem = petConfig.GetPetFromSlot(slot);

			if (petItem == null)
			{
				GLog.Warning("There is no equiped pet in pet slot " + slot);
			}

			return petItem;
		}

		/// <summary>
		/// Always three entries in slot order; empty slots appear as null.
		/// </summary>
		public List<GearItem> GetPets()
		{
			return new List<GearItem>(){ 
				GetPetFromSlot(GearItem.EquipSlot.PetOne),
				GetPetFromSlot(GearItem.EquipSlot.PetTwo),
				GetPetFromSlot(GearItem.EquipSlot.PetThree)
			};
		}

		/// <summary>
		/// Walks the rarity-sorted Items inventory backwards, so IDs come out in reverse of the
		/// sort order.
		/// </summary>
		public List<long> GetUniversalKeys()
		{
			var result = new List<long>();
			
			var items = GetInventoryItemsByType(InventoryType.Items, InventorySort.Rarity);
			if(items == null)
				return result;
			
			for (int i = items.Count - 1; i >= 0; i--)
			{
				var item = items[i];
				if(item == null || !item.IsUniversalKey) continue;
				result.Add(item.ID);
			}

			return result;
		}
		
		/// <summary>
		/// Sums Amount over every universal key stack in the Items inventory.
		/// </summary>
		public int GetUniversalKeysAmount()
		{
			var amount = 0;
			
			var items = GetInventoryItemsByType(InventoryType.Items, InventorySort.None);
			if(items == null)
				return 0;
			
			for (int i = items.Count - 1; i >= 0; i--)
			{
				var item = items[i];
				if(item == null || !item.IsUniversalKey) continue;
				amount += item.Amount;
			}

			return amount;
		}

		/// <summary>
		/// Collects Unknown-inventory items of this template that allow sacrifice for boost.
		/// </summary>
		public List<GearItem> GetItemsToSacrificeForBoost(uint templateId)
		{
			var result = new List<GearItem>();
			
			var items = GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown);
			if(items == null)
				return result;
			
			foreach (var item in items)
			{
				if (item == null || !item.IsAbleToSacrificeForBoost() || item.TemplateID != templateId)
				{
					continue;
				}

				result.Add(item);

			}

			return result;
		}
		
		/// <summary>
		/// Walks rarity-sorted gear backwards, so smeltable items come out in reverse of the sort
		/// order.
		/// </summary>
		public List<GearItem> GetSmeltableItems()
		{
			var result = new List<GearItem>();
			
			var items = GetInventoryItemsByType(InventoryType.Gear, InventorySort.Rarity);
			if(items == null)
				return result;
			
			for (int i = items.Count - 1; i >= 0; i--)
			{
				var item = items[i];
				if(item == null || !item.IsSmeltAble()) continue;
				result.Add(item);
			}

			return result;
		}

		/// <summary>
		/// Gathers items of the two currency templates named in the world config, orders them by
		/// rarity and returns their IDs, skipping nulls.
		/// </summary>
		public List<long> GetForgeDivideCurrencies()
		{
			var gearTypes = new List<uint>() {GameMaster.World.Config.RenewLesserCurrencyId, GameMaster.World.Config.RenewSuperiorCurrencyId};
			
			var currency = GameMaster.World.Items.FindItemsByTemplatesId(gearTypes);
			currency = SortGear(InventorySort.Rarity, currency);

			var res = new List<long>();
			for (int i = 0, cnt = currency.Count; i < cnt; i++)
			{
				var item = currency[i];
				if (item == null)
					continue;
				res.Add(item.ID);
			}

			return res;
		}

		/// <summary>
		/// Returns a read-only copy of hero-equipped items.
		/// </summary>
		public ReadOnlyCollection<GearItem> GetEquippedItemsToDivide()
		{
			return new List<GearItem>(GameMaster.World.Items.GetEquippedItems(GearItem.EquipedPlace.Hero)).AsReadOnly();
		}

		public IEnumerable<GearItem> GetGearItemsToDivide()
		{
			return GameMaster.World.Items.GetInventoryItems(InventoryType.Gear);
		}
		
		/// <summary>
		/// Wraps the store's collection-equipped list read-only without copying it first.
		/// </summary>
		public ReadOnlyCollection<GearItem> GetCollectionItemsToDivide()
		{
			return GameMaster.World.Items.GetEquippedInCollections().AsReadOnly();
		}

		/// <summary>
		/// Collects Unknown-inventory items that report IsCraftable; a null inventory gives an
		/// empty list.
		/// </summary>
		public List<IItemModel> GetItemsForCraft()
		{
			var items = GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown);
			var craftable = new List<IItemModel>();

			if (items == null)
				return craftable;
			
			foreach (var item in items)
			{
				if(item.IsCraftable())
					craftable.Add(item);
			}

			return craftable;
		}
	}

	
}
