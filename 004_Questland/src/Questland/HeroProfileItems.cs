/*
 * Caches gear items from other heroes' profiles, grouped by owner ID and then by item ID, and
 * answers equipment, orb and collection queries from that cache. When a lookup's ID is the local
 * hero's, it reads the hero's own gear or world items instead. The whole cache is cleared on the
 * network data-reset event, which the constructor subscribes to and the finalizer unsubscribes
 * from. GetAllCollectionsStat builds on GetCollection to sum one stat over three collections.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Questland
{
    /// <summary>
    /// Holds all items belonging to hero profiles loaded.
    /// </summary>
    public class HeroProfileItems
    {
        /// <summary>
        /// The outer key is the owning hero's UserID and the inner key is the item ID; GetHeroItems
        /// creates inner dictionaries on demand.
        /// </summary>
        private readonly Dictionary<long, Dictionary<long, GearItem>> _items;

        public HeroProfileItems()
        {
            _items = new Dictionary<long, Dictionary<long, GearItem>>();
            // Registers Clear on this instance's dictionary, so a data reset empties every hero's
            // items at once.
            NetworkManager.OnDataReset += _items.Clear;
        }

        ~HeroProfileItems()
        {
            NetworkManager.OnDataReset -= _items.Clear;
        }

        public void AddItem(GearItem item)
        {
            if (item == null) return;

            Dictionary<long, GearItem> heroItems = GetHeroItems(item.UserID);

            // Assigning by ID replaces any earlier copy of the same item, so refreshed items are
            // not duplicated.
            heroItems[item.ID] = item;
        }

        public Dictionary<long, Dictionary<long, GearItem>> GetAllItems()
        {
            // Returns the live dictionary rather than a copy, so a caller's changes alter the
            // cache.
            return _items;
        }

        private Dictionary<long, GearItem> GetHeroItems(long heroID)
        {
            Dictionary<long, GearItem> items;
            
            // A missing or null entry is replaced by a new empty dictionary stored under the ID,
            // so even a lookup for an unknown hero adds an entry.
            if (!_items.TryGetValue(heroID, out items) || items == null)
            {
                items = new Dictionary<long, GearItem>();
                _items[heroID] = items;
            }

            return items;
            
        }

        public GearItem GetItem(long id, long userID)
        {
            if (userID == GameMaster.Hero.ID)
            {
                return GameMaster.World.Items.GetItem(id);
            }

            Dictionary<long, GearItem> items = GetHeroItems(userID);
            // The item stays null when that ID is not cached for the hero.
            items.TryGetValue(id, out GearItem item);

            return item;
        }

        /// <summary>
        /// Gets all equipped gear items by the requested hero.
        /// </summary>
        /// <param name="userID">Can be your or other's hero ID.</param>
        /// <returns>All equipped gear items.</returns>
        public Dictionary<GearItem.EquipSlot, GearItem> GetEquippedItemsForHero(long userID)
        {
            if (userID == GameMaster.Hero.ID) return GameMaster.Hero.Gear.GetAllEquippedItems();

            Dictionary<GearItem.EquipSlot, GearItem> equippedGear = new Dictionary<GearItem.EquipSlot, GearItem>();

            List<GearItem> items = new List<GearItem>(GetHeroItems(userID).Values);
            for (int i = 0; i < items.Count; i++)
            {
                GearItem eq = items[i];
                // Only items worn on the hero and owned by the requested user count. Glyph items
                // are left out here, since GetDockedOrbs collects them by DockOwner. If two items
                // share a slot, the one seen later wins.
                if (eq.EquippedOn == GearItem.EquipedPlace.Hero && eq.UserID == userID)
                {
                    if (eq.Slot == GearItem.EquipSlot.Glyphs) continue;

                    equippedGear[eq.Slot] = eq;
                }
            }

            return equippedGear;
        }

        public GearItem GetEquippedItemsForHero(long userID,GearItem.EquipSlot slot)
        {
            if (userID == GameMaster.Hero.ID) return GameMaster.Hero.Gear.GetEquippedItemAtSlot(slot);


            List<GearItem> items = new List<GearItem>(GetHeroItems(userID).Values);
            for (int i = 0; i < items.Count; i++)
            {
                GearItem eq = items[i];
                // Returns the first match in dictionary order; unlike the overload above, the
                // Glyphs slot is not excluded.
                if (eq.EquippedOn == GearItem.EquipedPlace.Hero && eq.UserID == userID && eq.Slot == slot)
                {
                    return eq;
                }
            }

            return null;

        }
        public List<GearItem> GetDockedOrbs(long userID, GearItem.EquipSlot slot)
        {
            // An Unknown slot yields null rather than an empty list, so callers must handle both.
            if (slot == GearItem.EquipSlot.Unknown) return null;

            List<GearItem> result = new List<GearItem>();

            if (userID == GameMaster.Hero.ID)
            {
                List<GearItem> glyphs = GameMaster.Hero.Gear.GetAllDockedGlyphs();

                for (int i = 0; i < glyphs.Count; i++)
                {
                    GearItem eq = glyphs[i];
                    if (eq.DockOwner == slot)
                    {
                        result.Add(eq);
                    }
                }
            }
            else
            {
                List<GearItem> items = new List<GearItem>(GetHeroItems(userID).Values);
                for (int i = 0; i < items.Count; i++)
                {
                    GearItem eq = items[i];
                    // Foreign items must sit in the Glyphs slot and be docked to the requested
                    // slot; the local hero's docked glyphs are filtered by DockOwner alone.
                    if (eq.UserID == userID && eq.Slot == GearItem.EquipSlot.Glyphs && eq.DockOwner == slot)
                    {
                        result.Add(eq);
                    }
                }
            }

            return result;
        }

        public ReadOnlyCollection<GearItem> GetCollection(long userID, CollectionsType type)
        {
            if (userID == GameMaster.Hero.ID)
            {
                // For the local hero, the world items equipped at the collection's place are
                // copied into a read-only list.
                var equippedCards = GameMaster.World.Items.GetEquippedItems(HeroGear.GetCollectionEquippedPlace(type));
                return new List<GearItem>(equippedCards).AsReadOnly();
            }

            List<GearItem> cards = new List<GearItem>();

            var equipedPlace = HeroGear.GetCollectionEquippedPlace(type);
            // A type that maps to no equip place logs an error and yields an empty collection.
            if (equipedPlace == GearItem.EquipedPlace.None)
            {
                GLog.Error($"unknonwn profile collection type: {type}");
                return cards.AsReadOnly();
            }

            List<GearItem> items = new List<GearItem>(GetHeroItems(userID).Values);
            for (int i = 0; i < items.Count; i++)
            {
                GearItem eq = items[i];
                if (eq.UserID == userID && eq.EquippedOn == equipedPlace)
                {
                    cards.Add(eq);
                }
            }

            return cards.AsReadOnly();
        }

        public int GetAllCollectionsStat(GearItem.StatType type, long userId)
        {
            var cards = new List<GearItem>(GetCollection(userId, CollectionsType.Collection1));
            cards.AddRange(GetCollection(userId, CollectionsType.Collection2));
            cards.AddRange(GetCollection(userId, CollectionsType.Collection3));

            int value = 0;
            for (int i = 0; i < cards.Count; i++)
            {
                GearItem card = cards[i];

                // Each card's collection is derived from where it is equipped, and a card whose
                // place maps to no collection adds nothing.
                CollectionsType collectionType = HeroGear.GetCollectionByPlace(card.EquippedOn);
                if (collectionType == CollectionsType.Unknown) continue;

                HeroStats heroStats = null;
                // For a foreign hero, stats come from a temporary Hero filled with the cached
                // profile data and rebuilt for each card; with no cached profile, heroStats stays
                // null and is passed on as null.
                if (userId != GameMaster.Hero.ID)
                {
                    Hero hero = new Hero();
                    HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(userId);
                    if (profile != null)
                    {
                        hero.UpdateData(profile.Data);
                        heroStats = hero.Stats;
                    }
                    else
                    {
                        GLog.Info("Hero profile is null");
                    }
                }
                // Config decides each card's stat type from its collection slot, and only matching
                // cards are summed: cards worth 30 attack and 20 defence give 30 when Attack is
                // requested.
                GearItem.StatType statType = GameMaster.World.Config.GetCollectionSlotType(collectionType, (byte) card.CollectionSlot);

                int statValue = card.GetCollectionStatValue(heroStats);

                if (statType == type) value += statValue;
                
            }

            return value;
        }
    }
}
