using UnityEngine;
using UnityEngine.UI;

namespace Tornelia.Stone.Extensions
{
	/// <summary>
	/// Showing and hiding a canvas group as a whole, and fading a graphic; a missing object is
	/// left alone.
	/// </summary>
	public static class UiExtensions
	{
		/// <summary>
		/// Fully visible and taking input.
		/// </summary>
		public static void Enable(this CanvasGroup group)
		{
			Set(group, true);
		}

		/// <summary>
		/// Invisible and letting input through.
		/// </summary>
		public static void Disable(this CanvasGroup group)
		{
			Set(group, false);
		}

		public static bool IsActive(this CanvasGroup group)
		{
			return group != null && group.alpha > 0f && group.blocksRaycasts;
		}

		private static void Set(CanvasGroup group, bool on)
		{
			if (group == null)
				return;
			group.alpha = on ? 1f : 0f;
			group.interactable = on;
			group.blocksRaycasts = on;
		}

		/// <summary>
		/// Keeps the graphic's colour and sets its alpha.
		/// </summary>
		public static void SetAlpha(this Graphic graphic, float alpha)
		{
			if (graphic == null)
				return;
			var color = graphic.color;
			color.a = alpha;
			graphic.color = color;
		}
	}
}
