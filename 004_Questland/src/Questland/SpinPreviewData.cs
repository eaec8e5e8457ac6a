using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SpinPreview, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SpinPreviewData
	{
		public List<ItemData> ItemsInSpin = new List<ItemData>();
	}
}
