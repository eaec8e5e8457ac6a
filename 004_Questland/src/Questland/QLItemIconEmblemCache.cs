/*
 * Caches emblem sprites for wearable sets behind a lazily created singleton, along with the asset
 * bundle info used to build them, both keyed by set ID. LoadEmblemIcon first tries a cached
 * sprite, then resolves and remembers the set's icon item bundle info. It then has ResourceLoader
 * build the icon into the target Image and caches that Image's sprite when the callback runs.
 * Switching the in-use flag off drops the sprites but keeps the bundle lookups.
 */
using Tornelia.Stone;
using Tornelia.Stone.Resources;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemIconEmblemCache
    {
        private static QLItemIconEmblemCache _instance;
        public static QLItemIconEmblemCache Instance => _instance ?? (_instance = new QLItemIconEmblemCache());

        private bool _isInUse;

        private Dictionary<uint, Sprite> _cachedSprites = new Dictionary<uint, Sprite>();
        private Dictionary<uint, AssetBundleInfo> _cachedAssetBundleInfos = new Dictionary<uint, AssetBundleInfo>();

        public bool GetIsInUse()
        {
            return _isInUse;
        }

        public void SetIsInUse(bool value)
        {
            _isInUse = value;
            if (!_isInUse)
            {
                ClearCache();
            }
        }

        public void ClearCache()
        {
            _cachedSprites.Clear();
        }

        public void LoadEmblemIcon(uint wearableSetID, Image targetImage)
        {
            // A cached sprite that has since been destroyed compares equal to null under Unity's
            // object comparison, so it falls through and is loaded again.
            if (_cachedSprites.TryGetValue(wearableSetID, out Sprite cachedSprite) && cachedSprite != null)
            {
                targetImage.sprite = cachedSprite;
                return;
            }

            if (!_cachedAssetBundleInfos.TryGetValue(wearableSetID, out AssetBundleInfo assetBundleInfo))
            {
                GearItem itemGearItem = GameMaster.World.WearableSets.GetSetIconItem(wearableSetID);
                if (itemGearItem == null)
                {
                    // A set with no icon item is stored as null, so the WearableSets lookup runs
                    // only once per ID.
                    _cachedAssetBundleInfos.Add(wearableSetID, null);
                }
                else
                {
                    _cachedAssetBundleInfos.Add(wearableSetID, itemGearItem.AssetBundleInfo);
                    assetBundleInfo = itemGearItem.AssetBundleInfo;
                }
            }

            ResourceLoader.CreateItemSpriteIcon(0, assetBundleInfo, GearItem.EquipSlot.Unknown, GearItem.ItemQuality.Unknown, targetImage, IconType.Icon, null, () =>
            {
                // The sprite is read back from the target Image when loading completes, so the
                // cache holds whatever sprite ended up assigned there.
                _cachedSprites[wearableSetID] = targetImage.sprite;
            });
        }
    }
}
