using UnityEngine;

namespace Tornelia.Stone.Extensions
{
	/// <summary>
	/// Showing and hiding objects; a missing (null or destroyed) object is left alone, and an
	/// object already in the wanted state is not touched again.
	/// </summary>
	public static class GameObjectExtensions
	{
		public static void Activate(this GameObject gameObject)
		{
			ChangeActive(gameObject, true);
		}

		public static void Deactivate(this GameObject gameObject)
		{
			ChangeActive(gameObject, false);
		}

		/// <summary>
		/// True for null and for destroyed objects (the engine's == compares those as null).
		/// </summary>
		public static bool Destroyed(this GameObject gameObject)
		{
			return gameObject == null;
		}

		public static void ChangeActive(this GameObject gameObject, bool active)
		{
			if (gameObject == null || gameObject.activeSelf == active)
				return;
			gameObject.SetActive(active);
		}
	}
}
