/*
 * Turns an AI name string into a FighterAI value and sorts those values into player and non-player
 * kinds. parse never fails: any unrecognised text gets a fallback value instead.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum FighterAI
    {
        mob_boss,
        mob_boss_battle_event_warrior,
        mob_boss_battle_event_mage,
        mob_campaign,
        mob_campaign_boss,
        player_attacker,
        player_defender,
        player_campaign,
        player_event_boss
    }

    public static class FighterAIParser
    {
        public static FighterAI parse(string s)
        {

            switch (s)
            {
                case "mob_boss": return FighterAI.mob_boss;
                case "mob_boss_battle_event_warrior": return FighterAI.mob_boss_battle_event_warrior;
                case "mob_boss_battle_event_mage": return FighterAI.mob_boss_battle_event_mage;
                case "mob_campaign": return FighterAI.mob_campaign;
                case "mob_campaign_boss": return FighterAI.mob_campaign_boss;
                case "player_attacker": return FighterAI.player_attacker;
                case "player_defender": return FighterAI.player_defender;
                case "player_campaign": return FighterAI.player_campaign;
                case "player_event_boss": return FighterAI.player_event_boss;
                // Matching is exact and case-sensitive, so text such as "Mob_Boss", an empty
                // string or null ends up here and yields mob_campaign rather than throwing.
                default: return FighterAI.mob_campaign;
            }
        }

        public static bool IsPlayer(FighterAI ai)
        {
            // True for exactly the four player_ members; every mob_ member, including the
            // mob_campaign fallback, counts as non-player.
            return (ai == FighterAI.player_attacker || ai == FighterAI.player_defender || ai == FighterAI.player_campaign || ai == FighterAI.player_event_boss);
        }
    }
}
