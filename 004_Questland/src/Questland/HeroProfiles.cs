using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using UnityEngine;
using UnityEngine.Assertions;

namespace Questland
{
    public class HeroProfiles : DictionaryMultiDataContainer<HeroProfile, HeroData>
    {
        #region Requests
        /// <summary>
        /// Callbacks waiting on a profile load, keyed by hero ID; a key exists only while a load is
        /// in flight.
        /// </summary>
        private readonly Dictionary<long, List<Action<HeroProfile>>> _profileRequests = new Dictionary<long, List<Action<HeroProfile>>>();
        #endregion

        /// <summary>
        /// The local hero's rank is refreshed at most once per 60 seconds, unless a partial profile
        /// is accepted.
        /// </summary>
        private const double MIN_GLOBAL_POSITION_REFRESH_TIME = 60D;


        protected override long DataKey(HeroData data)
        {
            return data.Id;
        }

        protected override bool AreSame(HeroData a, HeroData b)
        {
            return a.Id == b.Id;
        }

        protected override HeroProfile Create(HeroData data)
        {
            return DataObject<HeroData>.Create<HeroProfile>(data);
        }

        /// <summary>
        /// Get remembered profile.
        /// Keep in mind, that you should retrive before calling this method
        /// If you are not sure the player is remembered, use Get() instead.
        /// Or you can also just use this method and notice if the return value is null or not
        /// </summary>
        /// <param name="heroID">ID the player</param>
        /// <returns>The profile or null if not remembered</returns>
        public HeroProfile GetProfile(long heroID)
        {
            // The local hero's profile is always returned, even if it is not in the container.
            if (heroID == GameMaster.Hero.ID) return GameMaster.Hero.Profile;

            DictObjects.TryGetValue(heroID, out HeroProfile profile);

            return profile;
        }

        /// <summary>Shows the hero's profile popup; onReady runs when the popup closes.</summary>
        public void Show(long heroID, bool fightsLeftTimer = false, Action fightButtonAction = null, Action buckButtonAction = null, Action onReady = null)
        {
            var config = new QLHeroProfilePopupBehaviour.Config
            {
                HeroID = heroID,
                ShowFightsWithTimer = fightsLeftTimer,
                FightButtonAction = fightButtonAction,
            };
            PopupManager.Instance.ShowPopup(PopupType.HeroProfile, config, onClosed: onReady);
        }

        private bool AddRequest(long heroID, Action<HeroProfile> action)
        {
            // Returns true when a load for this hero is already pending, so the caller only queues
            // its callback.
            bool hasOngoingRequest = true;
            if (!_profileRequests.TryGetValue(heroID, out List<Action<HeroProfile>> requests))
            {
                requests = new List<Action<HeroProfile>>();
                _profileRequests[heroID] = requests;
                hasOngoingRequest = false;
            }

            requests.Add(action);

            return hasOngoingRequest;
        }

        private void FinishRequest(long heroID, HeroProfile profile)
        {
            _profileRequests.TryGetValue(heroID, out List<Action<HeroProfile>> requests);
            // The entry is removed before the callbacks run, so a callback that calls Get again
            // starts a new request.
            _profileRequests.Remove(heroID);
            if (requests == null)  return;

            for (int i = 0; i < requests.Count; i++)
            {
                requests[i]?.Invoke(profile);
            }
        }
        
        /// <summary>
        /// Gets a profile for a hero, loading it from the server if not cached.
        /// The callback can be called with a null profile, if the hero profile could
        /// not be loaded from the server.
        /// </summary>
        /// <param name="heroID">ID's of the hero to load.</param>
        /// <param name="onFinish">Callback when the profile is loaded.</param>
        /// <param name="acceptPartial">
        /// If this is true, this function can early complete with a partial hero profile.
        /// Such a profile contains no hero characteristics, so it cannot be used for loading
        /// and displaying a hero body.
        /// Switch this to true only in contexts where such a profile is OK, such as
        /// the Guild member list - while doing so in the battle code (for example) would
        /// break the game for loading bodies of foreign players.
        /// </param>
        public void Get(long heroID, Action<HeroProfile> onFinish, bool acceptPartial = false)
        {
            // A second Get for the same hero joins the pending request; acceptPartial of that
            // later call is ignored.
            if (AddRequest(heroID, onFinish)) return;
         
            if (heroID == GameMaster.Hero.ID)
            {
                if (acceptPartial== false &&
                    Math.Abs(Timer.Timestamp() - GameMaster.Hero.Data.LastGlobalRankPositionRefresh) >= MIN_GLOBAL_POSITION_REFRESH_TIME)
                {
                    GameMaster.Network.SendRequest(new UserGetMyHeroPowerRankRequest(), request =>
                    {
                        // The rank request's result is not checked; callbacks get the profile even
                        // on failure.
                        FinishRequest(heroID, GameMaster.Hero.Profile);
                    });
                }
                else
                {
                    FinishRequest(heroID, GameMaster.Hero.Profile);
                }
            }
            else
            {
                var profile = GetProfile(heroID);
            
                // A cached partial profile satisfies the call only when the caller accepts partial
                // data, and then it is returned even if stale.
                if (profile != null && profile.IsPartialProfile && acceptPartial == true)
                {
                    FinishRequest(heroID, profile);
                    return;
                }
                
                if (profile == null || profile.ShouldRedownload())
                {
                    // Without a device token no request is sent and every waiting callback gets
                    // null.
                    if (GameplaySettings.DeviceToken.Exists() == false)
                    {
                        Log.Message(MessageType.Warning, "cannot get profile, token is empty");
                        FinishRequest(heroID, null);
                        return;
                    }

                    var request = new UserGetProfileRequest(heroID);

                    GameMaster.Network.SendRequest(request, delegate
                    {
                        // Reads the container after the response, giving null if the server
                        // returned no profile.
                        FinishRequest(heroID, GetProfile(heroID));
                    });
                }
                else
                {
                    FinishRequest(heroID, profile);
                }
            }
        }
    }
}
