using System;
using System.Reflection;
using Network.Tests;
using Questland;
using UnityEngine;

namespace Events.Tests
{
    /// <summary>
    /// The game joined to the stand-in server answering from Events/data, its world filled by the
    /// game's own client/init request; screens opened through the switcher from blank prefabs.
    /// </summary>
    internal static class EventsWorld
    {
        public static GameSession Start(string dataFolder = "Events/data")
        {
            var session = new GameSession(dataFolder);
            // An alert an earlier test left open is closed, as a new session has none.
            PopupManager.Instance.CloseAllPopups();
            // The boot scene's tweens manager (a scene of another test may have replaced and
            // destroyed the serving one): the switcher's fades play through it.
            var tweens = typeof(GameMaster).Assembly.GetType("Tornelia.Stone.TweensManager", true);
            if (tweens.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
                new GameObject("TweensManager").AddComponent(tweens);
            // The boot scene's support desk object: the switcher refreshes it on every screen change.
            if (QLHelpshiftBehaviour.Instance == null)
                new GameObject("QLHelpshiftBehaviour").AddComponent<QLHelpshiftBehaviour>();
            // The game's data tree (a test of the tree alone may have pointed the shared root elsewhere).
            DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
            // Popups and alerts an earlier test left open or queued are cleared, as a reload clears them.
            PopupManager.Instance.Clear(true, true);
            session.Send(new ClientInitRequest());
            // The loading screen's part: the asset list that the static data names is fetched and
            // the assets kept at hand are preloaded (the event milestones' blank template).
            GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
            var listed = false;
            GameMaster.Resources.DownloadAssetsList(ok => listed = true, Tornelia.Stone.Utils.Settings.Instance.NewAssetsCRC.Get());
            GameSession.RunUntil(() => listed, 5);
            InitialAssetsPreloader.PreloadAssets();
            GameSession.WaitFor("the preloaded assets", () => InitialAssetsPreloader.AreAllAssetsPreloaded);
            return session;
        }

        /// <summary>Shows the screen through the switcher and returns the live panel.</summary>
        public static T Show<T>(SceneSwitcher.GameplayScreen screen) where T : Component
        {
            // A switch an earlier test left unfinished is aborted the way a reload aborts it.
            if (!GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition(), 3))
                GameMaster.Switcher.CancelScreenChange();
            if (GameMaster.Switcher.CurrentScreen == screen)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
                GameSession.WaitFor("the empty screen", () => !GameMaster.Switcher.DuringTransition());
            }
            GameMaster.Switcher.ShowScreen(screen);
            T live = null;
            GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition()
                && (live = Find<T>()) != null && live.gameObject.activeInHierarchy, 30);
            if (live == null)
                throw new InvalidOperationException("screen " + screen + " not shown; current " + GameMaster.Switcher.CurrentScreen
                    + ", in transition " + GameMaster.Switcher.DuringTransition() + ", switching enabled "
                    + GameMaster.Switcher.IsSceneSwitchingEnabled() + ", reloading " + NetworkManager.IsReloading);
            return live;
        }

        /// <summary>Shows the popup through the popup manager and returns it.</summary>
        public static T ShowPopup<T>(PopupType type, object parameter = null) where T : Component
        {
            PopupManager.Instance.ShowPopup(type, parameter);
            T live = null;
            GameSession.WaitFor("the popup " + type, () => (live = Find<T>()) != null);
            return live;
        }

        public static T Find<T>() where T : Component
        {
            foreach (var c in UnityEngine.Object.FindObjectsOfType<T>())
                if (c.gameObject.activeInHierarchy) return c;
            return null;
        }

        public static object Get(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var info = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null) return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
