/*
 * Keeps the carousel news tops in two lists: every entry parsed from the container data, and the
 * subset whose start-to-end window contains the current time. Both lists stay empty until Refresh
 * runs, and Clean empties them together with the base container. ShouldShowPopup reads only the
 * active subset.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class NewsCarouselContainer : MultiDataContainer<NewsTop, NewsTopData>
    {
        private readonly List<NewsTop> _parsedNews = new List<NewsTop>();
        
        private readonly List<NewsTop> _filteredNews = new List<NewsTop>();
        
        public NewsCarouselContainer()
        {
        }
        
        /// <summary>
        /// The same list instance that Refresh clears and refills.
        /// </summary>
        public List<NewsTop> ObtainTops => _filteredNews;
        
        public List<NewsTop> GetAllNews()
        {
            return _parsedNews;
        }
        
        public bool ShouldShowPopup
        {
            get
            {
                // True if any active top's id has not yet been recorded in NewsTopForcedOpen.
                for (int i = 0; i < _filteredNews.Count; i++)
                {
                    if (_filteredNews[i].IsForcingOpen) return true;
                }
                
                return false;
            }
        }
        
        protected override bool AreSame(NewsTopData a, NewsTopData b)
        {
            // Id and ShowTime are not part of this comparison.
            return a.StartTime == b.StartTime        &&   
                   a.EndTime == b.EndTime            &&
                   a.BigGraphicsId == b.BigGraphicsId && 
                   a.TargetCraft == b.TargetCraft    &&   
                   a.TargetSubEvent == b.TargetSubEvent &&
                   a.TargetUrl == b.TargetUrl        && 
                   a.TargetPlace == b.TargetPlace    && 
                   a.TargetCraftTab == b.TargetCraftTab;
        }

        protected override NewsTop Create(NewsTopData data)
        {
            return DataObject<NewsTopData>.Create<NewsTop>(data);
        }

        public override void Clean()
        {
            _parsedNews.Clear();
            _filteredNews.Clear();
            
            base.Clean();
        }
        public void Refresh()
        {
            _parsedNews.Clear();

            // Builds a fresh NewsTop for each entry on every refresh, replacing the earlier
            // objects.
            for (int i = 0; i < Data.Container.Count; i++)
            {
                _parsedNews.AddUnique(Create(Data.Container[i]));
            }
            
            _filteredNews.Clear();
            
            for (int i = 0; i < _parsedNews.Count; i++)
            {
                DateTime dateA = Timer.DateFromTimestamp(_parsedNews[i].StartTime);
                DateTime dateB = Timer.DateFromTimestamp(_parsedNews[i].EndTime);
                
                // Both bounds are strict, so a top is left out at exactly its start or end moment.
                // For example, a top from 10:00 to 12:00 is included at 11:00.
                if (DateTime.Now < dateB && DateTime.Now > dateA)
                {
                    _filteredNews.Add(_parsedNews[i]);
                }
            }
        }
    }
}
