/*
 * Declares a private error-message constant for the partial console command class.
 */
namespace Questland {
	public partial class DefinedConsoleCommands {
		private const string NO_HERO_LOADED_ERROR_MESSAGE = "no hero loaded";
	}
}
