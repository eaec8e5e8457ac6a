/*
 * Exchanges JSON messages with an Apple Watch companion. Initialize creates a GameObject hosting
 * this component, except in production. Incoming text arrives at RecievedWatchMessage and is
 * parsed into a dictionary. Its keys select one action: send initial data, refresh journeys or
 * request the bank. Initial data can be sent only after UserLoaded has set the static loaded flag.
 * It carries a device token, a subscription bit, the hero id and a worker URL, and it is skipped
 * while the token or hero id is missing. All outgoing text goes through SendWatchMessage, which
 * skips empty content.
 */
using UnityEngine;
using System.Collections.Generic;
using Tornelia.Stone.Utils;
using Tornelia.Stone;

namespace Questland
{
    public class AppleWatchConnector : MonoBehaviour
    {
        /// <summary>
        /// Static, so it survives across component instances; it is set by UserLoaded and never
        /// cleared here.
        /// </summary>
        private static bool _userDataLoaded = false;

        public static void Initialize()
		{
            if (GameplaySettings.IsProd())
            {
                return;
            }

            GameObject watchObj = new GameObject("AppleWatchConnector");
            watchObj.AddComponent<AppleWatchConnector>();
        }

        void Start()
        {
            return;
        }

		public static void SendWatchMessage(string content)
		{
            // Null or empty content, such as a null init payload, is logged and not sent.
            if (string.IsNullOrEmpty(content))
            {
                GLog.Info("APPLE WATCH > empty command, skipping");
                return;
            }

            GLog.Info("APPLE WATCH > sending message: ", content);
        }

        public void RecievedWatchMessage(string content)
        {
            GLog.Info("APPLE WATCH > recieved message: ", content);

            Dictionary<string, object> parsedCommand = JsonHelper.Deserialize<Dictionary<string, object>>(content);
            // Text that does not parse into a dictionary is ignored.
            if (parsedCommand == null)
                return;

            // Only the first matching branch runs. A gamedata_requested message that arrives
            // before the user has loaded falls through to the later keys, so a message carrying
            // both gamedata_requested and journey_refresh triggers a journey refresh instead.
            if (parsedCommand.ContainsKey("gamedata_requested") && _userDataLoaded)
            {
                SendInitData();
            }
            else if (parsedCommand.ContainsKey("journey_refresh"))
            {
                // The flag is set before the refresh starts, so it is already in place while
                // RefreshJourneys runs.
                QLJourneyPanelBehaviour.IgnoreNextWatchRefresh = true;
                QLJourneyPanelBehaviour.RefreshJourneys();
            }
            else if (parsedCommand.ContainsKey("bank_collect"))
            {
                GameMaster.Network.SendRequest(new BankGetRequest());
            }
        }

		public static void UserLoaded()
		{
            _userDataLoaded = true;
			SendInitData();
		}

        public static void SendInitData()
        {
            string initData = GenerateInitData();
            if (initData == null)
                return;

			SendWatchMessage(initData);
		}

        public static void SendJourneyRefresh()
        {
                Dictionary<string, object> data = new Dictionary<string, object> { { "journey_refresh", true } };
                SendWatchMessage(JsonHelper.Serialize(data));
        }

        private static string GenerateInitData()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // Returns null while either value is missing, and SendInitData then sends nothing.
            if (!GameplaySettings.DeviceToken.Exists() || GameMaster.Hero.ID == default)
                return null;

            data["token"] = GameplaySettings.DeviceToken.Get();
            // Subscription state is sent as an integer, 1 for an active Basic subscription and 0
            // otherwise.
            data["ars_1"] = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic) ? 1 : 0;
            data["hero_id"] = GameMaster.Hero.ID;
            data["url"] = NetworkSettings.GetWorkerURL();

            return JsonHelper.Serialize(data);
        }
    }
}
