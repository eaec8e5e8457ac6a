/*
 * AI profiles a fighter can run under: five mob kinds (values 0–4) and four player roles (values
 * 5–8).
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum FighterAi
    {
        mob_boss_challenge = 0,
        mob_boss_battle_event_warrior = 1,
        mob_boss_battle_event_mage = 2,
        mob_campaign = 3,
        mob_campaign_boss = 4,
        player_attacker = 5,
        player_defender = 6,
        player_campaign = 7,
        player_event_boss = 8,
    }
}
