using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of News, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class NewsData
	{
		public int AvatarImgId;
		public int BigImageId;
		public string Header;
		public int Id;
		public int InsideImageId;
		public List<int> InsideImgIds = new List<int>();
		public string InsideText;
		public string NewsTag;
		public string OutsideUrl;
		public long StartTime;
	}
}
