using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Panel for the league info, shows all items that the player will receive after promotion from the unranked league
    /// </summary>
    public class QLUnrankedRewardTabBeaviour : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Name labels of the items
        /// </summary>
        [SerializeField] private List<TMPro.TextMeshProUGUI> _itemNameLabels;

        /// <summary>
        /// Transforms in which the item icons are created
        /// </summary>
        [SerializeField] private List<RectTransform> _itemIconParents;
        #endregion
        
        #region Fields
        
        /// <summary>
        /// Cache of the spawned icons.
        /// They are generated on OnEnable, so no need to clear them all the time
        /// </summary>
        private readonly List<QLItemIcon> _spawnedIcons = new List<QLItemIcon>();
        #endregion
        
        #region Unity Methods

        private void OnEnable()
        {
            Setup();
        }
        #endregion

        #region Setup Methods

        /// <summary>
        /// Gets reward info and setups all elements.
        /// If there is no reward or the hero is not unranked, hides all items.
        /// </summary>
        private void Setup()
        {
            if (!GameMaster.Hero.Stats.IsUnranked)
            {
                foreach (var parent in _itemIconParents)
                {
                    // Hides the parent of each icon parent, which removes the whole reward cell
                    // including its name label.
                    parent.parent.gameObject.Deactivate();
                }
                
                return;
            }
            
            var reward = GetPreparedReward();

            if (reward == null)
            {
                foreach (var parent in _itemIconParents)
                {
                    parent.parent.gameObject.Deactivate();
                }
                
                return;
            }
            
            // A null list hides every cell, the same as having no reward.
            var itemModels = reward.GetAllItemsIncludingCurrencies(false);

            if (itemModels == null)
            {
                foreach (var parent in _itemIconParents)
                {
                    parent.parent.gameObject.Deactivate();
                }
                
                return;
            }
            
            for (int i = 0, c = _itemIconParents.Count; i < c; i++)
            {
                var parent = _itemIconParents[i];

                if (itemModels.Count <= i)
                {
                    parent.parent.gameObject.Deactivate();
                    
                    continue;
                }
                
                // An entry that is not a GearItem becomes null after the cast, and its cell is
                // hidden.
                if(SetupRewardIcon(i, itemModels[i] as GearItem))
                {
                    // Labels are indexed like the icon parents, so there must be at least as many
                    // labels as parents.
                    _itemNameLabels[i].text = itemModels[i].Name.ToUpper();
                    parent.parent.gameObject.Activate();   
                }
                else
                {
                    parent.parent.gameObject.Deactivate();
                }
            }
        }
        
        /// <summary>
        /// Returns the reward that is awarded after promotion from the unranked league
        /// </summary>
        private static Reward GetPreparedReward()
        {
            return GameMaster.World.PvpRewards.GetRewardAfterUnrankedPromotion();
        }
        
        /// <summary>
        /// Setups one icon with given index
        /// </summary>
        /// <param name="i">Index of the icon</param>
        /// <param name="item">Item that should be config to the icon model</param>
        private bool SetupRewardIcon(int i, GearItem item)
        {
            if (item == null || _itemIconParents.Count <= i)
            {
                return false;
            }
            
            var icon = GetIcon(i);

            if (icon == null)
            {
                return false;
            }
            
            var config = new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int) _itemIconParents[i].sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance
                                   | QLItemIcon.RemovableElement.Price
                                   | QLItemIcon.RemovableElement.Selected
                                   | QLItemIcon.RemovableElement.Level,
                ColliderEnabled = true,
                HoldActionEnabled = true,
                IconType = IconType.Icon,
            };

            icon.Set(config);

            return true;
        }
        
        /// <summary>
        /// Returns Icon from the list or instantiates new one is there is no one spawned on index
        /// </summary>
        private QLItemIcon GetIcon(int i)
        {
            // Icons that are null in the cache are recreated in the same slot, keeping the list
            // index aligned with the parent index.
            if (_spawnedIcons.Count > i && _spawnedIcons[i] != null)
            {
                return _spawnedIcons[i];
            }

            if (_itemIconParents.Count <= i)
            {
                Log.Message(MessageType.Warning, "Not enough icon Parents");
                return null;
            }

            var icon = ResourceLoader.CreateIcon(_itemIconParents[i]);
                
            // Replaces a null entry in place. Otherwise the new icon is appended at index i.
            if (_spawnedIcons.Count > i && _spawnedIcons[i] == null)
            {
                _spawnedIcons[i] = icon;
            }
            else
            {
                _spawnedIcons.Add(icon);
            }

            return icon;
        }
        #endregion
    }
}
