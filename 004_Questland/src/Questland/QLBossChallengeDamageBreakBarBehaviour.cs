/*
 * Renders one damage-rank milestone row: a bar whose sprite is picked by the rank's index, plus a
 * row of gear reward icons. It shares its GameObject with a leaderboard strip, and each one hides
 * the other when set up, so a reused grid row can show either a milestone or a player. Awake
 * builds one icon per reward slot once; Setup then only reassigns the sprite and icon configs.
 * Localization changes refresh the rewards caption.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;
using Tornelia.Stone;
using TMPro;

namespace Questland
{
    /// <summary>
    /// Setup hides this sibling strip, so the strip must exist on the same object.
    /// </summary>
    [RequireComponent(typeof(QLBossChallengeDamageLeaderboardStripBehaviour))]
    public class QLBossChallengeDamageBreakBarBehaviour : ExtendedMonoBehaviour
    {
        private const string L_BC_DAMAGE_BAR_REWARDS = "L_BC_DAMAGE_BAR_REWARDS";

        [SerializeField] private GameObject _barParent;
        [SerializeField] private Image _barImage;
        [SerializeField] private TextMeshProUGUI _rewardsLabel;
        [SerializeField] private RectTransform[] _rewardParents;
        private QLBossChallengeDamageLeaderboardStripBehaviour _CachedStrip { get; set; }
        private int _cachedItemIconSize { get; set; }
        private QLItemIcon[] _rewardIcons { get; set; }
        private BossChallengeDamageRank _barData { get; set; }

        public void Setup(BossChallengeDamageRank data, Sprite[] milestoneIcons)
        {
            _barParent.Activate();
            _CachedStrip.Hide();
            // Stored before the helpers run, because both read _barData rather than taking a
            // parameter.
            _barData = data;

            SetupPosition(milestoneIcons);
            SetupRewards();
        }

        public void Hide()
        {
            _barParent.Deactivate();
        }

        protected override void Awake()
        {
            _CachedStrip = GetComponent<QLBossChallengeDamageLeaderboardStripBehaviour>();
            // All icons share the first slot's width rounded down to whole units, so at least one
            // reward parent must be assigned.
            _cachedItemIconSize = Mathf.FloorToInt(_rewardParents[0].rect.width);

            // Spawn new reward icons
            _rewardIcons = new QLItemIcon[_rewardParents.Length];
            for (int i = 0; i < _rewardParents.Length; i++)
            {
                _rewardIcons[i] = ResourceLoader.CreateIcon(_rewardParents[i]);
            }

            ListenToEvents(GameEventType.LocalizationChanged);
            SetupLocalization();

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.LocalizationChanged:

                    SetupLocalization();

                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            _barParent.Activate();

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            _barParent.Deactivate();

            base.OnDisable();
        }

        private void SetupLocalization()
        {
            _rewardsLabel.text = Lexicon.GetByTextTag(L_BC_DAMAGE_BAR_REWARDS);
        }

        private void SetupRewards()
        {
            if (_barData == null) return;

            // Fills only as many icons as both lists allow; gear beyond the icon count is not
            // shown.
            for(int i = 0,imax = Mathf.Min(_barData.GearItems.Count,_rewardIcons.Length); i < imax; i++)
            {
                SetupSingleIcon(_rewardIcons[i], _barData.GearItems[i]);
            }

            // Hides leftover icons, e.g. two items with four icons hide icons 2 and 3.
            for (int i = _barData.GearItems.Count; i < _rewardIcons.Length; i++)
            {
                _rewardIcons[i].gameObject.Deactivate();
            }
        }

        private void SetupSingleIcon(QLItemIcon icon, GearItem item)
        {
            QLItemIcon.Config config = new QLItemIcon.Config()
            {
                Item = item,
                IconType = IconType.IconMini,
                IconSize = _cachedItemIconSize,
                ShowLevel = false,
                ShowBoost = false,
                ShowEnhance = false,
                OnItemSelected = itemID =>
                {
                    // Tapping a reward opens that item's popup; the itemID passed in is not used.
                    if (item != null)
                        item.ShowPopup(null);
                }
            };

            icon.Set(config);
            icon.gameObject.Activate();
        }

        private void SetupPosition(Sprite[] icons)
        {
            // Clamps the index into the sprite array, e.g. Index 5 with three sprites uses the
            // last sprite, and a negative index uses the first.
            _barImage.sprite = icons[Mathf.Clamp(_barData.Index, 0,icons.Length-1)];
        }
    }
}
