/*
 * Rebuilds the news carousel on each batch, in the same way as the news feed. The container is
 * cleaned before a batch is parsed, ParseSingle fills each entry's data, and NotifyFinished
 * refreshes the carousel. Besides timing and image fields, each entry carries navigation targets:
 * a place, a subevent, a url, and a craft with its tab.
 */
using System.Collections.Generic;

namespace Questland
{
    public class NewsTopParser : Tornelia.Stone.Network.Parser<NewsTop, NewsTopData>
    {
        private const string TAG_ID = "id";
        private const string TAG_START = "start";
        private const string TAG_END = "end";
        private const string TAG_IMG = "img";

        private const string TAG_PLACE = "t_place";
        private const string TAG_SUBEVENT = "t_subevent";
        private const string TAG_URL = "t_url";
        private const string TAG_CRAFT = "t_craft";
        private const string TAG_CRAFT_TAB = "t_craft_tab";

        private const string TAG_SHOWTIME = "show_time";

        protected override Tornelia.Stone.Network.MultiDataContainer<NewsTop, NewsTopData> GetMultipleContainer()
        {
            return GameMaster.World.NewsCarousel;
        }

        protected override void ParseData(Dictionary<string, object> data, NewsTopData storage)
        {
        }
        protected override void BeforParseMultiple()
        {
            GetMultipleContainer().Clean();
            base.BeforParseMultiple();
        }
        public override void ParseSingle(Dictionary<string, object> data)
        {
            NewsTopData story = GetTargetObject().Data;
            TryParseType(TAG_ID, data, ref story.Id);
            TryParseType(TAG_START, data, ref story.StartTime);
            TryParseType(TAG_END, data, ref story.EndTime);
            TryParseType(TAG_IMG, data, ref story.BigGraphicsId);
            TryParseType(TAG_SHOWTIME, data, ref story.ShowTime);

            // When TryParseEnum reports failure, the place is set to Unknown instead of keeping a
            // value from an earlier parse.
            if (!TryParseEnum(TAG_PLACE, data, ref story.TargetPlace, ServerDictionary.GetPlace))
            {
                story.TargetPlace = Place.Unknown;
            }

            // The subevent starts as Unknown. A missing key or an empty string leaves it there;
            // any other string is mapped through ServerDictionary.GetSubeventType.
            story.TargetSubEvent = SubeventType.Unknown;
            string targetSubevent = string.Empty;
            if (!TryParseType(TAG_SUBEVENT, data, ref targetSubevent) || string.IsNullOrEmpty(targetSubevent))
            {
                story.TargetSubEvent = SubeventType.Unknown;
            }
            else
            {
                story.TargetSubEvent = ServerDictionary.GetSubeventType(targetSubevent);
            }

            TryParseType(TAG_URL, data, ref story.TargetUrl);
            TryParseType(TAG_CRAFT, data, ref story.TargetCraft);
            TryParseType(TAG_CRAFT_TAB, data, ref story.TargetCraftTab);
        }

        public override void NotifyFinished()
        {
            GameMaster.World.NewsCarousel.Refresh();
        }
    }

    
}
