/*
 * Holds the chest contents sent by the server, one ChestContent per chest ID, and finds them by
 * that ID. Each content builds fresh GearItem objects for its item records each time they are
 * read.
 */
using System;
using Tornelia.Stone.Network;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
	[Serializable]
	public class ChestContainers : MultiDataContainer<ChestContent, ChestContentData>
	{
		public bool HasContent(long id)
		{
			// Scans linearly and compares the long id against the int ChestID; GetContentById
			// returns the first match in the same way.
			foreach (var content in Objects.Each())
			{
				if (content.ChestID == id)
					return true;
			}
			return false;
		}

		public List<ChestContent> GetAllContents()
		{
			var list = new List<ChestContent>();
			foreach (var content in Objects.Each())
			{
				list.Add(content);
			}
			return list;
		}

		public ChestContent GetContentById(long id)
		{
			foreach (var content in Objects.Each())
			{
				if (content.ChestID == id)
					return content;
			}
			return null;
		}

		/// <summary>
		/// Records with equal ChestId count as the same entry.
		/// </summary>
		protected override bool AreSame(ChestContentData a, ChestContentData b)
		{
			return a.ChestId == b.ChestId;
		}

		protected override ChestContent Create(ChestContentData data)
		{
			return DataObject<ChestContentData>.Create<ChestContent>(data);
		}
	}

	public class ChestContent : DataObject<ChestContentData>
	{
		public int ChestID => Data.ChestId;

		public List<GearItem> Items
		{
			get
			{
				// Each read builds a new list and skips null item records.
				var items = new List<GearItem>();
				foreach (var itemData in Data.Items.Each())
				{
					if (itemData == null)
						continue;

					items.Add(DataObject<ItemData>.Create<GearItem>(itemData));
				}
				return items;
			}
		}
	}
}
