/*
 * Holds a reward's template ID and amount; negative IDs are reserved for gold, premium and
 * experience.
 */
namespace Tornelia.Questland.Items
{
    public class Reward
    {
        public const int GOLD_ID = -1;
        public const int PREMIUM_ID = -2;
        public const int EXP_ID = -3;
        public int TemplateID;
        public int Amount;
    }
}
