/*
 * Delegate type that takes no arguments and returns a bool.
 */
namespace Questland
{
	public delegate bool QLBadgeQuest();
}
