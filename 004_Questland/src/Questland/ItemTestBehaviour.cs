/*
 * Lets a scene cycle gear and look pieces on a BodyBehaviour for preview. Awake records the
 * inspector-assigned starting items per slot and gathers candidate objects from the children of
 * named scene objects. It then pushes the current gear to the body. Each public Next method steps
 * a per-slot or per-element index through its candidate list, and wrapping to -1 means the
 * default. UpdateBody then sends the current gear again. Look items and colour indices are tracked
 * in their own dictionaries, and UpdateBody does not pass them to the body.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class ItemTestBehaviour : MonoBehaviour
    {
        public GameObject _startingChest;
        public GameObject _startingLegs;
        public GameObject _startingMainHand;
        public GameObject _startingOffHand;

        public BodyBehaviour _bodyBehaviour;

        /// <summary>
        /// Filled once in Awake from the assigned inspector objects; a slot falls back to this item
        /// when its index wraps to -1.
        /// </summary>
        Dictionary<GearItem.EquipSlot, GameObject> _startingSet = null;
        /// <summary>
        /// The gear last sent to the body, at most one object per slot; a slot has no entry while
        /// its index is -1 and it has no starting item.
        /// </summary>
        Dictionary<GearItem.EquipSlot, GameObject> _currentItems = null;
        /// <summary>
        /// Chosen look object per element; an element has no entry while its index is -1.
        /// </summary>
        Dictionary<HeroBody.Element, GameObject> _currentLookItems = new Dictionary<HeroBody.Element, GameObject>();
        /// <summary>
        /// Colour index per element, starting at 0 in Awake; it is stored here but not sent by
        /// UpdateBody.
        /// </summary>
        Dictionary<HeroBody.Element, int> _currentLookItemColors = new Dictionary<HeroBody.Element, int>();

        List<GameObject> _beards = null;
        List<GameObject> _mustache = null;
        List<GameObject> _hair = null;
        /// <summary>
        /// -1 means no beard or hair chosen; the first Next call moves the index to 0.
        /// </summary>
        int _beardIndex = -1, _hairIndex = -1;

        /// <summary>
        /// -1 means the slot shows its starting item, or nothing; the first NextItem call moves it
        /// to 0.
        /// </summary>
        Dictionary<GearItem.EquipSlot, int> _itemIndex = new Dictionary<GearItem.EquipSlot, int>()
        {
            { GearItem.EquipSlot.Head, -1 },
            { GearItem.EquipSlot.Chest, -1 },
            { GearItem.EquipSlot.Hands, -1 },
            { GearItem.EquipSlot.Legs, -1 },
            { GearItem.EquipSlot.Ring, -1 },
            { GearItem.EquipSlot.Amulet, -1 },
            { GearItem.EquipSlot.MainHand, -1 },
            { GearItem.EquipSlot.OffHand, -1 },
        };

        /// <summary>
        /// Candidate lists in child order, filled only for the five slots FindAllItems names.
        /// </summary>
        Dictionary<GearItem.EquipSlot, List<GameObject>> _allItems = new Dictionary<GearItem.EquipSlot, List<GameObject>>();

        // Use this for initialization
        void Awake()
        {
            _startingSet = new Dictionary<GearItem.EquipSlot, GameObject>();
            _currentItems = new Dictionary<GearItem.EquipSlot, GameObject>();

            // Only assigned inspector fields create entries, so unassigned slots start empty.
            if ( _startingChest != null )
            {
                _startingSet[GearItem.EquipSlot.Chest] = _startingChest;
                _currentItems[GearItem.EquipSlot.Chest] = _startingChest;
            }
            if ( _startingLegs != null )
            {
                _startingSet[GearItem.EquipSlot.Legs] = _startingLegs;
                _currentItems[GearItem.EquipSlot.Legs] = _startingLegs;
            }
            if ( _startingMainHand != null )
            {
                _startingSet[GearItem.EquipSlot.MainHand] = _startingMainHand;
                _currentItems[GearItem.EquipSlot.MainHand] = _startingMainHand;
            }
            if ( _startingOffHand != null )
            {
                _startingSet[GearItem.EquipSlot.OffHand] = _startingOffHand;
                _currentItems[GearItem.EquipSlot.OffHand] = _startingOffHand;
            }

            // Must run before any Next call, because NextItem and NextLookItem index these lists.
            FindAllItems();
            FindLookItems();

            // These keys must exist before NextItemColor, whose ++ on a missing key would throw.
            _currentLookItemColors[HeroBody.Element.FacialHair] = 0;
            _currentLookItemColors[HeroBody.Element.Hair] = 0;

            // Shows the starting set before any cycling.
            _bodyBehaviour.ForceItems( new List<GameObject>( _currentItems.Values ) );
        }

        void FindAllItems()
        {
            FindItems( GearItem.EquipSlot.Chest, "Chest_items" );
            FindItems( GearItem.EquipSlot.MainHand, "MainHand_items" );
            FindItems( GearItem.EquipSlot.OffHand, "OffHand_items" );
            FindItems( GearItem.EquipSlot.Head, "Head_items" );
            FindItems( GearItem.EquipSlot.Legs, "Legs_items" );
        }

        void FindItems( GearItem.EquipSlot slot, string objectName )
        {
            // Requires an active object with this name in the scene; GameObject.Find returns null
            // otherwise, and the transform access below then throws.
            var rootEmpty = GameObject.Find( objectName );
            _allItems[slot] = new List<GameObject>();

            // Enumerating a Transform yields its direct children in hierarchy order, which becomes
            // the cycling order.
            foreach ( Transform child in rootEmpty.transform )
            {
                _allItems[slot].Add( child.gameObject );
            }
        }

        void FindLookItems()
        {
            _beards = new List<GameObject>();
            _mustache = new List<GameObject>();
            _hair = new List<GameObject>();

            // Beard, mustache and hair candidates come from three named root objects, each under
            // the same active-object requirement as FindItems.
            var beardEmpty = GameObject.Find( "Beard_items" );
            foreach ( Transform child in beardEmpty.transform )
            {
                _beards.Add( child.gameObject );
            }

            var mustacheEmpty = GameObject.Find( "Mustache_items" );
            foreach ( Transform child in mustacheEmpty.transform )
            {
                _mustache.Add( child.gameObject );
            }

            var hairEmpty = GameObject.Find( "Hair_items" );
            foreach ( Transform child in hairEmpty.transform )
            {
                _hair.Add( child.gameObject );
            }
        }

        /// <summary>
        /// Returns null for slots with no starting item, which leaves such a slot empty after a
        /// wrap.
        /// </summary>
        GameObject DefaultItem( GearItem.EquipSlot slot )
        {
            if ( _startingSet.ContainsKey( slot ) )
            {
                return _startingSet[slot];
            }
            return null;
        }

        void RemoveCurrentItem( GearItem.EquipSlot slot )
        {
            if ( _currentItems.ContainsKey( slot ) )
            {
                _currentItems.Remove( slot );
            }
        }

        /// <summary>
        /// Drops the current entry, steps the index, and past the end resets it to -1 (none); with
        /// 3 beards the index runs 0, 1, 2, -1, 0.
        /// </summary>
        void NextLookItem( List<GameObject> all, ref int index, HeroBody.Element element )
        {
            // At -1 no entry exists, so removal is only attempted for a real index.
            if ( index >= 0 &&
                _currentLookItems.ContainsKey( element ) )
            {
                _currentLookItems.Remove( element );
            }

            if ( ++index >= all.Count )
            {
                index = -1;
            }

            if ( index >= 0 )
            {
                _currentLookItems[element] = all[index];
            }
            UpdateBody();
        }

        public void NextBeard()
        {
            NextLookItem( _beards, ref _beardIndex, HeroBody.Element.FacialHair );
        }

        public void NextMustache()
        {
        }

        public void NextHair()
        {
            NextLookItem( _hair, ref _hairIndex, HeroBody.Element.Hair );
        }

        /// <summary>
        /// Removes the slot first so that a wrap with no starting item leaves the slot empty. For
        /// example, a chest with 2 candidates and a starting chest cycles candidate 0, candidate 1,
        /// the starting chest, then candidate 0 again.
        /// </summary>
        void NextItem( GearItem.EquipSlot slot )
        {
            RemoveCurrentItem( slot );

            ++_itemIndex[slot];
            // The index is only checked against the upper end; it starts at -1 and only grows, so
            // it never drops below -1.
            if ( _itemIndex[slot] >= _allItems[slot].Count )
            {
                _itemIndex[slot] = -1;
            }

            GameObject defaultItem = null;
            if ( _itemIndex[slot] == -1 )
            {
                defaultItem = DefaultItem( slot );
            }
            else
            {
                defaultItem = _allItems[slot][_itemIndex[slot]];
            }

            if ( defaultItem != null )
            {
                _currentItems[slot] = defaultItem;
            }

            UpdateBody();
        }

        void NextItemColor( HeroBody.Element element )
        {
            // Grows without a bound or wrap here, so any range limit must be applied by whatever
            // reads these indices.
            ++_currentLookItemColors[element];

            UpdateBody();
        }

        public void NextBeardColor()
        {
            NextItemColor( HeroBody.Element.FacialHair );
        }

        public void NextMustacheColor()
        {
        }

        public void NextHairColor()
        {
            NextItemColor( HeroBody.Element.Hair );
        }

        /// <summary>
        /// Copies one colour index to both facial hair and hair.
        /// </summary>
        void AllColorsTo( int colorIndex )
        {

            _currentLookItemColors[HeroBody.Element.FacialHair] = colorIndex;
            _currentLookItemColors[HeroBody.Element.Hair] = colorIndex;

            UpdateBody();
        }

        public void AllColorsToHair()
        {
            // The hair index is read before AllColorsTo overwrites it, so hair keeps its value and
            // facial hair copies it.
            AllColorsTo( _currentLookItemColors[HeroBody.Element.Hair] );
        }

        public void AllColorsToBear()
        {
            AllColorsTo( _currentLookItemColors[HeroBody.Element.FacialHair] );
        }

        public void AllColorsToMustache()
        {
        }

        private void UpdateBody()
        {
            // Sends a new list of the current gear values, so later dictionary edits do not change
            // the list already passed.
            _bodyBehaviour.ForceItems( new List<GameObject>( _currentItems.Values ) );
        }

        public void NextChest()
        {
            NextItem( GearItem.EquipSlot.Chest );
        }

        public void NextMainHand()
        {
            NextItem( GearItem.EquipSlot.MainHand );
        }

        public void NextOffHand()
        {
            NextItem( GearItem.EquipSlot.OffHand );
        }

        public void NextHead()
        {
            NextItem( GearItem.EquipSlot.Head );
        }

        public void NextLegs()
        {
            NextItem( GearItem.EquipSlot.Legs );
        }
    }
}
