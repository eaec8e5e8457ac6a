/*
 * Writes a hero's global rank position into the world's hero profiles. GetTargetObject finds the
 * profile by hero_id, or creates and registers a new one if none exists. ParseData then copies the
 * ID and rank into it.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class ProfileHeroPowerRankParser : Parser<HeroProfile, HeroData>
	{
		private const string TAG_USER_ID = "hero_id";
		private const string TAG_USER_RANK = "rank";
		
		protected override HeroProfile GetTargetObject(Dictionary<string, object> data)
		{
			HeroProfile profile = null;

			uint id = 0;
			// If hero_id is missing, id stays 0, the lookup is skipped, and a new profile with Id
			// 0 is created and added.
			if (TryParseType(TAG_USER_ID, data, ref id))
			{
				profile = GameMaster.World.HeroProfiles.GetProfile(id);
			}

			if (profile == null)
			{
				profile = DataObject<HeroData>.Create<HeroProfile>(new HeroData());
				profile.Data.Id = id;
				GameMaster.World.HeroProfiles.AddObject(profile);
			}

			return profile;
		}
		
		public override void NotifyFinished()
		{
		}
		
		protected override void ParseData(Dictionary<string, object> data, HeroData storage)
		{
			TryParseType(TAG_USER_ID, data, ref storage.Id);
			TryParseType(TAG_USER_RANK, data, ref storage.GlobalRankPosition);
		}
	}
}
