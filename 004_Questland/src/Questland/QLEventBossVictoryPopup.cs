/*
 * Shows the result screen after an event boss is beaten: the boss name and level, the loot, the
 * gold and experience gained, the hero's level bar and buttons to fight the same boss again. Show
 * takes either a Config or a bare Boss, fills the private fields, then runs a fixed chain of Setup
 * methods that read those fields before handing over to the base popup. SetupItems and AnimateLoot
 * share SpawnedIcons, so icons are reused across shows and grow in one after another. The boss
 * portrait loads asynchronously, and _isLoading, _loadedGraphicsID and _loadedObject carry that
 * load state between shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Tornelia.Stone;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using UnityEngine.UI;

namespace Questland
{
    public class QLEventBossVictoryPopup : GenericPopupBehaviour
    {
        private const string ANIMATOR_TRIGGER_NAME = "Instant";
        
        [Header("Boss")]
        [SerializeField]
        private TextMeshProUGUI _tfBossName;
        [SerializeField] private TextMeshProUGUI _tfBossLevel;
        [SerializeField] private Image _imageBossRenderer;
        
        [Header("Rewards")]
        [SerializeField] private TextMeshProUGUI _labelGold;
        [SerializeField] private TextMeshProUGUI _labelExp;
        [SerializeField] private TextMeshProUGUI _labelExpItem;
        [SerializeField] private Transform _rewardsParent;
        
        [Header("Level")]
        [SerializeField] private TextMeshProUGUI _labelLevelUp;
        [SerializeField] private TextMeshProUGUI _labelNoLoot;
        [SerializeField] private TextMeshProUGUI _labelLevel;
        [SerializeField] private QLProgressBar _levelProgress;
        [SerializeField] private QLProgressBar _levelUpProgress;
        
        [Header("Enabling/Disabling battle log")]
        [SerializeField]
        private GameObject _battleLogButton;

        [Header("Containers")]
        [SerializeField]
        private GameObject _currencieWarriorSlot;
        [SerializeField] private GameObject _currencieMageSlot;
        [SerializeField] private QLButtonLoader _btnFight;
        [SerializeField] private QLButtonLoader _btnFightX5;

        /// <summary>
        /// Boss being displayed; it is also the target of the fight buttons, so it must stay set
        /// while the popup is open.
        /// </summary>
        private Boss _activeBoss;

        protected bool IsBossBattle { get; set; }
        protected int AnimationSpeed { get; set; }
        /// <summary>
        /// Added to the hero's experience before the battle when SetupExpoints works out how far
        /// the level bar should fill.
        /// </summary>
        protected int GainedExperience;

        protected BattleModeType BattleType;

        private BossReward _reward;

        /// <summary>
        /// Icons are kept between shows and reused by index, so a later show with fewer items only
        /// hides the extra icons.
        /// </summary>
        protected readonly List<QLItemIcon> SpawnedIcons = new List<QLItemIcon>();
        /// <summary>
        /// Running scale tweens, kept so a new Show can stop them before it starts its own.
        /// </summary>
        private readonly List<TweenBase> _lootAnimations = new List<TweenBase>();

        private int _loadedGraphicsID = 0;
        private bool _isLoading = false;
        private GameObject _loadedObject = null;
        private int _levelBeforeBattle;

        /// <summary>
        /// Passed to Show when the caller knows the hero's level before the battle and the reward
        /// actually granted.
        /// </summary>
        public class Config
        {
            public int levelBeforeBattle;
            public Boss activeBoss;
            public BossReward reward;
        }

        /// <summary>
        /// Any parameter that is neither a Config nor a Boss leaves the fields from an earlier Show
        /// in place. The null check below therefore only stops a popup that has never been given a
        /// boss.
        /// </summary>
        public override TweenBase Show(object parameter)
        {
            AnimationSpeed = 1;

            var isConfig = parameter is Config;

            if (isConfig)
            {
                var config = parameter as Config;
                _activeBoss = config.activeBoss;
                _levelBeforeBattle = config.levelBeforeBattle;
                _reward = config.reward;
            }
            else if (parameter is Boss)
            {
                _activeBoss = parameter as Boss;
                // With a bare Boss, the level shown is the boss's current level and the reward is
                // rebuilt from the boss definition below.
                _levelBeforeBattle = _activeBoss.Level;
                _reward = null;
            }


            if (_activeBoss == null)
            {
                GLog.Info("QLEventBossVictoryPopup can not be presented without Boss definition");
                // Returns null without calling base.Show, so the popup does not open.
                return null;
            }
            
            
            if (_reward == null)
            {
                _reward = new BossReward(_activeBoss.GetReward());
            }

            // Order matters: SetupItems resets every used icon's scale to zero, and AnimateLoot,
            // which runs later, tweens those icons up from zero.
            SetupBoss();
            SetupItems();
            SetupExpoints();
            SetupLevel();
            SetupTextRewards();
            SetupBossArt();
            SetupCurrencies();
            SetupButtons();
            AnimateLoot();
            Audio.PlayBattleWonMusic();

            return base.Show(parameter);
        }

        private void SetupButtons()
        {
            // Both buttons show the same currency icon; only the label and the cost differ between
            // the normal and the power fight.
            var type = _activeBoss.GetIconType();
            _btnFight.UpdateContent(Lexicon.GetByTextTag("B_FIGHT_EVENT_BOSS_X1"),
                (int) _activeBoss.GetFightCost(BossFightType.Normal), type);
            _btnFightX5.UpdateContent(Lexicon.GetByTextTag("B_FIGHT_EVENT_BOSS_X5"),
                (int) _activeBoss.GetFightCost(BossFightType.Power), type);
        }

        /// <summary>
        /// Only the slot that matches the boss type is shown. A boss of any other type hides both
        /// slots.
        /// </summary>
        private void SetupCurrencies()
        {
            _currencieMageSlot.ChangeActive(_activeBoss != null && _activeBoss.BossType == BossType.Mage);
            _currencieWarriorSlot.ChangeActive(_activeBoss != null && _activeBoss.BossType == BossType.Warrior);
        }

        public void SetupBoss()
        {
            _tfBossName.text = _activeBoss.Name.ToUpper();
            _tfBossLevel.text = Lexicon.GetByTextTag("L_EVENT_BOSS_LEVEL", _levelBeforeBattle.ToString());
        }

        /// <summary>
        /// Tolerates a null reward or item list by treating it as zero items.
        /// </summary>
        public void SetupItems()
        {
            var items = _reward?.Items;
            var itemsCount = items?.Count ?? 0;

            // The no-loot label shows only when there are no items, and icons from an earlier
            // Show are hidden before any are reused.
            _labelNoLoot.gameObject.SetActive(itemsCount == 0);

            foreach (var icon in SpawnedIcons.Each())
            {
                icon.gameObject.Deactivate();
            }

            if (itemsCount == 0)
            {
                return;
            }

            for (int i = 0; i < itemsCount; ++i)
            {
                var item = items[i];
                // A null entry leaves the icon at that index hidden. Later entries still use their
                // own index, so there can be gaps.
                if (item == null) continue;

                QLItemIcon icon;

                if (SpawnedIcons.Count > i)
                {
                    icon = SpawnedIcons[i];
                }
                else
                {
                    // A new icon is created only when the list is shorter than the item index.
                    // Otherwise the earlier icon is reused.
                    icon = ResourceLoader.CreateIcon(_rewardsParent);
                    SpawnedIcons.Add(icon);
                }

                if (icon == null)
                {
                    continue;
                }

                var config = new QLItemIcon.Config
                {
                    Item = item,
                };

                icon.gameObject.Activate();
                icon.Set(config);
                // Starts invisible so that AnimateLoot can scale it in.
                icon.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Every cached icon gets a tween, hidden ones included. Each tween lasts 0.2 s and starts
        /// 0.2 s after the one before, so three icons begin at 0, 0.2 and 0.4 s and the last ends
        /// at 0.6 s.
        /// </summary>
        private void AnimateLoot()
        {
            // Stop previous animations
            for (int i = 0, iMax = _lootAnimations.Count; i < iMax; i++)
            {
                TweenBase anim = _lootAnimations[i];
                anim.Stop();
                // Removed from the tween manager as well as stopped, so old tweens are not left
                // registered.
                TweensManager.RemoveAnimation(anim);
            }

            _lootAnimations.Clear();

            float delay = 0f;

            for (int i = 0, iMax = SpawnedIcons.Count; i < iMax; i++)
            {
                QLItemIcon icon = SpawnedIcons[i];
                if (icon == null) continue;

                var anim = new TweenScale(icon.transform, Vector3.zero, Vector3.one)
                {
                    Time = 0.2f,
                    Delay = delay,
                    Loop = false,
                    UnscaledTime = true,
                };
                
                anim.Play();
                
                _lootAnimations.Add(anim);
                
                delay += 0.2f;
            }
        }

        /// <summary>
        /// The second experience label shows the amount of the item whose template is the
        /// item-upgrade currency. If several items match, the last one wins, and it stays 0 if none
        /// match.
        /// </summary>
        private void SetupTextRewards()
        {
            var items = _reward.Items;
            int itemsCount = items.Count;

            int getexp = _reward.Experience;

            int itemexp = 0;

            for (int i = 0; i < itemsCount; i++)
            {
                if (items[i] != null && items[i].TemplateID == GameMaster.World.Config.ItemUpgradeCurrencyTplId)
                {
                    itemexp = items[i].Amount;
                }
            }

            _labelExp.text = getexp.ToString();
            _labelExpItem.text = itemexp.ToString();
            _labelGold.text = _reward.Gold.ToString();
        }

        /// <summary>
        /// All bars and labels are reset first, so an early return never leaves values from an
        /// earlier show.
        /// </summary>
        private void SetupExpoints()
        {
            _labelLevelUp.text = string.Empty;
            _levelProgress.Value = 0f;
            _levelUpProgress.Value = 0f;

            if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
            {
                return;
            }

            //Max Level Reached
            if (GameMaster.Hero.Stats.MaxLevelReached)
            {
                _labelLevelUp.text = Lexicon.GetByTextTag("I_MAX_LEVEL_REACHED");
                
                // MAX LVL - gives full level bar, instead of only first progress
                _levelUpProgress.Value = 1f;
                
                return;
            }
            
            // nextLvl is the experience into the current level after the battle, and lvlDiff is
            // the size of that level. For example, previous experience 150, gained 60 and level
            // start 100 give nextLvl 110; with next level at 300, lvlDiff is 200 and the bar fills
            // to 110/200 = 0.55.
            int nextLvl = GameMaster.Hero.Stats.PrevExperience + GainedExperience - GameMaster.Hero.Stats.PrevExperiencePreviousLevel;
            int lvlDiff = GameMaster.Hero.Stats.PrevExperienceNextLevel - GameMaster.Hero.Stats.PrevExperiencePreviousLevel;

            // A total at or past the level size counts as a level-up. The bar then goes to 1 and
            // the level-up text appears when the tween ends; for instance, a gain of 160 gives 210
            // ≥ 200.
            bool levelUp = nextLvl >= lvlDiff;

            if (nextLvl > lvlDiff)
            {
                nextLvl = lvlDiff;
            }
            
            //Set level progress
            _levelProgress.Value = GameMaster.Hero.Stats.NextLevelProgressBeforeBattle;

            // Animates from the pre-battle progress to the new value over 1 s, after a 1 s delay,
            // on unscaled time.
            var upgradeProgress = new TweenProgressBar(_levelProgress, _levelProgress.Value, levelUp ? 1f : (float)nextLvl / lvlDiff)
            {
                Time = 1f
            };
            
            upgradeProgress.UnscaledTime = true;
            upgradeProgress.Delay = 1f;
            

            upgradeProgress.OnFinish = () =>
            {
                if (levelUp)
                {
                    _labelLevelUp.text = Lexicon.Get(LexiconTags.I_LEVEL_UP).ToUpper();
                }
            };
            
            //Play animation
            upgradeProgress.Play();
        }

        /// <summary>
        /// Shows the hero's current level; the label stays empty when there is no hero or stats.
        /// </summary>
        private void SetupLevel()
        {
            _labelLevel.text = string.Empty;

            if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
            {
                return;
            }

            int level = GameMaster.Hero.Stats.Level;
            _labelLevel.text = level.ToString();
        }
        
        /// <summary>
        /// The image is hidden until a sprite arrives. No new load starts while one is pending or
        /// when the requested avatar id equals _loadedGraphicsID.
        /// </summary>
        private void SetupBossArt()
        {
            _imageBossRenderer.enabled = false;
            
            if (_isLoading)
            {
                return;
            }

            int graphicID = _activeBoss.AvatarId;

            if (_loadedGraphicsID == graphicID)
            {
                return;
            }

            _isLoading = true;

            if (_loadedObject != null)
            {
                Destroy(_loadedObject);
                _loadedObject = null;
            }

            if (graphicID == 0)
            {
                return;
            }

            ResourceLoader.LoadMonsterAvatar(graphicID, (sprite) =>
            {
                _isLoading = false;
                _loadedGraphicsID = default(int);

                // The callback can run after the popup has been destroyed, so Unity's null check
                // and Destroyed() guard the sprite assignment.
                if (sprite == null || this == null || this.Destroyed())
                {
                    return;
                }

                _imageBossRenderer.sprite = sprite;
                _imageBossRenderer.enabled = true;
            });
        }
        
        /// <summary>
        /// Switches to the event bosses list before closing this popup.
        /// </summary>
        public void OnCloseClicked()
        {
            GameMaster.Switcher.GoToPlace(Place.EventBossesList);
            CloseSelf();
        }

        public void OnBattleLogClicked()
        {
            // A gameplay setting decides whether the newer or the older battle log popup opens.
            bool newBattleLogEnabled = GameplaySettings.IsNewBattleLogEnabled.Get();
            
            var popupType = newBattleLogEnabled ? PopupType.BattleLogNew : PopupType.BattleLog;
            
            PopupManager.Instance.ShowPopup(popupType, null);
        }

        public void OnFightButtonClicked()
        {
            StartBattle(BossFightType.Normal);
        }

        public void OnFightX5ButtonClicked()
        {
            StartBattle(BossFightType.Power);
        }

        /// <summary>
        /// The normal and power fights go through this single path, which only refuses when no boss
        /// is set.
        /// </summary>
        private void StartBattle(BossFightType fightType)
        {
            if (_activeBoss == null)
            {
                GLog.Error("Boss pllayer wants to fight with is null");
                return;
            }

            HeroActivity.StartEventBossBattle(_activeBoss, fightType);
        }
    }
}
