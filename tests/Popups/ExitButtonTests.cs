using System.Collections.Generic;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    public class ExitButtonTests
    {
        /// <summary>
        /// The orb upgrade popup of the worn helm's orb (9020) spawns its exit button, whose tap closes
        /// it; while an upgrade runs (its buttons hidden until the upgrade's animation ends) the exit
        /// button leaves it open.
        /// </summary>
        [Fact]
        public void APopupsExitButtonClosesIt_ButNotWhileItBlocksQuitting()
        {
            using (PopupsWorld.Start())
            {
                var thrown = new List<string>();
                Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
                Application.logMessageReceived += log;

                var upgrade = OrbUpgrade();
                Exit(upgrade).onClick.Invoke();
                GameSession.WaitFor("the orb upgrade to close", () => !PopupManager.Instance.IsPopupVisible(PopupType.GlyphTransmutation));

                upgrade = OrbUpgrade();
                upgrade.UpgradeNormal();
                Exit(upgrade).onClick.Invoke();
                GameSession.RunUntil(() => false, 0.3);
                Assert.True(PopupManager.Instance.IsPopupVisible(PopupType.GlyphTransmutation));

                Application.logMessageReceived -= log;
                Assert.Empty(thrown);
                PopupManager.Instance.CloseAllPopups();
            }
        }

        private static QLGlyphUpgradePopupBehaviour OrbUpgrade()
        {
            PopupManager.Instance.ShowPopup(PopupType.GlyphTransmutation, new Dictionary<string, object> { { "glyphID", 9020L } });
            var popup = PopupsWorld.Shown<QLGlyphUpgradePopupBehaviour>(PopupType.GlyphTransmutation);
            Assert.NotNull(popup);
            return popup;
        }

        /// <summary>The exit button the popup spawned in its place for it.</summary>
        private static UnityEngine.UI.Button Exit(GenericPopupBehaviour popup)
        {
            var button = PopupsWorld.Get<GameObject>(popup, "_exitButtonParent").GetComponentInChildren<UnityEngine.UI.Button>();
            Assert.NotNull(button);
            return button;
        }
    }
}
