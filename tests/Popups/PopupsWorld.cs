using System;
using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using UnityEngine;

namespace Popups.Tests
{
    /// <summary>
    /// The game joined to the stand-in server answering from Popups/data, its world filled by the
    /// game's own client/init; popups come from the start program's placeholders, where the popup
    /// manager's map names them.
    /// </summary>
    internal static class PopupsWorld
    {
        public static GameSession Start(string data = "Popups/data")
        {
            var session = new GameSession(data);
            var tweens = typeof(GameMaster).Assembly.GetType("Tornelia.Stone.TweensManager", true);
            if (tweens.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
                new GameObject("TweensManager").AddComponent(tweens);
            DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
            // The boot scene lives on from the test before: its popups are closed first.
            PopupManager.Instance.CleanQueuedPopups();
            PopupManager.Instance.CloseAllPopups();
            GameSession.RunUntil(() => !PopupManager.Instance.IsAnyPopupOpened(), 3);
            // and the screen of the test before is left for an empty one.
            GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
            if (GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty))
                GameSession.WaitFor("the empty screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty && !GameMaster.Switcher.DuringTransition());
            session.Send(new ClientInitRequest());
            return session;
        }

        /// <summary>Runs frames until the popup of that type is shown, and returns its script.</summary>
        public static T Shown<T>(PopupType type) where T : GenericPopupBehaviour
        {
            GameSession.WaitFor("the popup " + type, () => PopupManager.Instance.IsPopupVisible(type));
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(p => p.PopupType == type && p.gameObject.activeInHierarchy);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)Field(target, field).GetValue(target);
        }

        private static FieldInfo Field(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var info = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null) return info;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static string Text(object target, string field)
        {
            return Get<TMPro.TMP_Text>(target, field).text;
        }
    }
}
