/*
 * Holds Info objects built from InfoData and treats records with the same ID as the same entry.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class InfoNewses : MultiDataContainer<Info, InfoData>
	{
		protected override bool AreSame(InfoData a, InfoData b)
		{
			return a.ID == b.ID;
		}

		protected override Info Create(InfoData data)
		{
			return DataObject<InfoData>.Create<Info>(data); 
		}

		/// <summary>
		/// Linear scan that returns the first Info with the ID, or null.
		/// </summary>
		public Info GetInfo(int id)
		{
			foreach (var info in Objects.Each())
			{
				if (info.ID == id)
				{
					return info;
				}
			}

			return null;
		}

		public List<Info> GetAllInfos()
		{
			return new List<Info>(Objects);
		}

		/// <summary>
		/// Returns whatever Objects yields first, or null when it is empty.
		/// </summary>
		public Info GetFirstInfo()
		{
			foreach (var info in Objects.Each())
			{
				return info;
			}

			return null;
		}
	}
}
