using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using UnityEngine;

namespace Guild.Tests
{
    /// <summary>
    /// The guild tests' world: the game joined to the stand-in server answering from a data folder
    /// of this area, the hero filled by the game's own client/init, and screens and popups opened the
    /// program's way (the switcher and the popup manager loading the start program's placeholders).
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
            // Tests of other areas may have put their own tweens manager in and destroyed it: the game's
            // transitions run on tweens, so the boot scene gets one again when none is left.
            var tweens = typeof(GameMaster).Assembly.GetType("Tornelia.Stone.TweensManager", true);
            if (tweens.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
                new GameObject("TweensManager").AddComponent(tweens);
            // and may have pointed the data entities at a tree of their own: the game's data root is the one.
            DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
            // The boot scene lives on from the test before: its popups are closed first.
            PopupManager.Instance.CleanQueuedPopups();
            PopupManager.Instance.CloseAllPopups();
            GameSession.RunUntil(() => !PopupManager.Instance.IsAnyPopupOpened()
                && !Object.FindObjectsOfType<GenericPopupBehaviour>().Any(p => p.gameObject.activeInHierarchy), 3);
            // and the screen of the test before is left for an empty one
            GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
            if (GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty))
                GameSession.WaitFor("the empty screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty && !GameMaster.Switcher.DuringTransition());
            session.Send(new ClientInitRequest());
            return session;
        }

        /// <summary>Shows the screen through the switcher and returns its script once it is shown.</summary>
        public static T ShowScreen<T>(SceneSwitcher.GameplayScreen screen) where T : MonoBehaviour
        {
            GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
            GameMaster.Switcher.ShowScreen(screen);
            GameSession.WaitFor("the screen " + screen, () => GameMaster.Switcher.CurrentScreen == screen && !GameMaster.Switcher.DuringTransition());
            return Object.FindObjectsOfType<T>().First(s => s.gameObject.activeInHierarchy);
        }

        /// <summary>Opens the popup through the popup manager and returns its script once it is shown.</summary>
        public static T ShowPopup<T>(PopupType type, object parameter = null) where T : GenericPopupBehaviour
        {
            PopupManager.Instance.ShowPopup(type, parameter);
            GameSession.WaitFor("the popup " + type, () => PopupManager.Instance.IsPopupVisible(type) && Object.FindObjectsOfType<T>().Any(p => p.gameObject.activeInHierarchy));
            return Object.FindObjectsOfType<T>().First(p => p.gameObject.activeInHierarchy);
        }

        /// <summary>The hero's guild as the game's guild list holds it (the list class is the game's own, internal).</summary>
        public static Questland.Guild MyGuild()
        {
            var guildsType = typeof(GameMaster).Assembly.GetType("Questland.Guilds", true);
            var guilds = typeof(Di).GetMethod("Resolve").MakeGenericMethod(guildsType).Invoke(null, null);
            return (Questland.Guild)guildsType.GetMethod("GetMyGuild").Invoke(guilds, null);
        }

        /// <summary>
        /// The text of the alert shown last. The alerts are spawned under the alert manager from its
        /// prefab, which the boot scene holds as a blank inactive one, so they are looked up there.
        /// </summary>
        public static string LastAlert()
        {
            var alerts = Field<Transform>(AlertManager.Instance, "_spawnPoint").GetComponentsInChildren<QLAlertBehaviour>(true);
            return alerts.Length == 0 ? null : Field<TMPro.TextMeshProUGUI>(alerts.Last(), "_alertLabel").text;
        }

        /// <summary>A serialized field of a screen's script, as the layout would wire it.</summary>
        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>The hero whose avatar a row shows: the avatar that the game made where the row's avatar config puts it.</summary>
        public static int AvatarOf(Component row)
        {
            return Field<int>(row.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true), "_heroID");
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
