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
		public bool BigImageId;
		public bool Header;
		public bool Id;
		public int InsideImageId;
		public int InsideImgIds;
		public string InsideText;
		public string NewsTag;
		public string OutsideUrl;
		public bool StartTime;
	}
}
