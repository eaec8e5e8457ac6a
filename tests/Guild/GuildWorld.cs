using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;

namespace Guild.Tests
{
    /// <summary>
    /// The guild tests' world: the game joined to the stand-in server answering from a data folder
    /// of this area, the hero filled by the game's own client/init, and screens opened the
    /// program's way (the switcher loading a blank prefab that holds the screen's script).
    /// </summary>
    internal static class GuildWorld
    {
        /// <summary>Borin (777), officer of guild 12, Iron Oaths.</summary>
        public const string Member = "Guild/data";

        /// <summary>Borin before he joins a guild.</summary>
        public const string Newcomer = "Guild/data/newcomer";

        public static GameSession Start(string dataFolder)
        {
            var session = new GameSession(dataFolder);
            session.Send(new ClientInitRequest());
            return session;
        }

        /// <summary>Shows the screen through the switcher and returns its script once it is shown.</summary>
        public static T ShowScreen<T>(SceneSwitcher.GameplayScreen screen) where T : MonoBehaviour
        {
            Prefabs.Register("UUI/Panels/UUI" + screen + "Panel", typeof(T));
            GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition());
            GameMaster.Switcher.ShowScreen(screen);
            GameSession.RunUntil(() => GameMaster.Switcher.CurrentScreen == screen && !GameMaster.Switcher.DuringTransition());
            return Object.FindObjectsOfType<T>().First(s => s.gameObject.activeInHierarchy);
        }

        /// <summary>The value of the last request of that path the server got, for the field.</summary>
        public static string Sent(GameSession session, string path, string field)
        {
            var request = session.Server.Requests.Last(r => r.Path == path);
            string value;
            return request.Fields.TryGetValue(field, out value) ? value : null;
        }
    }
}
