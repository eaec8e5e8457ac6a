using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class GuildMasterTests
    {
        /// <summary>
        /// Borin's guild's master, Aska, has not been active (inactivemaster/guild/getguild.json): on
        /// the guild screen's manage part, the change-master info tells how she may be replaced and a
        /// second tap hides it; the change-master button asks the server to dismiss her.
        /// </summary>
        [Fact]
        public void AMemberReadsTheChangeMasterInfo_AndAsksToDismissAnInactiveMaster()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member + "/inactivemaster"))
            {
                var thrown = new List<string>();
                Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
                Application.logMessageReceived += log;
                session.Send(new GuildGetGuildRequest(12));
                var choice = GuildWorld.ShowScreen<QLGuildChoicePanelBehaviour>(SceneSwitcher.GameplayScreen.GuildChoice);
                // the screen's guild list (and the members' avatars, when not fetched before) come first
                GameSession.WaitFor("the guild list's answers", () => session.Server.Requests.Any(r => r.Path == "guild/searchguild/")
                    && !GameMaster.Network.IsRequestInProgress() && GameMaster.Network.RequestsToSendCount() == 0);
                EngineLoop.RunFrame();
                var manage = GuildWorld.Field<QLManageGuild>(choice, "_manageGuild");
                var changeMaster = GuildWorld.Field<GameObject>(manage, "_buttonChangeGuildMaster");
                Assert.True(changeMaster.activeInHierarchy);

                var info = changeMaster.transform.Find("Button").GetComponent<UnityEngine.UI.Button>();
                info.onClick.Invoke();
                var widget = manage.GetComponentInChildren<GuildChangeMasterWidget>();
                var fade = GuildWorld.Field<CanvasGroup>(widget, "_canvasGroup");
                GameSession.WaitFor("the change-master info shown", () => fade.alpha == 1f);
                Assert.Equal("I_GUILD_DISMISS_POPUP", GuildWorld.Field<TMPro.TextMeshProUGUI>(widget, "_information").text);
                info.onClick.Invoke();
                GameSession.WaitFor("the change-master info hidden", () => fade.alpha == 0f);

                changeMaster.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                GameSession.WaitFor("the guild/dissmissowner/ request", () => session.Server.Requests.Any(r => r.Path == "guild/dissmissowner/"));
                GameSession.WaitFor("the dismissal's answer", () => !GameMaster.Network.IsRequestInProgress());
                Application.logMessageReceived -= log;
                Assert.Empty(thrown);
            }
        }
    }
}
