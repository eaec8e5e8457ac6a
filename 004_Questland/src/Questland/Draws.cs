/*
 * Keeps the Draw objects built from DrawData entries and returns them by position.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class Draws : MultiDataContainer<Draw, DrawData>
	{
		protected override bool AreSame(DrawData a, DrawData b)
		{
			return false;
		}

		protected override Draw Create(DrawData data)
		{
			return DataObject<DrawData>.Create<Draw>(data);
		}

		public Draw GetDraw(int index)
		{
			// Negative or too-large indexes return null instead of throwing.
			if (index < 0 || index >= Objects.Count)
			{
				return null;
			}

			return Objects[index];
		}
	}
}
