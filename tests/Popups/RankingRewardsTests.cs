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

        private static IEnumerable<uint> Icons(TierRewardsPopup popup, string field)
        {
            return PopupsWorld.Get<Dictionary<int, QLItemIcon>>(popup, field).Values
                .Where(i => i.gameObject.activeSelf).Select(i => i.Item.TemplateID);
        }
    }
}
