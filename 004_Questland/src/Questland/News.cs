/*
 * Wraps one news item: it exposes the item's data and resolves image ids into asset bundle info.
 * It also records two separate persistent id lists in GameplaySettings: whether the item was seen
 * in the feed, and whether its content was opened. Each mark adds the id once and raises
 * NewsCountChanged so listeners can update counters.
 */
using System;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class News : DataObject<NewsData>
    {
        public int Id => Data.Id;

        public long StartTime => Data.StartTime;

        public string NewsTag => Data.NewsTag;

        public string Header => Data.Header;

        /// <summary>
        /// An image id above 0 means the image is present; 0 or below means none.
        /// </summary>
        public bool HasAvatarImg => Data.AvatarImgId > 0;

        public bool HasBigImg => Data.BigImageId > 0;

        public bool HasInsideImg => Data.InsideImageId > 0;
        
        public string OutsideUrl => Data.OutsideUrl;
        
        public string InsideText => Data.InsideText;

        /// <summary>
        /// Resolved through the resource manager on every read; nothing is cached here.
        /// </summary>
        public AssetBundleInfo AvatarImgUrl => GameMaster.Resources.GetAssetBundleInfo(Data.AvatarImgId);

        public AssetBundleInfo BigImgUrl => GameMaster.Resources.GetAssetBundleInfo(Data.BigImageId);

        public AssetBundleInfo InsideImgUrl => GameMaster.Resources.GetAssetBundleInfo(Data.InsideImageId);
        
        public AssetBundleInfo DefaultImg
        {
            // Falls back to the big image whenever there is no avatar, without checking HasBigImg.
            get { return HasAvatarImg ? AvatarImgUrl : BigImgUrl; }
        }
        
        public void MarkSeen()
        {
            // The early return skips Modify and the event when the id is already recorded, so
            // NewsCountChanged fires only on first marking.
            if (GameplaySettings.NewsSeen.Get().Contains(Id))
            {
                return;
            }
            
            GameplaySettings.NewsSeen.Modify(
                seen =>
                {
                    seen.AddUnique(Id);
                    GameMaster.Events.Rise(GameEventType.NewsCountChanged);
                    
                    return seen;
                });
        }
        public void MarkContentAsSeen()
        {
            // Uses a separate list from NewsSeen, so opening the content does not change IsNew.
            if (GameplaySettings.NewsContentSeen.Get().Contains(Id))
            {
                return;
            }
            
            GameplaySettings.NewsContentSeen.Modify(
                seen =>
                {
                    seen.AddUnique(Id);
                    GameMaster.Events.Rise(GameEventType.NewsCountChanged);
                    
                    return seen;
                });
        }

        public bool IsNew => !GameplaySettings.NewsSeen.Get().Contains(Id);
        
        /// <summary>
        /// True when the inside text is null or empty.
        /// </summary>
        public bool IsGraphicsOnly => string.IsNullOrEmpty(Data.InsideText);

        /// <summary>
        /// Counts the InsideImgIds list, which is separate from the single InsideImageId behind
        /// HasInsideImg.
        /// </summary>
        public int InsideImgCount => Data.InsideImgIds.Count;
        
        public bool IsContentNotSeen => !GameplaySettings.NewsContentSeen.Get().Contains(Id);
        
        public AssetBundleInfo GetInsideImg(int index)
        {
            var count = Data.InsideImgIds.Count;
            
            // Valid indices are 0 to count-1. Anything else, including an empty list, logs a
            // warning and returns null.
            if (count == 0 || index < 0 || index >= count)
            {
                Log.Message(MessageType.Warning, "Can't get news image, Index out of range");
                return null;
            }
                            
            return GameMaster.Resources.GetAssetBundleInfo(Data.InsideImgIds[index]);
        }
    }
}
