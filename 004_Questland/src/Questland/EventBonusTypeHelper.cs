/*
 * Formats an event bonus value with a leading plus and a unit. ActionPoint bonuses get no suffix
 * and every other type is shown as a percentage: ActionPoint with 5 gives "+5", while any other
 * type with 5 gives "+5%".
 */
namespace Questland
{
    public static class EventBonusTypeHelper
    {
        public static string FormatBonusString(EventBonusType type, int value)
        {
            return "+" + value + GetBonusValueStringPostfix(type);
        }
        
        private static string GetBonusValueStringPostfix(EventBonusType type)
        {
            switch (type)
            {
                case EventBonusType.ActionPoint:
                    return string.Empty;

                default:
                    return "%";
            }
        }
    }
}
