using UnityEngine;

namespace Tornelia.Stone.Extensions
{
	/// <summary>
	/// Showing and hiding game objects. A null object is ignored, and the active flag is set only when it
	/// differs, so calling these every frame costs nothing.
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

		public static void ChangeActive(this GameObject gameObject, bool active)
		{
			if (gameObject == null)
				return;

			if (gameObject.activeSelf != active)
				gameObject.SetActive(active);
		}

		/// <summary>
		/// Unity's overloaded == makes destroyed objects compare equal to null, so this catches destroyed
		/// objects too.
		/// </summary>
		public static bool Destroyed(this GameObject gameObject)
		{
			return gameObject == null || gameObject.transform == null;
		}
	}
}
