/*
 * Serializable set of guild search criteria; the OptionalField attribute on UseFilter lets data
 * serialized before that field existed still deserialize.
 */
using System;
using System.Runtime.Serialization;

namespace Questland
{
	[Serializable]
	public class GuildSearchFilter
	{
		public bool InculudeFull = false;
		public int MinGuildLevel;
		public int ReqMinHeroLevel;
		public int ReqMinHeroPower;
		public int ReqMinVipLevel;
		public string FilterCountries = String.Empty;
		[OptionalField(VersionAdded = 2)]
		public bool UseFilter = false;
		
		public GuildSearchFilter()
		{
		}

		public bool IncludePublic = true;
		public bool IncludePrivate = true;
	}
}
