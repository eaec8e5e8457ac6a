/*
 * Fills hero profiles for other players from server data keyed by user ID. It reuses a HeroParser
 * built with false for the field parsing and marks each result as full rather than partial data.
 * Profiles are found or created inside GetTargetObject.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroProfileParser : Parser<HeroProfile, HeroData>
    {
        private const string TAG_USER_ID = "id";

        private readonly HeroParser _parser = new HeroParser(false);

        public HeroProfileParser()
        {
        }

        protected override HeroProfile GetTargetObject(Dictionary<string, object> data)
        {
            HeroProfile profile = null;

            uint userID = 0;
            if (TryParseType(TAG_USER_ID, data, ref userID))
            {
                profile = GameMaster.World.HeroProfiles.GetProfile(userID);
            }

            // A new empty profile is created when the id tag is missing or no profile exists yet.
            // It is given that ID, which is 0 if the tag was missing, and registered in the world
            // before being returned.
            if (profile == null)
            {
                profile = DataObject<HeroData>.Create<HeroProfile>(new HeroData());
                profile.Data.Id = userID;
                GameMaster.World.HeroProfiles.AddObject(profile);
            }
            
            return profile;
        }

        public override void SetTargetObject(HeroProfile obj)
        {
            // do nothing; The object can't be set here
        }

        public override void NotifyFinished()
        {
            // do nothing
        }

        protected override void ParseData(Dictionary<string, object> data, HeroData storage)
        {
            // Set before parsing, so every profile filled here counts as complete data.
            storage.IsPartialData = false;
            _parser.ParseToObject(data, storage);
        }
    }
}
