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
            // The boot scene's tutorial manager (its highlighter and dialogue blank).
            if (QLTutorialManager.Instance == null)
            {
                var tutorials = Prefabs.Create(typeof(QLTutorialManager));
                // The highlighter and the dialogue fade in and out through their canvas groups.
                foreach (var field in new[] { "_widgetHighlighter", "_npcDialog" })
                    ((Component)Get(tutorials.GetComponent<QLTutorialManager>(), field)).gameObject.AddComponent<CanvasGroup>();
                tutorials.SetActive(true);
            }
            // The badge that screens put on their tabs and buttons.
            Prefabs.Register("UUI/Badges/QLBadgeNew", typeof(QLBadge));
            // The button that every button loader spawns inside itself.
            Prefabs.Register("UUI/QLButton", typeof(QLButton));
            // The game's data tree (a test of the tree alone may have pointed the shared root elsewhere).
            DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
            // Popups and alerts an earlier test left open or queued are cleared, as a reload clears them.
            PopupManager.Instance.Clear(true, true);
            session.Send(new ClientInitRequest());
            // The loading screen's part: the asset list that the static data names is fetched and
            // the assets kept at hand are preloaded (the event milestones' blank template).
            Prefabs.Register("UUI/UUIMilestoneTemplateNew", typeof(EventMilestoneBehaviour));
            GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
            var listed = false;
            GameMaster.Resources.DownloadAssetsList(ok => listed = true, Tornelia.Stone.Utils.Settings.Instance.NewAssetsCRC.Get());
            GameSession.RunUntil(() => listed, 5);
            InitialAssetsPreloader.PreloadAssets();
            GameSession.RunUntil(() => InitialAssetsPreloader.AreAllAssetsPreloaded, 3);
            return session;
        }

        /// <summary>
        /// Registers the screen's blank panel, lets the prepare action complete it as its layout
        /// would, shows the screen through the switcher and returns the live panel.
        /// </summary>
        public static T Show<T>(SceneSwitcher.GameplayScreen screen, Action<T> prepare = null) where T : Component
        {
            var prefab = Prefabs.Register("UUI/Panels/UUI" + screen + "Panel", typeof(T));
            prepare?.Invoke(prefab.GetComponent<T>());
            // A switch an earlier test left unfinished is aborted the way a reload aborts it.
            if (!GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition(), 3))
                GameMaster.Switcher.CancelScreenChange();
            if (GameMaster.Switcher.CurrentScreen == screen)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
                GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition(), 3);
            }
            GameMaster.Switcher.ShowScreen(screen);
            T live = null;
            GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition()
                && (live = Find<T>()) != null && live.gameObject.activeInHierarchy, 5);
            if (live == null)
                throw new InvalidOperationException("screen " + screen + " not shown; current " + GameMaster.Switcher.CurrentScreen
                    + ", in transition " + GameMaster.Switcher.DuringTransition() + ", switching enabled "
                    + GameMaster.Switcher.IsSceneSwitchingEnabled() + ", reloading " + NetworkManager.IsReloading);
            return live;
        }

        /// <summary>
        /// Registers the popup's blank prefab where the popup manager looks for it (its local
        /// popups and the popups' graphics), shows it through the manager and returns it.
        /// </summary>
        public static T ShowPopup<T>(PopupType type, string assetName, object parameter = null) where T : Component
        {
            RegisterPopup<T>(assetName);
            PopupManager.Instance.ShowPopup(type, parameter);
            T live = null;
            GameSession.RunUntil(() => (live = Find<T>()) != null, 3);
            return live;
        }

        /// <summary>
        /// The dialogue's blank character, and the NPC's blank picture as its bundle holds it: a
        /// child "npc" holding the NPC's script, drawn as an image (no skeleton animation or mesh
        /// of its own), its text writer on a text.
        /// </summary>
        public static void RegisterNpc(NPCType type)
        {
            Prefabs.Register("UUI/NPC", typeof(NpcCharacter));
            var picture = Prefabs.Register("UUI/NPC/" + type, typeof(RectTransform));
            var npc = Prefabs.Create(typeof(QLNPCBehaviour));
            npc.name = "npc";
            npc.transform.SetParent(picture.transform, false);
            var behaviour = npc.GetComponent<QLNPCBehaviour>();
            Set(behaviour, "_skeletonAnimation", null);
            Set(behaviour, "_npcRenderer", null);
            ((Component)Get(behaviour, "_writerEffect")).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        }

        /// <summary>The popup's blank prefab where the popup manager looks for it.</summary>
        public static void RegisterPopup<T>(string assetName, Action<T> prepare = null) where T : Component
        {
            foreach (var path in new[] { "Prefabs/UUI/Popups/" + assetName, "MixedGraphics/gui_popup_" + assetName.ToLower() + "/" + assetName })
            {
                var prefab = Prefabs.Register(path, typeof(T));
                prepare?.Invoke(prefab.GetComponent<T>());
            }
        }

        public static T Find<T>() where T : Component
        {
            foreach (var c in UnityEngine.Object.FindObjectsOfType<T>())
                if (c.gameObject.activeInHierarchy) return c;
            return null;
        }

        public static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var info = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null) { info.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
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
