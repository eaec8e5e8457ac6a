/*
 * Maps skill icon kinds to ints; Shield is 7, and 4 to 6 are unused.
 */
namespace Questland
{
    public enum SkillIcon
    {
        Health = 0,
        Attack = 1,
        Defense = 2,
        Magic = 3,
        Shield = 7
    }
}
