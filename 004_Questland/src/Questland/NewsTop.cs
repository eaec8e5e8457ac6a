/*
 * Wraps one carousel entry: its time window, graphics and the place, sub-event, URL or craft it
 * targets. It also tracks two persistent id lists in GameplaySettings, one for seen tops and one
 * for forced-open tops. Each mark adds the id once and raises NewsCountChanged.
 */
using System;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class NewsTop : DataObject<NewsTopData>
    {
        public int ID => Data.Id;

        public long StartTime => Data.StartTime;

        public long EndTime => Data.EndTime;

        public bool ShowTime => Data.ShowTime;

        /// <summary>
        /// Resolved through the resource manager on every read.
        /// </summary>
        public AssetBundleInfo BigGraphicsURL =>
            GameMaster.Resources.GetAssetBundleInfo(Data.BigGraphicsId);

        public int BigGraphicsId => Data.BigGraphicsId;
        
        public Place TargetPlace => Data.TargetPlace;
        
        public SubeventType TargetSubEvent => Data.TargetSubEvent;
        
        public string TargetUrl => Data.TargetUrl;
        
        public int TargetCraftId => Data.TargetCraft;
        
        public int TargetCraftTabId => Data.TargetCraftTab;

        public bool IsNew => !GameplaySettings.NewsTopSeen.Get().Contains(Data.Id);

        /// <summary>
        /// True until MarkForcedOpen records the id, so the top keeps counting toward the carousel
        /// popup until then.
        /// </summary>
        public bool IsForcingOpen => !GameplaySettings.NewsTopForcedOpen.Get().Contains(Data.Id);
        
        public void MarkSeen()
        {
            // The early return means Modify and the event happen only on first marking.
            if (GameplaySettings.NewsTopSeen.Get().Contains(Data.Id))
            {
                return;
            }

            GameplaySettings.NewsTopSeen.Modify(seen =>
            {
                seen.AddUnique(Data.Id);
                GameMaster.Events.Rise(GameEventType.NewsCountChanged);

                return seen;
            });
        }

        public void MarkForcedOpen()
        {
            // Same one-time guard as MarkSeen, but for the forced-open list.
            if (GameplaySettings.NewsTopForcedOpen.Get().Contains(Data.Id))
            {
                return;
            }

            GameplaySettings.NewsTopForcedOpen.Modify(seen =>
            {
                seen.AddUnique(Data.Id);
                GameMaster.Events.Rise(GameEventType.NewsCountChanged);

                return seen;
            });
        }
    }
}
