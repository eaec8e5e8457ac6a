/*
 * Holds challenge-craft tab definitions in a list container, with lookup by ID, first-tab
 * selection and copying helpers.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class ChallengeCraftTab : DataObject<ChallengeCraftTabData>
	{
		public int ID { get { return Data.ID; } }
		public int GraphicID { get { return Data.GraphicID; } }
		public string Name { get { return Data.Name; } }
		public int SortID { get { return Data.SortID; } }
	}

	public class ChallengeCraftTabs : MultiDataContainer<ChallengeCraftTab, ChallengeCraftTabData>
	{
		protected override bool AreSame(ChallengeCraftTabData a, ChallengeCraftTabData b)
		{
			return a.ID.Equals(b.ID);
		}

		protected override ChallengeCraftTab Create(ChallengeCraftTabData data)
		{
			return DataObject<ChallengeCraftTabData>.Create<ChallengeCraftTab>(data);
		}

		/// <summary>
		/// Linear search in container order; returns null when no tab has this ID.
		/// </summary>
		public ChallengeCraftTab GetTab(int id)
		{        
			for(int i = 0; i < Objects.Count; i++)
			{
				var tab = Objects[i];
				if (tab.ID.Equals(id))
				{
					return tab;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the ID of the first non-null tab in container order (not ordered by SortID), or
		/// -1 when there are none.
		/// </summary>
		public int GetFirstTab()
		{
			for(int i = 0; i < Objects.Count; i++)
			{
				var tab = Objects[i];
				if (tab != null)
				{					
					return tab.ID;
				}				
			}
			return -1;
		}

		/// <summary>
		/// Returns a copy, so callers can sort or edit it without changing the container's list.
		/// </summary>
		public List<ChallengeCraftTab> GetAll()
		{
			return new List<ChallengeCraftTab>(Objects);
		}
		public int GetCount()
		{
			return Objects.Count;
		}
	}
}
