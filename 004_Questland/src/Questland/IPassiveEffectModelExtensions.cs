/*
 * Turns a passive effect into its text icon string, giving an empty string when the passive is
 * null.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;

namespace Questland {

	public static class IPassiveEffectModelExtensions {

		public static string GetIcon(this IPassiveEffectModel passive, string color) {
			if (passive == null)
				return string.Empty;

			return QLTextIconGetter.GetIconString(passive.Stats.Effect);
		}
	}
}
