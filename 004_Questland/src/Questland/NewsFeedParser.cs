/*
 * Replaces the world's news feed with the stories in each batch. The container is emptied before a
 * batch is parsed, ParseSingle fills the data of the target object that the base class provides,
 * and NotifyFinished refreshes the feed. ParseSingle is overridden to copy the fields, while
 * ParseData stays empty.
 */
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class NewsFeedParser : Tornelia.Stone.Network.Parser<News, NewsData>
    {
        private const string TAG_ID = "id";
        private const string TAG_START = "start";
        private const string TAG_TAG = "tag";
        private const string TAG_HEADER = "header";
        private const string TAG_IMG_AVATAR = "img_avatar";
        private const string TAG_IMG_BIG = "img_big";
        private const string TAG_OUTSIDE_URL = "outside_url";
        private const string TAG_INSIDE_TEXT = "inside_text";
        private const string TAG_INSIDE_IMG = "inside_img";
        private const string TAG_INSIDE_IMGS = "inside_imgs";

        protected override Tornelia.Stone.Network.MultiDataContainer<News, NewsData> GetMultipleContainer()
        {
            return GameMaster.World.NewsFeed;
        }

        protected override void ParseData(Dictionary<string, object> data, NewsData storage)
        {
        }
        protected override void BeforParseMultiple()
        {
            // Cleaning first means stories missing from the new payload don't survive the update.
            GetMultipleContainer().Clean();
            base.BeforParseMultiple();
        }
        public override void ParseSingle(Dictionary<string, object> data)
        {
            // GetTargetObject() without arguments supplies the object whose Data is filled here.
            NewsData story = GetTargetObject().Data;
            TryParseType(TAG_ID, data, ref story.Id);
            TryParseType(TAG_START, data, ref story.StartTime);
            TryParseType(TAG_TAG, data, ref story.NewsTag);
            TryParseType(TAG_HEADER, data, ref story.Header);
            TryParseType(TAG_IMG_AVATAR, data, ref story.AvatarImgId);
            TryParseType(TAG_IMG_BIG, data, ref story.BigImageId);
            TryParseType(TAG_OUTSIDE_URL, data, ref story.OutsideUrl);
            TryParseType(TAG_INSIDE_TEXT, data, ref story.InsideText);
            TryParseType(TAG_INSIDE_IMG, data, ref story.InsideImageId);
            var imgIds = ConvertToList(TAG_INSIDE_IMGS, data);
            // Returning early leaves the previous InsideImgIds untouched when the key is absent.
            if (imgIds == null)
            {
                return;
            }
            // The id list is cleared only when a new list is present. Each entry is then converted
            // to int in order; for example, [3, 8] stores 3, then 8.
            story.InsideImgIds.Clear();
            for (int i = 0; i < imgIds.Count; i++)
            {
                story.InsideImgIds.Add(imgIds[i].ConvertToObject<int>());
            }
        }

        public override void NotifyFinished()
        {
            GameMaster.World.NewsFeed.Refresh();
        }
    }

    
}
