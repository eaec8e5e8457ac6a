/*
 * Shows a popup for one perk track: a snapping loop grid with one page per level from 1 to
 * PossibleLevels, a row of pooled pagination buttons, a progress bar with level labels, a header,
 * help-mark text and a go-to button that depends on the type. Show resolves the Perks from the
 * Config once into _perks, and Setup then rebuilds every part from that value. The selected level
 * lives in _currentlySelectedLevel. Pagination clicks, the static next/prev callbacks on the slots
 * and grid drags all update it, and RefreshPaginationButtons keeps the button highlight and the
 * pagination scroll in step with it. Grid pages are zero-based while levels start at 1.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class PerksPopupBehaviour : GenericPopupBehaviour
    {
        private const string PROGRESS_FORMAT = "{0}/{1}";
        [SerializeField]
        private PerksPerLevelSlotBehaviour _prefab;
        [SerializeField]
        private QLLoopGrid _grid;
        [SerializeField]
        private RectTransform _layoutForPagination;
        [SerializeField]
        private ScrollRectSnap _paginationSnap;
        [SerializeField]
        private ScrollRectSnap _gridSnap;
        [SerializeField]
        private PerkPaginationButton _paginationPrefab;
        [SerializeField]
        private QLButtonLoader _goToButton;
        [SerializeField]
        private TextMeshProUGUI _nextLevelLabel;
        [SerializeField]
        private TextMeshProUGUI _currentLevelLabel;
        [SerializeField]
        private QLProgressBar _progress;
        [SerializeField]
        private TextMeshProUGUI _pointsToNextLevel;
        [SerializeField]
        private TextMeshProUGUI _perksTypeName;
        [SerializeField]
        private TextMeshProUGUI _currentProgress;
        /// <summary>
        /// Help-mark texts by position: index 0 for "guild_level", 1 for "vip_status" and 2 for
        /// "fame_level". SetupQmarks checks the count before each read.
        /// </summary>
        [SerializeField]
        private List<string> _qmarks;
        [SerializeField]
        private QLQmarkSpawnerBehaviour _qmark;
        private Perks _perks;
        /// <summary>
        /// One-based level whose page is shown and whose pagination button is highlighted. Setup
        /// resets it to the current level, or to 1 when there are no perks.
        /// </summary>
        private int _currentlySelectedLevel = 1;
        /// <summary>
        /// Pool of pagination buttons keyed by zero-based index, so the button for level n sits at
        /// key n - 1. Entries are created on demand, reused on every later Show and never removed.
        /// </summary>
        private Dictionary<int, PerkPaginationButton> _paginationButtons = new Dictionary<int, PerkPaginationButton>();

        protected override void Awake()
        {
            // The grid calls back into these two methods to build and fill its slots, and the snap
            // reports the page index when a drag ends.
            this._grid.OnUpdateGridItemDelegate += new QLLoopGrid.OnUpdateGridItem(this.OnUpdateGridItemDelegate);
            this._grid.OnGridItemCreateDelegate += new QLLoopGrid.OnGridItemCreate(this.CreateGridItemDelegate);
            this._gridSnap.OnDragEndIndexEvent += new Action<int>(this.OnDragEventEnded);
            base.Awake();
        }

        private PerksPerLevelSlotBehaviour CreateGridItemDelegate()
        {
            return UnityEngine.Object.Instantiate<PerksPerLevelSlotBehaviour>(this._prefab, this._grid.transform, false);
        }

        /// <summary>
        /// Fills one grid slot. The item is the boxed level int that SetupSlots added, so the cast
        /// holds only while the grid is filled with ints.
        /// </summary>
        private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
        {
            PerksPerLevelSlotBehaviour slot = behaviour as PerksPerLevelSlotBehaviour;
            if (!(slot == null))
            {
                int level = (int)item;
                slot.Set(this._perks, level);
            }
            else
                GLog.Warning("Slot is null");
        }

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            // Setup runs before base.Show, so the content is built before the base popup logic
            // runs.
            this.Setup(parameter as PerksPopupBehaviour.Config);
            return base.Show(parameter);
        }

        private void Setup(PerksPopupBehaviour.Config config)
        {
            if (config == null)
                GLog.Warning("Given popup config is null");
            // Config.Perks looks the perks up through Di on every access, so it is read once here
            // and kept.
            this._perks = config == null ? null : config.Perks;
            if (this._perks == null && config != null)
                GLog.Warning("Config is not null but given Perks are.");
            this._currentlySelectedLevel = this._perks != null ? this._perks.CurrentLevel() : 1;
            this.SetupSlots();
            this.SetupPerks();
            this.SetupProgress();
            this.SetupPointsForNextLevel();
            // This call comes after SetupSlots and SetupPerks, so the grid already holds its pages
            // and the buttons exist when it snaps and refreshes.
            this.OpenOnCurrentLevel(true);
            this.SetupGoToButton();
            this.SetupNextAndPrevCallbacks();
            this.SetupHeader();
            this.SetupQmarks();
        }

        private void SetupHeader()
        {
            if (this._perks == null)
            {
                this._perksTypeName.text = string.Empty;
            }
            else
            {
                string type = this._perks.Type;
                // Only "vip_status" and "guild_level" get a header. Any other type, such as
                // "fame_level", shows an empty title.
                if (!(type == "vip_status"))
                {
                    if (!(type == "guild_level"))
                        this._perksTypeName.text = string.Empty;
                    else
                        this._perksTypeName.text = Lexicon.GetByTextTag("T_GUILD_PERKS");
                }
                else
                    this._perksTypeName.text = Lexicon.GetByTextTag("B_VIP_BENEFITS");
            }
        }

        private void SetupQmarks()
        {
            if (this._perks == null)
            {
                this._qmark.UpdateQmarkString(string.Empty);
            }
            else
            {
                string type = this._perks.Type;
                string qmarkText = string.Empty;
                // For example, "vip_status" with three texts in _qmarks reads _qmarks[1]. With
                // only one text the count check fails and an empty string is sent.
                if (!(type == "guild_level"))
                {
                    if (!(type == "vip_status"))
                    {
                        if (type == "fame_level" && this._qmarks.Count > 2)
                            qmarkText = this._qmarks[2];
                    }
                    else if (this._qmarks.Count > 1)
                        qmarkText = this._qmarks[1];
                }
                else if (this._qmarks.Count > 0)
                    qmarkText = this._qmarks[0];
                this._qmark.UpdateQmarkString(qmarkText);
            }
        }

        private void SetupNextAndPrevCallbacks()
        {
            // These are static fields on the slot type, shared by every slot instance. Each Setup
            // points them at this popup instance's handlers.
            PerksPerLevelSlotBehaviour.OnClickNext = new Action(this.OnClickNext);
            PerksPerLevelSlotBehaviour.OnClickPrev = new Action(this.OnClickPrev);
        }

        private void SetupPointsForNextLevel()
        {
            if (this._perks == null)
            {
                this._pointsToNextLevel.text = string.Empty;
            }
            else
            {
                // At max level the same max-level text is shown whatever the type.
                if (this._perks.IsMaxLevelReached())
                {
                    string type = this._perks.Type;
                    if (type == "vip_status")
                        this._pointsToNextLevel.text = Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_MAX_LEVEL_REACHED");
                    else
                        this._pointsToNextLevel.text = Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_MAX_LEVEL_REACHED");
                }
                else
                {
                    int exp = this._perks.ExperienceToNextLevel();
                    // Falls back to a bare "{0}", so types other than VIP and guild show only the
                    // formatted number.
                    string textTag = "{0}";
                    string type = this._perks.Type;
                    if (!(type == "vip_status"))
                    {
                        if (type == "guild_level")
                            textTag = Lexicon.GetByTextTag("I_GUILD_PERKS_EXP_TO_NEXT_LEVEL");
                    }
                    else
                        textTag = Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_POINTS_TO_NEXT_LEVEL");
                    this._pointsToNextLevel.text = string.Format(textTag, StringFormatter.StatNumber(exp, false));
                }
            }
        }

        private void SetupProgress()
        {
            // Without perks the labels read 1 and 2 and the bar is empty.
            int currentLevel = this._perks != null ? this._perks.CurrentLevel() : 1;
            int nextLevel = currentLevel + 1;
            int currentToNextLevelExp = 0;
            int expToNextLevel = 0;
            float progress = this._perks != null ? this._perks.Progress(out currentToNextLevelExp, out expToNextLevel) : 0.0f;
            // Clamps at the top level. With PossibleLevels 10 and current level 10, the labels
            // show 9 and 10 and the bar is full, instead of pointing at level 11.
            if (this._perks != null && this._perks.PossibleLevels <= currentLevel)
            {
                nextLevel = this._perks.PossibleLevels;
                currentLevel = nextLevel - 1;
                progress = 1f;
            }
            if (this._currentProgress != null)
            {
                // Otherwise the text is "earned/needed" built from the out values of Progress, for
                // example 120/500.
                if (this._perks != null)
                    this._currentProgress.text = this._perks.IsMaxLevelReached() ? Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_MAX_LEVEL_REACHED") : string.Format("{0}/{1}", currentToNextLevelExp, expToNextLevel);
                else
                    this._currentProgress.text = string.Empty;
            }
            this._currentLevelLabel.text = currentLevel.ToString();
            this._nextLevelLabel.text = nextLevel.ToString();
            // A full bar and a partial bar are set with different flag and duration arguments.
            if (progress >= 1.0)
                this._progress.SetValue(1f, false, 0.2f);
            else
                this._progress.SetValue(progress, true, 0.5f);
        }

        private void SetupSlots()
        {
            // Clears the pages from a previous Show so that reopening does not stack items.
            this._grid.RemoveAllGridItems();
            if (this._perks == null)
            {
                this._grid.RefreshCurrent(true);
            }
            else
            {
                int possibleLevels = this._perks.PossibleLevels;
                if (possibleLevels <= 0)
                {
                    this._grid.RefreshCurrent(true);
                }
                else
                {
                    // One page per level, so grid index i holds level i + 1. The snap is told the
                    // number of pages directly.
                    for (int index = 1; index <= possibleLevels; ++index)
                        this._grid.AddGridItem(index);
                    this._gridSnap.OverrideChildsCount(possibleLevels);
                    this._grid.RefreshCurrent(true);
                }
            }
        }

        private void SetupPerks()
        {
            // Hides every pooled button first. Only the first PossibleLevels buttons are
            // reactivated below, so pool buttons left over from a longer track stay hidden.
            this.DeactivateAllPerkPaginationButtons();
            if (this._perks == null)
                return;
            int possibleLevels = this._perks.PossibleLevels;
            if (possibleLevels <= 0)
                return;
            int index = 0;
            for (int level = 1; level <= possibleLevels; ++level)
            {
                PerkPaginationButton paginationButton = this.GetPaginationButton(index);
                if (paginationButton == null)
                {
                    GLog.Warning("Pagination button is null");
                    // Leaves the loop, so the remaining levels get no buttons.
                    break;
                }
                paginationButton.gameObject.Activate();
                paginationButton.Level = level;
                paginationButton.Set(new Action<int>(this.OnClickPaginationButton));
                // The highlight and last-slot flags are set here for the new track.
                // RefreshPaginationButtons recomputes them on later selection changes.
                paginationButton.IsActive.Value = level == this._currentlySelectedLevel;
                paginationButton.IsLastSlot.Value = level == possibleLevels;
                ++index;
            }
        }

        /// <summary>
        /// Shared path for pagination clicks and next/prev: it stores the level, then snaps the
        /// grid without the instant flag.
        /// </summary>
        private void OnClickPaginationButton(int lvl)
        {
            this._currentlySelectedLevel = lvl;
            this.OpenOnCurrentLevel(false);
        }

        private void OpenOnCurrentLevel(bool instant = false)
        {
            // Converts the level to a page index, so level 3 snaps to page 2. The Max keeps level
            // 0 at page 0.
            this._gridSnap.Snap(Math.Max(this._currentlySelectedLevel - 1, 0), instant);
            this.RefreshPaginationButtons();
        }

        private void OnDragEventEnded(int index)
        {
            // The snap reports a zero-based page, so page 4 selects level 5. The grid is already
            // on that page, so only the buttons refresh.
            this._currentlySelectedLevel = index + 1;
            this.RefreshPaginationButtons();
        }

        private void RefreshPaginationButtons()
        {
            // Without perks no level equals int.MaxValue, so no button is flagged as last.
            int lastLevel = this._perks != null ? this._perks.PossibleLevels : int.MaxValue;
            // Walks every pooled button, including deactivated ones. The pagination scroll snaps
            // to the key of whichever button ends up active.
            foreach (KeyValuePair<int, PerkPaginationButton> paginationButton in this._paginationButtons)
            {
                paginationButton.Value.IsActive.Value = paginationButton.Value.Level == this._currentlySelectedLevel;
                paginationButton.Value.IsLastSlot.Value = paginationButton.Value.Level == lastLevel;
                if (paginationButton.Value.IsActive.Value)
                    this._paginationSnap.Snap(paginationButton.Key, false);
            }
        }

        private PerkPaginationButton GetPaginationButton(int index)
        {
            PerkPaginationButton paginationButton;
            // Creates the button under _layoutForPagination on first request and caches it, so
            // each index is instantiated at most once per popup instance.
            if (!this._paginationButtons.TryGetValue(index, out paginationButton))
            {
                paginationButton = UnityEngine.Object.Instantiate<PerkPaginationButton>(this._paginationPrefab, this._layoutForPagination, false);
                this._paginationButtons[index] = paginationButton;
            }
            return paginationButton;
        }

        private void DeactivateAllPerkPaginationButtons()
        {
            foreach (KeyValuePair<int, PerkPaginationButton> paginationButton in this._paginationButtons)
                paginationButton.Value.gameObject.Deactivate();
        }

        public void OnClickNext()
        {
            ++this._currentlySelectedLevel;
            // Clamped to PossibleLevels, so Next on the last page stays on that page.
            this._currentlySelectedLevel = Math.Min(this._perks.PossibleLevels, this._currentlySelectedLevel);
            this.OnClickPaginationButton(this._currentlySelectedLevel);
        }

        public void OnClickPrev()
        {
            --this._currentlySelectedLevel;
            // The floor here is 0. OpenOnCurrentLevel maps level 0 to page 0, and SetupPerks gives
            // no pagination button level 0.
            this._currentlySelectedLevel = Math.Max(0, this._currentlySelectedLevel);
            this.OnClickPaginationButton(this._currentlySelectedLevel);
        }

        public void SetupGoToButton()
        {
            if (this._perks == null)
            {
                this._goToButton.gameObject.Deactivate();
            }
            else
            {
                string type = this._perks.Type;
                // VIP perks get a top-up button and guild perks a guild go-to button. Any other
                // type, or no perks, hides the button.
                if (!(type == "vip_status"))
                {
                    if (type == "guild_level")
                    {
                        this._goToButton.gameObject.Activate();
                        this._goToButton.UpdateContent(Lexicon.GetByTextTag("B_GUILD_PERKS_GO_TO_BUTTON"), new int?(), QLTextIconType.Unknown, new int?(), QLTextIconType.Unknown, 0U, 0);
                        this._goToButton.SetContentType(QLButtonContentType.Normal);
                    }
                    else
                        this._goToButton.gameObject.Deactivate();
                }
                else
                {
                    this._goToButton.gameObject.Activate();
                    this._goToButton.UpdateContent(Lexicon.GetByTextTag("I_TOPUP"), new int?(), QLTextIconType.Unknown, new int?(), QLTextIconType.Unknown, 0U, 0);
                    this._goToButton.SetContentType(QLButtonContentType.Normal);
                }
            }
        }

        /// <summary>
        /// Navigates according to the type, then closes the popup. For other types it only closes,
        /// and without perks it does nothing.
        /// </summary>
        public void OnClickGoToButton()
        {
            if (this._perks == null)
                return;
            string type = this._perks.Type;
            if (!(type == "vip_status"))
            {
                if (type == "guild_level")
                    this.GoToGuildDonate();
            }
            else
                this.GoToShop();
            this.CloseSelf();
        }

        private void GoToGuildDonate()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildHouse, null, null, false);
        }

        private void GoToShop()
        {
            GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.SpecialOffers, false, null);
        }

        /// <summary>
        /// Carries only the type string. Perks resolves it through Di's PerksList on each read and
        /// returns whatever GetPerksOfType gives, which may be null.
        /// </summary>
        public class Config
        {
            public string Type;

            public Perks Perks
            {
                get
                {
                    return Di.Resolve<PerksList>().GetPerksOfType(this.Type);
                }
            }
        }
    }
}
