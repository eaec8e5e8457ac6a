using UnityEngine;

namespace Tornelia.Stone.Extensions
{
	public static class GameObjectDestroyedExtensions
	{
		/// <summary>
		/// Unity's overloaded == makes destroyed objects compare equal to null, so this catches
		/// destroyed objects too.
		/// </summary>
		public static bool Destroyed(this GameObject gameObject)
		{
			return gameObject == null || gameObject.transform == null;
		}
	}
}
