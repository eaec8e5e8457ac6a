/*
 * Reloads the signed-in user's state. It drops queued HTTP requests and all timers, then sends a
 * client init request. Only when that request succeeds does it run the login follow-ups (social
 * check, token renewal, the optional hero-body rebuild, analytics and achievements). It then
 * schedules the caller's callback three frames later, so on failure the callback never runs.
 */
using Tornelia.Stone.FlowProfiler;
using Tornelia.Stone.Network;
using UnityEngine;
using System;

namespace Questland
{
    public static class HeroLoader
    {
        public static void LoadUser(Action onSuccess = null, bool recreateBody = true)
        {
            HTTPProtocol.ClearDelayedRequests();
            
            Timer.RemoveAllTimers();

            GameMaster.Network.SendRequest(new ClientInitRequest(), request =>
            {
                if (request.IsSucces() == false) return;

                var profiler = Flows.GetStartupProfiler();
                profiler.SetMilestone("hero login - received");

                SocialLogin.Check();

                GameplaySettings.SaveEquippedSeenItems();
                
                NotificationManager.StartupTokenRenew();

                if (recreateBody)
                {
                    HeroBodiesManager.MainHeroBody.Recreate = true;
                    HeroBodiesManager.MainHeroBody.ForceUpdate = true;

                    HeroBodiesManager.Instance.EnableHeroBody();
                }
                
                if (onSuccess != null)
                {
                    // The callback runs through a job three frames from now, not inline, so it
                    // fires after the body recreate and every call below has already been issued.
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(3, () =>
                    {
                        onSuccess();
                    }));
                }

                QLFirebaseAnalytics.Instance.SetUserId();
                QLAchievements.Instance.OnPlayerLoggedIn();

                AppleWatchConnector.UserLoaded();
                profiler.SetMilestone("hero login - finished");
            });
        }
    }
}
