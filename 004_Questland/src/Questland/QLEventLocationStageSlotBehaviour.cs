/*
 * Draws one stage entry in an event location grid: the stage's name, number, energy cost, earned
 * stars, lock state and icon for a given difficulty. SetSlot stores the stage and difficulty and
 * then refreshes each part in turn. When the stage is null or the difficulty is Unknown, each part
 * falls back to empty text, no stars or locked. The stage icon loads asynchronously and fades in
 * unless it came from the cache. Clicking opens the stage info popup only for an unlocked stage.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Questland
{
    public class QLEventLocationStageSlotBehaviour : MonoBehaviour
    {
        private const string COST_TAG = "I_COST";

        private BattleStage _stage;
        private BattleDifficulty _difficulty;


        [SerializeField]
        private TextMeshProUGUI _stageName;

        [SerializeField]
        private TextMeshProUGUI _costText;

        [SerializeField]
        private TextMeshProUGUI _currentStageNumber;

        [SerializeField]
        private List<SwitchBehaviour> _stars;

        [SerializeField]
        private SwitchBehaviour _isLocked;

        [SerializeField]
        private Image _spawnedIcon;

        /// <summary>
        /// Fade-in tween of the icon, kept so it can be stopped when the slot is cleared or the
        /// icon comes from cache.
        /// </summary>
        private TweenBase _spawnedIconAnim;

        /// <summary>
        /// Only warns on a null stage or an Unknown difficulty; the setup methods below still run
        /// and show their empty states.
        /// </summary>
        public void SetSlot(BattleStage stage, BattleDifficulty difficulty)
        {
            _difficulty = difficulty;

            if (_difficulty == BattleDifficulty.Unknown)
            {
                GLog.Warning("Difficulty is unknown");
            }

            _stage = stage;

            if (_stage == null)
            {
                GLog.Warning("Stage is null");
            }

            SetupStageName();
            SetupStageCurrencyCost();
            SetupStars();
            SetupLock();
            SetupStageNumber();
            SetupstageIcon();
        }

        private void SetupStageNumber()
        {
            if (_stage == null)
            {
                _currentStageNumber.text = string.Empty;
                return;
            }

            _currentStageNumber.text = _stage.StageNumber.ToString();
        }

        private void SetupLock()
        {
            if (_stage == null || _difficulty == BattleDifficulty.Unknown)
            {
                _isLocked.SetValue(true, false);
                return;
            }

            // Locked shows only when the stage is not unlocked for this difficulty as an event
            // stage.
            _isLocked.SetValue(!_stage.IsUnlocked(_difficulty, isEvent: true), false);
        }

        private void SetupStageName()
        {
            if (_stage == null)
            {
                _stageName.text = string.Empty;
                return;
            }

            _stageName.text = _stage.Name;
        }

        private void SetupStageCurrencyCost()
        {
            if (_stage == null || _difficulty == BattleDifficulty.Unknown)
            {
                _costText.text = string.Empty;
                return;
            }

            var battleCost = _stage.GetBattleCost(_difficulty);
            // The energy icon string and the cost are joined and passed into the cost text tag.
            _costText.text = Lexicon.GetByTextTag(COST_TAG, QLTextIconGetter.GetIconString(QLTextIconType.BattleEventEnergy) + battleCost);
        }

        private void SetupStars()
        {
            if (_stage == null || _difficulty == BattleDifficulty.Unknown)
            {
                for (int i = 0, iMax = _stars.Count; i < iMax; ++i)
                {
                    SwitchBehaviour star = _stars[i];
                    star.SetValue(false, false);
                }

                return;
            }

            // Switches on the first ownedStars stars, animated. With 2 owned and 3 switches, the
            // result is on, on, off.
            int ownedStars = _stage.GetOwnedStars(_difficulty);

            for (int i = 0, iMax = _stars.Count; i < iMax; ++i)
            {
                SwitchBehaviour star = _stars[i];
                star.SetValue(ownedStars > i, true);
            }
        }

        private void SetupstageIcon()
        {
            // Hidden at once so a previous stage's icon is not seen while the new one loads.
            _spawnedIcon.SetAlpha(0f);

            if (_stage == null)
            {
                StopIconAnim();

                _spawnedIcon.sprite = null;
                return;
            }

            _spawnedIcon.sprite = null;

            ResourceLoader.LoadStageIcon(_stage.Image, _stage.BattleLocationID, (sprite, locationID, fromCache) =>
            {
                // The slot can be given another stage, or be destroyed, before the load finishes.
                // A sprite whose location id no longer matches the current stage is dropped.
                if (this == null || this.Destroyed() || _stage == null || _stage.BattleLocationID != locationID)
                {
                    return;
                }

                _spawnedIcon.sprite = sprite;

                // A cached sprite appears at once; a freshly loaded one fades in over 0.2 s.
                if (fromCache)
                {
                    _spawnedIcon.SetAlpha(1f);
                    StopIconAnim();
                }
                else
                {
                    _spawnedIconAnim = new TweenImageAlpha(_spawnedIcon, 0f, 1f)
                    {
                        Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
                        Time = 0.2f
                    };

                    _spawnedIconAnim.Play();
                }
            });
        }

        private void StopIconAnim()
        {
            if (_spawnedIconAnim != null)
            {
                _spawnedIconAnim.Stop();
                // Removed from the tween manager as well as stopped, and the field cleared, so the
                // method can be called safely more than once.
                TweensManager.RemoveAnimation(_spawnedIconAnim);
                _spawnedIconAnim = null;
            }
        }

        /// <summary>
        /// Does nothing for a missing stage, an Unknown difficulty or a locked stage.
        /// </summary>
        public void OnClick()
        {
            if (_stage == null)
            {
                GLog.Warning("Can't display stage popup, _stage is null in event stage slot");
                return;
            }

            if (_difficulty == BattleDifficulty.Unknown)
            {
                GLog.Warning("Can't display stage info popup, difficulty is Unknown");
                return;
            }

            if (_stage.IsUnlocked(_difficulty, isEvent: true) == false)
            {
                return;
            }

            var config = new QLStageListInfoPopup.Config
            {
                LocationID = _stage.BattleLocationID,
                StageNumber = _stage.StageNumber,
                Difficulty = _difficulty,
                IsEvent = true,
            };
            
            // Checked just before opening, so repeated clicks do not stack a second stage info
            // popup.
            if (PopupManager.Instance.IsPopupVisible(PopupType.BattleStageInfo))
            {
                GLog.Stat("Skipping opening battle stage info popup, it's already marked as opened");
                return;
            }

            PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, config);
        }
    }
}
