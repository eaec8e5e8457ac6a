/*
 * Declares QLBadgeUpgrade, a delegate type that takes no arguments and returns bool.
 */
namespace Questland
{
    public delegate bool QLBadgeUpgrade();
}
