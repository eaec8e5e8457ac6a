/*
 * Shows a compact perk progress widget for the perks type set in the inspector: points to the next
 * level, level labels, a progress bar and "earned / needed" text with an optional perk icon. The
 * perks are looked up through Di and cached in _perks. Refresh clears that cache so each enable
 * reads fresh data. Each widget reference is optional and is skipped when unassigned. Clicking
 * opens the full perks popup for the same type.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class ShowPerksBehaviour : MonoBehaviour
    {
        private const string PROGRESS_FORMAT = "{0} {1} / {2}";
        [SerializeField]
        private string _perksType;
        [SerializeField]
        private bool _showPerkIcon;
        [SerializeField]
        private TextMeshProUGUI _nextLevelLabel;
        [SerializeField]
        private TextMeshProUGUI _currentLevelLabel;
        [SerializeField]
        private QLProgressBar _progress;
        [SerializeField]
        private TextMeshProUGUI _pointsToNextLevel;
        [SerializeField]
        private TextMeshProUGUI _currentProgress;
        private Perks _perks;

        private Perks Perks
        {
            get
            {
                // A null lookup is not cached, so while the type has no perks each access looks it
                // up again.
                return this._perks ?? (this._perks = Di.Resolve<PerksList>().GetPerksOfType(this._perksType));
            }
        }

        private void OnEnable()
        {
            this.Refresh();
        }

        public void Refresh()
        {
            // Dropping the cache forces a fresh lookup on every enable or Refresh.
            this._perks = null;
            if (this.Perks == null)
                GLog.Warning("Perks are null for type", new object[1]
                {
                    "Perks type : " + this._perksType
                });
            this.SetupPointsForNextLevel();
            this.SetupProgress();
        }

        private void SetupPointsForNextLevel()
        {
            if (this._pointsToNextLevel == null)
                return;
            if (this.Perks == null)
            {
                this._pointsToNextLevel.text = string.Empty;
            }
            else
            {
                if (this.Perks.IsMaxLevelReached())
                {
                    string type = this.Perks.Type;
                    if (type == "vip_status")
                        this._pointsToNextLevel.text = Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_MAX_LEVEL_REACHED");
                    else
                        this._pointsToNextLevel.text = Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_MAX_LEVEL_REACHED");
                }
                else
                {
                    int exp = this.Perks.ExperienceToNextLevel();
                    // Falls back to a bare "{0}", so types other than VIP and guild show only the
                    // number.
                    string textTag = "{0}";
                    string type = this.Perks.Type;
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
            int currentLevel = this.Perks != null ? this.Perks.CurrentLevel() : 1;
            int nextLevel = currentLevel + 1;
            int currentToNextLevelExp = 0;
            int expToNextLevel = 0;
            float progress = this.Perks != null ? this.Perks.Progress(out currentToNextLevelExp, out expToNextLevel) : 0.0f;
            // Clamps at the top level. With PossibleLevels 5 and current level 5, the labels show
            // 4 and 5 and the bar is full.
            if (this.Perks != null && this.Perks.PossibleLevels <= currentLevel)
            {
                nextLevel = this.Perks.PossibleLevels;
                currentLevel = nextLevel - 1;
                progress = 1f;
            }
            if (this._currentProgress != null)
            {
                if (this.Perks != null)
                {
                    string perkIcon = this._showPerkIcon ? QLTextIconGetter.GetPerkIcon(this._perksType) : string.Empty;
                    // For example, 120 of 500 earned shows the icon, then "120 / 500" as formatted
                    // by StatNumber. The icon part is empty when _showPerkIcon is off.
                    this._currentProgress.text = this.Perks.IsMaxLevelReached() ? Lexicon.GetByTextTag("I_VIP_STATUS_PERKS_MAX_LEVEL_REACHED") : string.Format("{0} {1} / {2}", perkIcon, StringFormatter.StatNumber(currentToNextLevelExp, false), StringFormatter.StatNumber(expToNextLevel, false));
                }
                else
                    this._currentProgress.text = string.Empty;
            }
            if (this._currentLevelLabel != null)
                this._currentLevelLabel.text = currentLevel.ToString();
            if (this._nextLevelLabel != null)
                this._nextLevelLabel.text = nextLevel.ToString();
            if (this._progress == null)
                return;
            // A full bar and a partial bar are set with different flag and duration arguments.
            if (progress >= 1.0)
                this._progress.SetValue(1f, false, 0.2f);
            else
                this._progress.SetValue(progress, true, 0.5f);
        }

        public void OnClickBtn()
        {
            if (this.Perks == null)
                return;
            // The popup resolves the perks again from this type string.
            PopupManager.Instance.ShowPopup(PopupType.Perks, new PerksPopupBehaviour.Config()
            {
                Type = this.Perks.Type
            }, null, null);
        }
    }
}
