/*
 * Reads top-player entries for event sub-events into EventNew.TopPlayers. Each entry records its
 * sub-event kind, then the id, name and guild shortcut from a nested user dictionary. When parsing
 * ends, NewEventTopPlayers is raised.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventTopHeroParser : Parser<TopEventRankingPlayer, TopEventRankingPlayerData>
    {
        private const string TAG_KIND = "kind";
        private const string TAG_USER = "user";
        private const string TAG_USER_ID = "id";
        private const string TAG_USER_NAME = "name";
        private const string TAG_GUILD_SHORTCUT = "guild_sname";
        
        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewEventTopPlayers);
        }

        protected override MultiDataContainer<TopEventRankingPlayer, TopEventRankingPlayerData> GetMultipleContainer()
        {
            return GameMaster.World.EventNew.TopPlayers;
        }

        protected override void ParseData(Dictionary<string, object> data, TopEventRankingPlayerData storage)
        {
            // The kind string is turned into a SubeventType through
            // ServerDictionary.GetSubeventType.
            TryParseEnum<SubeventType>(TAG_KIND, data, ref storage.SubEventType, ServerDictionary.GetSubeventType);

            var userData = ConvertToDict(TAG_USER, data);
            // Without a user dictionary only SubEventType is filled, and id, name and guild
            // shortcut keep their previous or default values.
            if (userData == null)
            {
                return;
            }

            TryParseType(TAG_USER_ID, userData, ref storage.Id);
            TryParseType(TAG_USER_NAME, userData, ref storage.Name);
            TryParseType(TAG_GUILD_SHORTCUT, userData, ref storage.GuildShortcut);
        }
    }
}
