/*
 * Keeps the news feed as all parsed items sorted newest first, plus the subset whose start time
 * has passed. Refresh rebuilds both lists, and Clean empties them together with the base
 * container.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class NewsFeed : MultiDataContainer<News, NewsData>
    {
        private readonly List<News> _parsedNews = new List<News>();

        private readonly List<News> _filteredNews = new List<News>();
        
        public NewsFeed()
        {
			
        }

        public List<News> ObtainNews => _filteredNews;
        
        public List<News> GetAllNews()
        {
            return _parsedNews;
        }
        
        /// <summary>
        /// Items count as equal when Id, StartTime, BigImageId, Header and OutsideUrl all match.
        /// </summary>
        protected override bool AreSame(NewsData a, NewsData b)
        {
            return a.Id == b.Id              && 
                   a.StartTime == b.StartTime && 
                   a.BigImageId == b.BigImageId &&
                   a.Header == b.Header      &&
                   a.OutsideUrl == b.OutsideUrl; 
        }
        
        public override void Clean()
        {
            _parsedNews.Clear();
            _filteredNews.Clear();
            
            base.Clean();
        }

        public void Refresh()
        {
            bool hasNew = false;

            _parsedNews.Clear();

            for (int i = 0; i < Data.Container.Count; i++)
            {
                _parsedNews.AddUnique(Create(Data.Container[i]));
            }
            
            // Sorts by StartTime in descending order. For starts of 100 and 200, the comparison is
            // positive for (100, 200), so 200 comes first.
            _parsedNews.Sort((a,b) => (int)b.StartTime - (int)a.StartTime);

            _filteredNews.Clear();

            for (int i = 0; i < _parsedNews.Count; i++)
            {
                // Only the start is checked, since feed items have no end time; started items stay
                // visible.
                if (Timer.DateFromTimestamp(_parsedNews[i].StartTime) < DateTime.Now)
                {
                    _filteredNews.Add(_parsedNews[i]);
                    hasNew |= _parsedNews[i].IsNew;
                }
            }
            
            // Raised at most once per refresh, and only when a visible item is still unseen.
            if (hasNew) GameMaster.Events.Rise(GameEventType.NewsCountChanged);
        }


        protected override News Create(NewsData data)
        {
            return DataObject<NewsData>.Create<News>(data);
        }
    }
}
