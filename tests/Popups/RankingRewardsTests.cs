using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    public class RankingRewardsTests
    {
        // A tier of the guild battle event's league (places 1 to 3): its rewards button opens the
        // guild ranking's reward popup with the members' and the leader's rewards.
        [Fact]
        public void AGuildTiersRewardsButtonShowsItsMembersAndLeadersRewards()
        {
            using (var session = PopupsWorld.Start())
            {
                // The guild battle event's ranking, as the game opens it: the guilds' ranking is fetched, then shown.
                GameMaster.Switcher.ShowGuildsRanking("battle_event_guild");
                GameSession.WaitFor("the guilds' ranking", () => Object.FindObjectsOfType<GuildRankingLeague>().Any(l => l.gameObject.activeInHierarchy));
                var league = Object.FindObjectsOfType<GuildRankingLeague>().First(l => l.gameObject.activeInHierarchy);
                var slots = PopupsWorld.Get<Dictionary<int, QLTierRankingSlotBehaviour>>(league, "_tierSlots");
                GameSession.WaitFor("the tiers' slots", () => slots.Count > 0);
                Assert.Equal("battle_event_guild", session.Server.Requests.Last(r => r.Path == "rankings/getguildranking/").Fields["type"]);

                slots[0].OnClickOpenRewardsPopup();

                var rewards = PopupsWorld.Shown<TierRewardsPopup>(PopupType.GuildRankingReward);
                Assert.NotNull(rewards);
                Assert.StartsWith("Bronze Guilds ", PopupsWorld.Text(rewards, "_tierNameAndRewards"));
                Assert.Equal(new uint[] { 3001 }, Icons(rewards, "_spawnedIcons"));
                Assert.Equal(new uint[] { 3002 }, Icons(rewards, "_spawnedLeaderIcons"));
            }
        }

        // The victory popup shown again, for a won battle with no loot: the loot icons of the win
        // before are hidden and the no-loot label shows.
        [Fact]
        public void AVictoryShownAgainWithNoLootShowsNoIconOfTheLootBefore()
        {
            using (PopupsWorld.Start())
            {
                var loot = new RewardData { Gold = 10 };
                loot.CustomItems.Add(GearItem.CreateItem(3001, 2).Data);
                PopupManager.Instance.ShowPopup(PopupType.BattleVictory, new QLVictoryPopup.Config { Reward = Tornelia.Stone.Network.DataObject<RewardData>.Create<Reward>(loot) });
                var victory = PopupsWorld.Shown<QLVictoryPopup>(PopupType.BattleVictory);
                Assert.Single(LootIcons(victory));

                PopupManager.Instance.ShowPopup(PopupType.BattleVictory, new QLVictoryPopup.Config { Reward = Tornelia.Stone.Network.DataObject<RewardData>.Create<Reward>(new RewardData { Gold = 10 }) });
                Assert.Empty(LootIcons(victory));
                Assert.True(PopupsWorld.Get<TMPro.TextMeshProUGUI>(victory, "_labelNoLoot").gameObject.activeSelf);
                PopupManager.Instance.CloseAllPopups();
                GameSession.RunUntil(() => !PopupManager.Instance.IsAnyPopupOpened(), 3);
            }
        }

        private static IEnumerable<uint> LootIcons(QLVictoryPopup popup)
        {
            return PopupsWorld.Get<List<QLItemIcon>>(popup, "SpawnedIcons").Where(i => i.gameObject.activeSelf).Select(i => i.Item.TemplateID);
        }

        private static IEnumerable<uint> Icons(TierRewardsPopup popup, string field)
        {
            return PopupsWorld.Get<Dictionary<int, QLItemIcon>>(popup, field).Values
                .Where(i => i.gameObject.activeSelf).Select(i => i.Item.TemplateID);
        }
    }
}
