/*
 * Fills one quest row of a quest event from an EventQuest. Setup writes the reward points, the
 * description, the points earned, the completion limit with its progress bar, the go button, the
 * finished mark, and the state colours and background, then picks an icon. Game flags choose
 * between a required-item icon, a requirement slot built from the quest criterion, and a place
 * icon, and each mode hides the others. GoToQuestPlace reads the _eventQuest stored by Setup. The
 * spawned item icon is created lazily and reused when the row is set up again.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLQuestEventDetailsSlot : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI _labelPointsToGet;

        [SerializeField] private TextMeshProUGUI _labelCurrentPoints;

        [SerializeField] private TextMeshProUGUI _labelLimit;

        [SerializeField] private TextMeshProUGUI _labelQuestName;

        [SerializeField] private Image _questIcon;

        [SerializeField] private QLProgressBar _progressBar;

        [SerializeField] private HorizontalOrVerticalLayoutGroup _progressBarLayoutGroup;

        [SerializeField] private Image _progressBarForeground;

        [SerializeField] private Color _progressBarNormalColor;

        [SerializeField] private Color _progressBarDoneColor;

        [SerializeField] private Color _progressBarInactiveColor;

        [SerializeField] private GameObject _goButton;

        [SerializeField] private GameObject _finishedIcon;

        [SerializeField] private Image _imageBackground;

        [SerializeField] private Sprite _normalBackgroundSprite;

        [SerializeField] private Sprite _doneBackgroundSprite;


        [SerializeField] private Color _limitTextNormalColor;

        [SerializeField] private Color _limitTextCompletedColor;

        [SerializeField] private Color _pointsTextNormalColor;

        [SerializeField] private Color _pointsTextCompletedColor;

        [SerializeField] private QLQuestEventRequirementSlot _requirementSlot;

        private EventQuest _eventQuest;

        private QLItemIcon _spawnedIcon;

        public void Setup(EventQuest eventQuest) {
            _eventQuest = eventQuest;

            // This is the reward amount earned per completion; the points label multiplies it by
            // the completion count.
            var pointsToAdd = eventQuest.Quest.RewardLoot.Amount;
            _labelPointsToGet.SetText(Lexicon.GetByTextTag("T_POINTS_SC", pointsToAdd));
            _labelQuestName.text = StringFormatter.FindAndChangeAmountToLowerCase(
                StringFormatter.ParseTags(eventQuest.Quest.Criterium.Description.ToUpper(), _labelQuestName.color));

            // currentPoints holds the completion count, not points, and drives the limit text and
            // the progress bar. The label shows count times reward, so 3 completions of a 50-point
            // quest read 150 while the limit is compared with 3.
            var currentPoints = 0;
            if(eventQuest.HeroMiniEvent != null && eventQuest.HeroMiniEventQuest != null) {
                currentPoints = (int) eventQuest.HeroMiniEventQuest.CompletedTimes;
                var points = (int) (eventQuest.HeroMiniEventQuest.CompletedTimes * pointsToAdd);
                _labelCurrentPoints.text = points.ToString();
            }
            else {
                _labelCurrentPoints.text = "0";
            }

            var questLimit = eventQuest.Quest.QuestLimit;
            _labelCurrentPoints.color = _pointsTextNormalColor;
            // A limit of zero or below means unlimited and never counts as completed. With a limit
            // of 5, the row counts as completed from 5 completions on.
            var limitCompleted = questLimit > 0 && currentPoints >= questLimit;
            if(questLimit <= 0) {
                _labelLimit.text = Lexicon.GetByTextTag("T_QUEST_EVENT_LIMIT_UNLIMITED", currentPoints,
                    eventQuest.Quest.QuestLimit);
                _labelLimit.color = _limitTextNormalColor;
                _progressBar.gameObject.SetActive(false);
                // The layout input is recalculated after toggling the bar so that the layout
                // group's vertical size follows the bar's visibility.
                _progressBarLayoutGroup.CalculateLayoutInputVertical();
            }
            else {
                if(limitCompleted) {
                    _labelLimit.text = Lexicon.GetByTextTag("T_QUEST_EVENT_LIMIT_COMPLETED", currentPoints,
                        eventQuest.Quest.QuestLimit);
                    _labelLimit.color = _limitTextCompletedColor;
                    _labelCurrentPoints.color = _pointsTextCompletedColor;
                }
                else {
                    _labelLimit.text = Lexicon.GetByTextTag("T_QUEST_EVENT_LIMIT", currentPoints,
                        eventQuest.Quest.QuestLimit);
                    _labelLimit.color = _limitTextNormalColor;
                }

                _progressBar.gameObject.SetActive(true);
                _progressBarLayoutGroup.CalculateLayoutInputVertical();
                // Float division gives the fill fraction: 2 of 5 gives 0.4. The value is not
                // clamped here, so a count above the limit passes a value over 1.
                _progressBar.Value = (float) currentPoints / questLimit;
            }

            var miniEventActive = eventQuest.MiniEvent.IsActive;
            // The go button shows only while the limit is still open and the mini event is active;
            // the finished mark shows only when the limit is reached.
            _goButton.SetActive(!limitCompleted && miniEventActive);
            _finishedIcon.SetActive(limitCompleted);

            // Reset to the normal sprite first because a reused row may still show the done
            // sprite. Completion takes precedence over inactivity, and inactivity changes only the
            // bar colour.
            _imageBackground.sprite = _normalBackgroundSprite;

            if(limitCompleted) {
                _progressBarForeground.color = _progressBarDoneColor;
                _imageBackground.sprite = _doneBackgroundSprite;
            }
            else if(!miniEventActive) {
                _progressBarForeground.color = _progressBarInactiveColor;
            }
            else {
                _progressBarForeground.color = _progressBarNormalColor;
            }

            SetupIcon();
        }

        private void SetupIcon() {
            if(GameMaster.Flags.QuestEventRequiredItemIcon) {
                SetupRequiredIcon();
            }
            else {
                SetupPlaceIcon();
            }
        }

        private void SetupRequiredIcon() {
            // A positive required template id means a specific item is needed. Otherwise the
            // criterion's slot, quality, group or emblem may be shown instead.
            if(_eventQuest.Quest.RequiredItemTplId > 0) {
                // Created once under the quest icon's transform and then kept. If the created
                // object lacks a QLItemIcon, _spawnedIcon stays null and the method returns
                // without changing the row's icon.
                if(_spawnedIcon == null) {
                    var icon = ResourceLoader.CreateIcon(_questIcon.transform);
                    var iconComponent = icon.GetComponent<QLItemIcon>();
                    if(iconComponent != null)
                        _spawnedIcon = iconComponent;
                }

                if(_spawnedIcon == null)
                    return;

                // Zero means no substitute template was found; in that case it is replaced by the
                // required template id below.
                var itemTemplateId = 0u;

                // For hero parts, the icon uses the template returned by FindPartForTemplateID for
                // the required id.
                if(_eventQuest.Quest.Criterium.Place == Place.HeroParts) {
                    var parentTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(_eventQuest.Quest
                        .RequiredItemTplId);
                    if(parentTemplate != null) {
                        itemTemplateId = parentTemplate.ID;
                    }
                }
                else if(_eventQuest.Quest.Criterium.Place == Place.HeroItemsKeyparts) {
                    // For key parts, a temporary item of the required template is built only to
                    // read its Effect. GetCombineEffectResult maps that effect, and the template
                    // of the result is shown.
                    var fakeGearItem = GearItem.CreateItem(_eventQuest.Quest.RequiredItemTplId, 0);
                    if(fakeGearItem != null) {
                        var requiredGearEffect = GearItem.GetCombineEffectResult(fakeGearItem.Effect);
                        itemTemplateId = GameMaster.World.ItemTemplates.GetTemplate(requiredGearEffect);
                    }
                }

                if(itemTemplateId == 0) {
                    itemTemplateId = _eventQuest.Quest.RequiredItemTplId;
                }

                var gearItem = GearItem.CreateItem(itemTemplateId, 0);
                if(gearItem == null)
                    return;

                // A bare 64-pixel icon with the amount, level, enhance and boost markers all
                // hidden.
                var iconConfig = new QLItemIcon.Config {
                    Item = gearItem,
                    IconSize = 64,
                    ShowAmountInPreview = false,
                    ShowLevel = false,
                    ShowEnhance = false,
                    ShowBoost = false
                };

                // Resetting the scale to 1 undoes the 0.8 that SetupPlaceIcon sets when a row
                // switches mode. Disabling only the Image component hides the place sprite while
                // the child item icon stays visible.
                _questIcon.transform.localScale = Vector3.one;
                _spawnedIcon.gameObject.ChangeActive(true);
                _spawnedIcon.Set(iconConfig);
                _questIcon.enabled = false;
                _requirementSlot.gameObject.ChangeActive(false);
            }
            else {
                // A second flag allows the requirement slot when the criterion names any slot,
                // quality, group or emblem. If it names none, the row falls through to the place
                // icon.
                if(GameMaster.Flags.QuestEventRequirementIcon) {
                    if(_eventQuest.Quest.Criterium.Slot != GearItem.EquipSlot.Unknown ||
                       _eventQuest.Quest.Criterium.Quality != GearItem.ItemQuality.Invalid ||
                       _eventQuest.Quest.Criterium.Group != GearItem.ItemGroup.Unknown ||
                       _eventQuest.Quest.Criterium.EmblemId > 0) {
                        _requirementSlot.gameObject.ChangeActive(true);
                        _questIcon.enabled = false;
                        if(_spawnedIcon != null)
                            _spawnedIcon.gameObject.ChangeActive(false);
                        _requirementSlot.Setup(new QLQuestEventRequirementSlot.Config {
                            quality = _eventQuest.Quest.Criterium.Quality,
                            itemGroup = _eventQuest.Quest.Criterium.Group,
                            slot = _eventQuest.Quest.Criterium.Slot,
                            emblemId = _eventQuest.Quest.Criterium.EmblemId
                        });
                        return;
                    }
                }

                SetupPlaceIcon();
            }
        }

        private void SetupPlaceIcon() {
            ResourceLoader.GetQuestIcon(_eventQuest.Quest.Criterium.Place, _eventQuest.Quest.Criterium.BattleLocation,
                _questIcon);

            if(_questIcon != null) {
                _requirementSlot.gameObject.ChangeActive(false);
                _questIcon.enabled = true;
                if(_spawnedIcon != null)
                    _spawnedIcon.gameObject.ChangeActive(false);

                // Place icons are drawn at 0.8 scale, with the rect resized to the width and
                // height of the sprite's own rect.
                _questIcon.transform.localScale = Vector3.one * 0.8f;

                if(_questIcon.sprite != null) {
                    _questIcon.rectTransform.SetUIWidth(_questIcon.sprite.rect.width);
                    _questIcon.rectTransform.SetUIHeight(_questIcon.sprite.rect.height);
                }
            }
        }


        /// <summary>
        /// Delegates to the criterion's Go; _eventQuest is null until Setup has run.
        /// </summary>
        public void GoToQuestPlace() {
            _eventQuest.Quest.Criterium.Go();
        }
    }
}
