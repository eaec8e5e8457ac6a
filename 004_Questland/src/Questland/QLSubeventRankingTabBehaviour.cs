/*
 * Shows the ranking summary of one sub-event: the top player's name, avatar and guild banner, plus
 * an icon for the main ranking reward. SetSubEvent stores the sub-event and fills in every part.
 * The avatar, the hero profile and the guild each arrive through callbacks, which check that the
 * component still exists before touching the UI. NewEventTopPlayers game events refresh only the
 * name and the avatar. Clicks either open the full ranking popup after a rankings request, or open
 * the top player's profile.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using Tornelia.Stone.Extensions;
using UnityEngine.UI;

namespace Questland
{
    public class QLSubeventRankingTabBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasWrapper;
        [SerializeField] 
        private TextMeshProUGUI _heroName;
        [SerializeField]
        private RawImage _avatar;
        [SerializeField]
        private Transform _bannerParent;
        [SerializeField]
        private RectTransform _rankingMainReward;
        [SerializeField] 
        private int _itemIconSize = 75;
        
        private Guilds _guilds;
        
        private QLGuildBannerAvatarBehaviour _bannerSmall;
        private Texture _defaultAvatar;

        private SubEvent _subEvent;
        private QLItemIcon _rankingItemIcon;
        

        public void SetSubEvent(SubEvent sub)
        {
            _subEvent = sub;
            
            // The banner is fetched only when the GuildBanners flag is on, a parent exists to hold
            // it and the top player id is not 0. The profile lookup hands its result to
            // SetupGuildBanner through a callback.
            if (GameMaster.Flags.GuildBanners && _bannerParent != null && _subEvent != null && _subEvent.TopRankingPlayerId != 0)
            {
                // The guilds service is resolved here, ahead of SetupGuildBanner, which uses it.
                Di.TryResolve(ref _guilds);
                GameMaster.World.HeroProfiles.Get(_subEvent.TopRankingPlayerId, SetupGuildBanner);
            }

            SetupHeroName();
            SetupAvatar();
            SetupMainRewardIcon();
        }

        protected override void Awake()
        {
            // The texture assigned in the scene is kept as the fallback shown when there is no top
            // player.
            _defaultAvatar = _avatar.mainTexture;
            
            ListenToEvents(new[]
            {
                GameEventType.NewEventTopPlayers
            });
            
            base.Awake();
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            var type = gameEvent.Type;

            switch (type)
            {
                case GameEventType.NewEventTopPlayers:

                    // Unity's overloaded null check also catches a destroyed component. In that
                    // case the base handler is skipped as well.
                    if (this == null || this.Destroyed())
                    {
                        return;
                    }

                    // Only the name and the avatar are refreshed here, so the banner and the
                    // reward icon keep their current state.
                    SetupHeroName();
                    SetupAvatar();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// The sub-event panel calls this with true only when the sub-event has ranking rewards.
        /// </summary>
        public void SetState(bool active) 
        {
            if (active)
            {
                _canvasWrapper.Enable();
            }
            else
            {
                _canvasWrapper.Disable();
            }
        }

        private void SetupHeroName()
        {
            if (_subEvent == null || string.IsNullOrEmpty(_subEvent.TopRankingPlayerName))
            {
                _heroName.text = string.Empty;
                return;
            }
            
            // The shown text combines the player name with the guild shortcut through
            // Guild.FormatNameWithShortcut. When there is no sub-event or no name, the label is
            // cleared instead.
            _heroName.text = Guild.FormatNameWithShortcut(_heroName,
                _subEvent.TopRankingPlayerName, _subEvent.TopRankingPlayerGuildShortcut, "FDC261");
        }

        private void SetupAvatar()
        {
            // Ids of 0 or below fall back to the default texture. Otherwise the avatar is
            // downloaded, and the current texture stays until OnAvatarDownloaded runs.
            if (_subEvent == null || _subEvent.TopRankingPlayerId <= 0)
            {
                _avatar.texture = _defaultAvatar;
                return;
            }
            
            HeroAvatarGetter.GetAvatar(_subEvent.TopRankingPlayerId, OnAvatarDownloaded, this);
        }

        private void OnAvatarDownloaded(Texture2D obj)
        {
            // The download can finish after the component or its image has been destroyed, so each
            // of these is checked before the texture is set.
            if (this == null || this.Destroyed() || transform == null || gameObject == null || _avatar == null)
            {
                return;
            }
            _avatar.texture = obj;
        }
        
        private void SetupGuildBanner(HeroProfile profile)
        {
            if (_bannerParent == null)
            {
                return;
            }

            if (profile == null)
            {
                return;
            }
            
            // With a guild id of 0, no banner is created or changed.
            if (profile.GuildID == 0)
            {
                return;
            }
            
            // The banner is created once and reused by later calls.
            if (_bannerSmall == null)
            {
                _bannerSmall = ResourceLoader.CreateBannerAvatar(_bannerParent);
            }

            // The banner stays hidden while the guild data loads. It is shown only when the guild
            // arrives and this component still exists.
            _bannerSmall.gameObject.Deactivate();
            _guilds.GetGuild(profile.GuildID, guild =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }

                if (guild == null)
                {
                    Log.Message(MessageType.Warning, "Can't create guild banner: " + profile.GuildID);
                    return;
                }
                _bannerSmall.Setup(guild);
                _bannerSmall.gameObject.Activate();
                
            });
        }

        public virtual void OnClickRankingButtons()
        {
            if (_subEvent == null)
            {
                return;
            }

            // Input in the Loading group is blocked for the length of the request. It is released
            // first thing in the response callback, before any early return.
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new EventsGetRankingsRequest(), (request) =>
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                // Checked again because the sub-event can be cleared while the request is pending.
                if (_subEvent == null)
                {
                    return;
                }
                
                // The ranking is read from world state once the response arrives. A missing or
                // empty list shows an alert instead of the popup.
                EventRanking rankings = GameMaster.World.EventNew.Ranking.GetRanking(_subEvent.Type);
                if (rankings == null || rankings.RankingPositions == null || rankings.RankingPositions.Count <= 0)
                {
                    AlertManager.Instance.ShowAlert("I_ALERT_NO_PLAYER_IN_EVENT_RANKING");
                    return;
                }
                PopupManager.Instance.ShowPopup(PopupType.EventRankingNew, new QLNewEventRankingPopupBehaviour.Config() { SubEvent = _subEvent }, null, null);
            });
        }

        private void SetupMainRewardIcon()
        {
            // The icon is created before the data checks, so that missing data can deactivate the
            // existing icon.
            QLItemIcon icon = GetIcon();
            if (icon == null)
            {
                return;
            }
            
            if (_subEvent == null)
            {
                icon.gameObject.Deactivate();
                return;
            }

            Reward mainReward = _subEvent.GetRankingMainReward();
            if (mainReward == null)
            {
                icon.gameObject.Deactivate();
                return;
            }
            
            // Reward kinds are tried in order: an item, then premium currency, then gold. The
            // first one found is shown.
            GearItem itemToShow = GetItemIfAvailable(mainReward);
            if (itemToShow == null)
            {
                itemToShow = GetPremiumItemIfAvailable(mainReward);
            }
            if (itemToShow == null)
            {
                itemToShow = GetGoldItemIfAvailable(mainReward);
            }
            if (itemToShow == null)
            {
                icon.gameObject.Deactivate();
                return;
            }

            // Level, boost and enhancement markers are hidden, and selecting the icon opens the
            // item's popup.
            icon.Set(new QLItemIcon.Config
            {
                Item = itemToShow, 
                IconSize = _itemIconSize,
                ShowBoost = false, 
                ShowEnhance = false,
                ShowLevel = false,
                OnItemSelected = (long l) => itemToShow.ShowPopup()
            });
        }

        /// <summary>
        /// Wraps a premium reward as a gems item so it can use the same icon. A missing premium
        /// reward, or an amount of 0 or less, yields null.
        /// </summary>
        private GearItem GetPremiumItemIfAvailable(Reward mainReward)
        {
            if (!mainReward.HasReward(Reward.RewardType.Premium))
            {
                return null;
            }

            int gems = mainReward.PremiumReward;
            if (gems <= 0)
            {
                return null;
            }

            return GearItem.CreateGemsItem(gems);
        }
        
        /// <summary>
        /// Gold works the same way: no gold reward, or an amount of 0 or less, yields null.
        /// </summary>
        private GearItem GetGoldItemIfAvailable(Reward mainReward)
        {
            if (!mainReward.HasReward(Reward.RewardType.Gold))
            {
                return null;
            }

            int gold = mainReward.GoldReward;
            if (gold <= 0)
            {
                return null;
            }

            return GearItem.CreateGoldItem(gold);
        }

        /// <summary>
        /// Orbs win over everything else. The highest-quality orb is returned if there is one;
        /// otherwise the highest-quality item of any kind is returned. Strict &lt; keeps the first
        /// item when qualities are equal. Example: A=2, orb B=1 and orb C=3 return C; with no orbs,
        /// A=2 and D=2 return A. An empty list yields null.
        /// </summary>
        private GearItem GetItemIfAvailable(Reward mainReward)
        {
            if (!mainReward.HasReward(Reward.RewardType.Items))
            {
                return null;
            }

            GearItem preview = null;

            List<GearItem> itemsInReward = mainReward.AllItems();
            if (itemsInReward == null)
            {
                return null;
            }

            for (int i = 0, count = itemsInReward.Count; i < count; i++)
            {
                GearItem item = itemsInReward[i];
                if (item.IsOrb)
                {
                    if (preview == null || preview.Quality < item.Quality)
                    {
                        preview = item;
                    }
                }
            }

            if (preview != null)
            {
                return preview;
            }
            
            for (int i = 0, count = itemsInReward.Count; i < count; i++)
            {
                GearItem item = itemsInReward[i];

                if (preview == null || preview.Quality < item.Quality)
                {
                    preview = item;
                }
            }

            return preview;
        }

        /// <summary>
        /// Creates the icon under the main reward holder on first use and caches it. When creation
        /// yields null, nothing is cached and the next call tries again.
        /// </summary>
        private QLItemIcon GetIcon()
        {
            if (_rankingItemIcon != null)
            {
                return _rankingItemIcon;
            }

            QLItemIcon icon = ResourceLoader.CreateIcon(_rankingMainReward);
            if (icon == null)
            {
                Log.Message(MessageType.Error, "Created icon doesn't contain QLItemIcon script in it");
                return null;
            }

            _rankingItemIcon = icon;
            
            return _rankingItemIcon;
        }

        public void OnClickHeroAvatar()
        {
            // Nothing happens without a sub-event or when the top player id is 0.
            if (_subEvent == null || _subEvent.TopRankingPlayerId == 0)
            {
                return;
            }
            
            GameMaster.World.HeroProfiles.Show(_subEvent.TopRankingPlayerId);
        }
    }
}
