/*
 * Drives the boss challenge panel, a two-page snap scroll holding a boss preview and a damage
 * leaderboard. On enable it wires the grid and scroll callbacks, asks the server for fresh boss
 * info, fills hero stats, rewards and ranking, and loads the boss model. One frame later it snaps
 * to the default page. Game events, the snap scroll's drag end and Update keep these parts
 * current; Update also counts down toward the next maintenance change and re-requests boss info
 * when a countdown runs out. OnDisable removes the callbacks, tweens and jobs tied to this panel.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using SRF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBossChallengePanelBehaviour : GenericPanel
    {
        /// <summary>
        /// The numeric values double as snap indexes and as indexes into _menuButtons, so the enum
        /// order must match the page order in the scroll.
        /// </summary>
        public enum Pages
        {
            BossPreview,
            DamageLeaderboard
        }

        [Header("References / main")]
        [SerializeField] private TextMeshProUGUI _titleLabel;
        [SerializeField] private TextMeshProUGUI _bossNameLabel;
        [SerializeField] private TextMeshProUGUI _damageLabel;
        [SerializeField] private TextMeshProUGUI _currentEnergyLabel;
        [SerializeField] private TextMeshProUGUI _yourRankLabel;
        [SerializeField] private TextMeshProUGUI _personaBest;
        [SerializeField] private List<GameObject> _menuButtons;
        [SerializeField] private ScrollRectSnap _centerOn;
        [SerializeField] private TextMeshProUGUI _challengeEndsInTimerLabel;
        [SerializeField] private Transform _enemyPos;
        [SerializeField] private CanvasGroup _dropChanceInfo;
        [SerializeField] private QLButtonLoader _fightButton;
        [SerializeField] private ScrollRectEx _rankingScroll;

        [Header("References / damage leaderboard")]
        [SerializeField] private QLBossChallengeDamageLeaderboardStripBehaviour _myLeaderboardStrip;

        [Header("Scrollbar containers")]
        [SerializeField] private QLLoopGrid _damageGrid;

        [Header("Prefabs")]
        [SerializeField] private QLBossChallengeDamageLeaderboardStripBehaviour _damageLeaderboardStripPrefab;

        [Header("Rewards")]
        [SerializeField] private RectTransform _otherRewardsParent;
        [SerializeField] private int _otherRewardSize = 128;
        private readonly List<QLItemIcon> _otherRewards = new List<QLItemIcon>();
        /// <summary>
        /// Set from outside or by SetDefaultPage; because ScrollToPage resets it to BossPreview, a
        /// leaderboard default applies to one opening only.
        /// </summary>
        [HideInInspector] public Pages DefaultPage = Pages.BossPreview;
        private Pages CurrentPage { get; set; }

        [SerializeField] private bool _rememberDamageRankScroll = true;
        /// <summary>
        /// Static, so the leaderboard scroll survives closing and reopening the panel and is shared
        /// by every instance; the start value (1, 1) is the top of a Unity ScrollRect.
        /// </summary>
        private static Vector2 _rankingScrollPositon = Vector2.one;

        private int _cachedChallengeTimerInt;
        /// <summary>
        /// Zero means no model is loaded; it is set only after a model was instantiated.
        /// </summary>
        private int _loadedBossId = 0;
        private GameObject _monsterObj;
        /// <summary>
        /// True while a boss info request is in flight, so the per-frame timer checks do not send
        /// duplicates.
        /// </summary>
        private bool _requestSend;


        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.LocalizationChanged,
                GameEventType.BossChalleneBossDataInfoChanged,
                GameEventType.HeroStatsChanged,
                GameEventType.BossChallengeDamageRankingChanged
                );
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                // A boss data change refreshes everything that depends on the current boss,
                // including its model and the fight button.
                case GameEventType.BossChalleneBossDataInfoChanged:
                case GameEventType.EventExpired:
                    SetupHeroStats();
                    SetupRanking();
                    UpdateFightButton();
                    LoadBoss();
                    break;
                case GameEventType.HeroStatsChanged:
                    SetupHeroStats();
                    SetupRanking();
                    break;
                case GameEventType.BossChallengeDamageRankingChanged:
                    SetupRanking();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void SnapOnDragEndEvent(Transform t)
        {
            CloseDropChanceInfo();
            // Indexes other than 0 and 1 keep the previous page, while the menu buttons are still
            // refreshed.
            switch (_centerOn.GetCurrentIndex())
            {
                case 0:
                    CurrentPage = Pages.BossPreview;
                    break;
                case 1:
                    CurrentPage = Pages.DamageLeaderboard;
                    break;
            }
            SetMenuButtons();
        }

        /// <summary>
        /// Called by the grid to bind a RankingPosition to a pooled strip; a type mismatch is
        /// logged, and the strip keeps its old content.
        /// </summary>
        private void OnDamageGridItemUpdate(object item, MonoBehaviour behaviour, int slotIndex)
        {
            QLBossChallengeDamageLeaderboardStripBehaviour bh = behaviour as QLBossChallengeDamageLeaderboardStripBehaviour;
            RankingPosition pos = item as RankingPosition;

            if (bh == null || pos == null)
            {
                GLog.Error("Got Null on BossChallenge Damage");
                return;
            }

            bh.Setup(pos);
        }

        private MonoBehaviour OnDamageGridItemCreate()
        {
            return Instantiate(_damageLeaderboardStripPrefab, _damageGrid.transform, false);
        }

        protected override void OnEnable()
        {
            // Assigned before SetupRanking below adds items, since the grid uses these delegates
            // to create and fill rows.
            _damageGrid.OnGridItemCreateDelegate = OnDamageGridItemCreate;
            _damageGrid.OnUpdateGridItemDelegate = OnDamageGridItemUpdate;

            _centerOn.OnDragEndEvent += SnapOnDragEndEvent;

            if (_rememberDamageRankScroll)
                _rankingScroll.onValueChanged.AddListener(OnRankingScrollValueChanged);

            // Deferred by one frame; the page is then snapped instantly, so the panel opens on it
            // without a scroll animation.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, SetDefaultPage));

            base.OnEnable();

            // Every opening asks the server for current boss info; the reply may bring up the
            // previous boss's rank popup.
            RequestForNewBoss();

            SetupHeroStats();
            SetupRanking();

            LoadBoss();
            UpdateFightButton();
        }

        private void OnRankingScrollValueChanged(Vector2 position)
        {
            // Stores only while the grid has items, so the clearing in SetupRanking cannot
            // overwrite the remembered position with that of an empty list.
            if(_damageGrid.ItemsCount() > 0)
                _rankingScrollPositon = position;
        }

        private void RequestForNewBoss()
        {
            if (_requestSend) return;

            _requestSend = true;
            // Input stays blocked until the response callback ends the Loading block and clears
            // _requestSend.
            InputBlocker.StartBlocking(BlockGroup.Loading);

            GameMaster.Network.SendRequest(new BossChallengeInfoRequest(), (BossChallengeInfoRequest req) =>
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                _requestSend = false;

                ShowPreviousBossRanking();
            });
        }

        protected override void OnDisable()
        {
            if (_centerOn != null)
            {
                _centerOn.OnDragEndEvent -= SnapOnDragEndEvent;
            }

            if (_damageGrid != null)
            {
                _damageGrid.OnGridItemCreateDelegate = null;
                _damageGrid.OnUpdateGridItemDelegate = null;
            }

            if (_rankingScroll != null && _rememberDamageRankScroll)
            {
                _rankingScroll.onValueChanged.RemoveListener(OnRankingScrollValueChanged);
            }

            // Drops the drop-chance tweens and the delayed scroll restore, all of which are
            // created with this panel as their creator.
            TweensManager.RemoveAllAnimationsByCreator(this);
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);

            _dropChanceInfo.gameObject.Deactivate();
            _dropChanceInfo.alpha = 0;

            base.OnDisable();
        }

        private static void ShowPreviousBossRanking()
        {
            BossChallengeBossInfo currentBoss = GameMaster.World.BossChallenge;

            // The popup appears at most once per boss ID. The ID is saved as shown before the
            // previous boss is checked, so a boss whose predecessor has no rank also counts as
            // handled.
            if (currentBoss == null || currentBoss.Id == 0 || GameplaySettings.ShowedPrevBossID.Get() == currentBoss.Id) return;
            GameplaySettings.ShowedPrevBossID.Set(currentBoss.Id);

            BossChallengeBossInfo pastBoss = currentBoss.PrevBoss;
            // A rank of zero or less means there is no past result to report.
            if (pastBoss == null || pastBoss.RankPosition <= 0) return;

            QLBossChallengeRankPopupBehaviour.Config config = new QLBossChallengeRankPopupBehaviour.Config()
            {
                BossName = pastBoss.Name,
                AllTimeBest = (int)currentBoss.InflictedDamageMax,
                Rank = pastBoss.RankPosition,
                YesterDayBestScore = (int)pastBoss.InflictedDamage,
                AvatarID = pastBoss.AvatarGraphicId
            };

            PopupManager.Instance.ShowPopup(PopupType.BossChallengeRank, config);
        }

        public void ClickedBossPreviewButton()
        {
            ScrollToPage(Pages.BossPreview, false);
        }

        public void ClickedDamageLeaderboardButton()
        {
            ScrollToPage(Pages.DamageLeaderboard, false);
        }

        public void ClickedFightButton()
        {
            // Check if player is able to recieve a new item to prevent getting an invalid reward item
            // To be able to move on, at least growth for one slot is requiered
            if(!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(false)) return;

            // Energy counts the remaining fights; with none left, an alert replaces the switch to
            // the battle screen.
            if (GameMaster.World.Hero.Stats.BossChallengeEnergy <= 0)
            {
                AlertManager.Instance.ShowAlert("I_BOSS_CH_NO_FIGHTS_LEFT");
                return;
            }
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BossChallengeBattle);
        }

        private void ScrollToPage(Pages page, bool instant)
        {
            CloseDropChanceInfo();
            CurrentPage = page;
            _centerOn.Snap((int)CurrentPage, instant);
            SetMenuButtons();

            // Resetting here makes any leaderboard default a one-time choice, as described for
            // DefaultPage.
            DefaultPage = Pages.BossPreview;
        }

        private void SetDefaultPage()
        {
            // Coming back from a hero profile reopens the leaderboard instead of the preview.
            if (GameMaster.Switcher.PreviousScreen == SceneSwitcher.GameplayScreen.HeroProfile)
            {
                DefaultPage = Pages.DamageLeaderboard;
            }

            ScrollToPage(DefaultPage, true);
        }

        private void SetMenuButtons()
        {
            for (int i = 0; i < _menuButtons.Count; i++)
            {
                // Only the button whose index equals the current page is active, e.g. the
                // leaderboard page shows button 1 alone.
                _menuButtons[i].SetActive(i == (int)CurrentPage);
            }
        }

        private void SetupHeroStats()
        {
            long dmgTmp = GameMaster.World.BossChallenge.InflictedDamage;
            // Shows "-" until damage was dealt; the personal best below is always formatted.
            _damageLabel.text = dmgTmp > 0 ? StringFormatter.StatNumber(GameMaster.World.BossChallenge.InflictedDamage) : "-";
            _currentEnergyLabel.text = Lexicon.GetByTextTag("I_BOSS_CH_FIGHTS_LEFT", GameMaster.World.Hero.Stats.BossChallengeEnergy);
            _personaBest.text = StringFormatter.StatNumber(GameMaster.World.BossChallenge.InflictedDamageMax);

            SetupRewards();
        }

        private void SetupRewards()
        {
            List<GearItem> lootRewards = GameMaster.World.BossChallenge.GetLootRewards();
            // With no rewards, every pooled icon is cleared and hidden but kept for later use.
            if (lootRewards == null || lootRewards.Count == 0)
            {
                for (int i = 0; i < _otherRewards.Count; i++)
                {
                    _otherRewards[i].Clear();
                    _otherRewards[i].gameObject.Deactivate();
                }
                return;
            }

            // The icon pool grows to the reward count and never shrinks; each new icon gets a
            // square preferred size of _otherRewardSize.
            while (_otherRewards.Count < lootRewards.Count)
            {
                QLItemIcon icon = ResourceLoader.CreateIcon(_otherRewardsParent);
                LayoutElement le = icon.gameObject.AddComponent<LayoutElement>();
                le.preferredHeight = _otherRewardSize;
                le.preferredWidth = _otherRewardSize;
                _otherRewards.Add(icon);
            }

            for (int i = 0; i < lootRewards.Count; i++)
            {
                QLItemIcon icon = _otherRewards[i];
                SetupRewardIcon(icon, lootRewards[i], _otherRewardSize);
                icon.gameObject.Activate();
            }

            // Leftovers are cleared and hidden, e.g. five pooled icons with three rewards hide
            // icons 3 and 4.
            for (int i = lootRewards.Count; i < _otherRewards.Count; i++)
            {
                _otherRewards[i].Clear();
                _otherRewards[i].gameObject.Deactivate();
            }
        }

        private void SetupRewardIcon(QLItemIcon icon, GearItem item, int size)
        {
            if (icon == null) return;

            icon.Set(new QLItemIcon.Config
            {
                IconSize = size,
                Item = item,
                ColliderEnabled = true,
                OnItemSelected = itemID =>
                {
                    if (item != null)
                        item.ShowPopup(null);
                }
            });
        }

        private void LoadBoss()
        {
            BossChallengeBossInfo boss = GameMaster.World.BossChallenge;
            _bossNameLabel.text = boss != null ? boss.Name : string.Empty;
            // A missing boss maps to ID 0, which removes any model that is shown.
            int bossId = boss != null ? boss.BigGraphicId : 0;

            // A different or absent boss removes the old model, while the ID that is already
            // loaded keeps its model and skips the load.
            if (bossId == 0 || _loadedBossId != bossId)
            {
                Destroy(_monsterObj);
            }
            if (_loadedBossId == bossId)
                return;
            int scale = boss != null ? boss.BigGraphicScalePanel : 1;
            GameMaster.Resources.GetAssetBundle(bossId, (resource, onFinish) =>
            {
                // The panel may be destroyed before the bundle arrives, so this is checked before
                // instantiating; onFinish is invoked on both paths.
                if (this != null && !this.Destroyed() && _enemyPos != null)
                {
                    ResourceLoader.GetMonsterFromBundle(resource?.Bundle, monster =>
                    {
                        // A load started while another was pending replaces its model.
                        Destroy(_monsterObj);
                        _monsterObj = Instantiate(monster, _enemyPos, false);
                        // The loaded ID is recorded only on success, so a failed load is tried
                        // again on the next LoadBoss.
                        if (_monsterObj != null)
                        {
                            _monsterObj.SetLayerRecursive(LayerMask.NameToLayer("UI"));
                            _monsterObj.transform.localScale = new Vector3(scale, scale, scale);
                            _loadedBossId = bossId;
                        }
                        onFinish?.Invoke();
                    });


                }
                else
                {
                    onFinish?.Invoke();
                }
            });
        }

        private void SetupRanking()
        {
            // The rank is shown one-based only after damage was dealt, e.g. RankPosition 0 shows
            // 1.
            _yourRankLabel.text = Lexicon.GetByTextTag("I_BOSS_CH_RANK_GENERAL", GameMaster.World.BossChallenge.InflictedDamage > 0 ? (GameMaster.World.BossChallenge.RankPosition + 1).ToString() : "-");

            // The grid is rebuilt from scratch on every ranking refresh, and the local hero's
            // strip is reconfigured after it.
            _damageGrid.RemoveAllGridItems();

            List<RankingPosition> positions = BossChallengeBossInfo.GetRankingPositions();

            if (positions != null)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    _damageGrid.AddGridItem(positions[i]);
                }
            }

            _damageGrid.Reposition(false);

            _myLeaderboardStrip.ConfigMyHero();
            if (_rememberDamageRankScroll)
            {
                // The restore runs one frame after the rebuild and is tagged with this panel, so
                // OnDisable can cancel it.
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                {
                    _rankingScroll.normalizedPosition = _rankingScrollPositon;
                },this));
            }
        }

        private void UpdateFightButton()
        {
            _fightButton.IsEnabled = !GameMaster.World.BossChallenge.IsMaintenance();
        }

        protected void Update()
        {
            // Polled every frame, so the fight button follows the start and end of maintenance
            // without needing an event.
            UpdateFightButton();

            if (GameMaster.World.BossChallenge.IsMaintenance())
            {
                UpdateTimer("I_BOSS_CH_MAINTENANCE", GameMaster.World.BossChallenge.GetSecondsToMaintenanceEnd());
            }
            else
            {
                UpdateTimer("L_BC_CHALLENGE_ENDS_IN", GameMaster.World.BossChallenge.GetSecondsToMaintenanceStart());
            }
        }

        private void UpdateTimer(string lexiconTag, int seconds)
        {
            // Reaching zero in either countdown triggers a new boss info request; _requestSend
            // stops repeats while the request is pending.
            if(seconds <= 0 && !_requestSend)
            {
                RequestForNewBoss();
            }

            // The label is rebuilt only when the whole-second value changes, not on every frame.
            if (seconds == _cachedChallengeTimerInt) return;
            _cachedChallengeTimerInt = seconds;
            _challengeEndsInTimerLabel.text = Lexicon.GetByTextTag(lexiconTag, StringFormatter.TimeWithSymbols(seconds));
        }

        public void OpenDropChanceInfo()
        {
            _dropChanceInfo.gameObject.Activate();
            // Fading from the current alpha lets an open that interrupts a running close continue
            // without a jump.
            new TweenCanvasGroupAlpha(_dropChanceInfo, _dropChanceInfo.alpha, 1)
            {
                Time = 0.3f,
                Creator = this
            }.Play();
        }

        public void CloseDropChanceInfo()
        {
            // Closing info that is already hidden does nothing; otherwise the object is
            // deactivated when the fade-out finishes.
            if (!_dropChanceInfo.gameObject.activeSelf) return;

            new TweenCanvasGroupAlpha(_dropChanceInfo, _dropChanceInfo.alpha, 0)
            {
                Time = 0.3f,
                OnFinish = () => _dropChanceInfo.gameObject.Deactivate(),
                Creator = this
            }.Play();
        }
    }
}
