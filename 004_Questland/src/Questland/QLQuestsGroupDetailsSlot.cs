/*
 * Fills one row of the quests group grid from a QuestsGroupQuest. Setup checks that the quest and
 * its hero progress exist, works out the done limit, completion and whether the group is active,
 * and then fills the labels, the progress bar and the icon in that order. The icon follows a
 * priority chain: a custom graphic, then a mob avatar, then, when a flag is set, an item icon or a
 * requirement panel, and finally a place icon. Only one of the Image, the spawned item icon and
 * the requirement slot is visible at a time, and each path hides the others because grid rows are
 * reused.
 */
using System;
using Tornelia.Stone.Extensions;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;
using WearableSlot = Questland.GearItem.EquipSlot;
using GearQuality = Questland.GearItem.ItemQuality;
using GearItemGroup = Questland.GearItem.ItemGroup;

namespace Questland
{
    public class QLQuestsGroupDetailsSlot : MonoBehaviour
    {
        /// <summary>
        /// Marked CanBeNull, and every use checks for null first.
        /// </summary>
        [SerializeField, CanBeNull] private TextMeshProUGUI _labelPointsToGet = null;
        [SerializeField, CanBeNull] private TextMeshProUGUI _labelCurrentPoints = null;
        [SerializeField] private TextMeshProUGUI _labelLimit = null;
        [SerializeField] private TextMeshProUGUI _labelQuestName = null;
       
        [SerializeField] private Image _questIcon = null;
        [SerializeField] private QLProgressBar _progressBar = null;
        [SerializeField] private Image _progressBarForeground = null;
        [SerializeField] private Color _progressBarNormalColor = Color.white;
        [SerializeField] private Color _progressBarDoneColor = Color.grey;
        [SerializeField] private Color _progressBarInactiveColor = Color.blue;
        [SerializeField] private QLButtonLoader _goButton = null;
        [SerializeField] private GameObject _finishedIcon = null;
        [SerializeField] private Image _imageBackground = null;
        [SerializeField] private Sprite _normalBackgroundSprite = null;
        [SerializeField] private Sprite _doneBackgroundSprite = null;
        /// <summary>
        /// Text tags resolved through Lexicon; several of them take numeric format arguments.
        /// </summary>
        [SerializeField] private string _pointsPerTaskTextTag = String.Empty;
        [SerializeField] private string _obtainedPointsTextTag = String.Empty;
        [SerializeField] private string _obtainedPointsNoLimitTextTag = String.Empty;
        [SerializeField] private string _limitValueTextTag = String.Empty;
        [SerializeField] private string _unlimitedTextTag = String.Empty;
        [SerializeField] private string _buttonGoNormalTextTag = String.Empty;
        [SerializeField] private string _buttonGoFindThemAllTextTag = String.Empty;
        [SerializeField] private Color _pointsNormalColor = Color.black;
        [SerializeField] private Color _pointsCompletedColor = Color.black;
        [SerializeField, CanBeNull] private QLQuestEventRequirementSlot _requirementSlot = null;

        [Space] [Header("Tutorial")]
        [SerializeField] private TutorialElementBehaviour _tutorialElement = null;
        
        /// <summary>
        /// Set only after validation succeeds, and the icon and tutorial helpers read it.
        /// </summary>
        public QuestsGroupQuest EventQuest { get; private set; } = null;
        /// <summary>
        /// Created on first use under _questIcon and reused afterwards.
        /// </summary>
        private QLItemIcon _spawnedIcon = null;

        public void Setup(QuestsGroupQuest eventQuest)
        {
            if (eventQuest == null)
            {
                GLog.Error("QLQuestsGroupDetailsSlot Setup: QuestsGroupQuest is null");
                return;
            }

            var group = eventQuest.HeroQuestsGroup;
            var groupQuest = eventQuest.HeroQuestsGroupQuest;
            if (group == null)
            {
                GLog.Error("QLQuestsGroupDetailsSlot Setup: Hero quests group is null");
                return;
            }
            if (groupQuest == null)
            {
                GLog.Error("QLQuestsGroupDetailsSlot Setup: Hero quests group quest is null");
                return;
            }
            EventQuest = eventQuest;
            SetupTutorialElement();
            var limit = eventQuest.DoneLimit;
            var currentDoneAmount = eventQuest.HeroQuestsGroupQuest.CompletedTimes;
            // Completion needs a positive limit: a limit of 5 with 5 done is completed, while a
            // limit of 0 means unlimited and is never completed.
            var isCompleted = limit > 0 && currentDoneAmount >= limit;
            // A quest counts as inactive when its group is missing or not active.
            var isActive = eventQuest.QuestsGroup != null && eventQuest.QuestsGroup.IsActive;
            
            SetupContent(eventQuest, limit, isCompleted, isActive);
            SetupProgressBar(eventQuest, limit, currentDoneAmount, isCompleted, isActive);
            SetupIcon();
        }

        private void SetupContent(QuestsGroupQuest eventQuest, long limit, bool isCompleted, bool isActive)
        {
            var pointsPerTask = eventQuest.PointsReward;
            // Points earned so far: 3 completions of a 20-point task gives 60.
            var obtainedPoints = eventQuest.HeroQuestsGroupQuest.CompletedTimes * pointsPerTask;
            if (_labelPointsToGet != null)
            {
                _labelPointsToGet.SetText(Lexicon.GetByTextTag(_pointsPerTaskTextTag, pointsPerTask));    
            }
            
            // The description is uppercased, its tags are parsed with the label colour, and
            // amounts are then lowercased again.
            _labelQuestName.text = StringFormatter.FindAndChangeAmountToLowerCase(StringFormatter.ParseTags(eventQuest.Quest.Description.ToUpper(), _labelQuestName.color));

            // The maximum points the quest can give, for example 5 × 20 = 100, shown next to the
            // points already earned.
            var pointsLimit = eventQuest.DoneLimit * eventQuest.PointsReward;
            
            // Only daily groups recolour the point labels by completion.
            if (eventQuest.QuestsGroup != null && eventQuest.QuestsGroup.GroupType == QuestsGroupType.Daily)
            {
                var pointsColor = isCompleted ? _pointsCompletedColor : _pointsNormalColor;
                if (_labelPointsToGet != null)
                {
                    _labelPointsToGet.color = pointsColor;
                }
                if (_labelCurrentPoints != null)
                {
                    _labelCurrentPoints.color = pointsColor;
                }
            }
            
            // Unlimited and completed quests use the no-limit text with the earned points only.
            // SetupProgressBar runs later and sets the foreground colour again, so its choice is
            // the one shown.
            if (limit <= 0 || isCompleted)
            {
                if (_labelCurrentPoints)
                {
                    _labelCurrentPoints.text = Lexicon.GetByTextTag(_obtainedPointsNoLimitTextTag, obtainedPoints);
                }
                _progressBarForeground.color = _progressBarDoneColor;
            }
            else
            {
                if (_labelCurrentPoints != null)
                {
                    _labelCurrentPoints.text = Lexicon.GetByTextTag(_obtainedPointsTextTag, obtainedPoints, pointsLimit);
                }
                _progressBarForeground.color = _progressBarNormalColor;
            }

            // The go button appears only for unfinished quests in an active group.
            _goButton.gameObject.SetActive(isCompleted == false && isActive);
            _finishedIcon.SetActive(isCompleted);
        
            // Reset to the normal sprite first so that a reused row does not keep a previous
            // quest's done background.
            _imageBackground.sprite = _normalBackgroundSprite;
            if (isCompleted)
            {
                _imageBackground.sprite = _doneBackgroundSprite;
            }
            
            var quest = eventQuest.Quest;
            var goButtonTextTag = quest.ShouldShowFindThemAll() ? _buttonGoFindThemAllTextTag : _buttonGoNormalTextTag;
            _goButton.UpdateContent(Lexicon.GetByTextTag(goButtonTextTag));

        }

        private void SetupTutorialElement()
        {
            if (_tutorialElement != null)
            {
                var groupId = EventQuest.QuestsGroup?.GroupID ?? 0;
                // Packs group and quest into one number: group 7 and quest 42 give 70042, and the
                // values stay distinct as long as quest IDs are below 10000.
                _tutorialElement.UserData = groupId * 10000 + EventQuest.QuestID;
            }
        }

        private void SetupProgressBar(QuestsGroupQuest eventQuest, long limit, long currentDoneAmount,
            bool isCompleted, bool isActive)
        {
            // A limit of zero or less hides the bar and shows the unlimited text.
            if (limit <= 0)
            {
                _labelLimit.text = Lexicon.GetByTextTag(_unlimitedTextTag);
                _progressBar.gameObject.SetActive(false);
            }
            else
            {
                _labelLimit.text = Lexicon.GetByTextTag(_limitValueTextTag, currentDoneAmount, eventQuest.DoneLimit);
                _progressBar.gameObject.SetActive(true);
                // The cast makes this a float division: 3 done of 5 gives 0.6, where integer
                // division would give 0.
                _progressBar.Value = (float)currentDoneAmount/limit;            
            }
            
            // Completion takes precedence over inactivity, and inactivity takes precedence over
            // the normal colour.
            if (isCompleted)
            {
                _progressBarForeground.color = _progressBarDoneColor;
            }
            else if (isActive == false)
            {
                _progressBarForeground.color = _progressBarInactiveColor;
            }
            else
            {
                _progressBarForeground.color = _progressBarNormalColor;
            }
        }

        private void SetupIcon()
        {
            // Checked in priority order: a custom icon ID, a mob graphic, the required-item flag,
            // and finally the place icon.
            if (EventQuest.Quest.CustomIconGraphicsID > 0)
            {
                SetupCustomIcon(EventQuest.Quest.CustomIconGraphicsID);
            }
            else if (EventQuest.Quest.CustomMobGraphicsID > 0)
            {
                SetupMobAvatar(EventQuest.Quest.CustomMobGraphicsID);
            }
            else if (GameMaster.Flags.QuestEventRequiredItemIcon)
            {
                SetupRequiredIcon();
            }
            else
            {
                SetupPlaceIcon();
            }
        }

        private void SetupCustomIcon(int graphicsId)
        {
            // The sprite arrives in a callback, so destruction is checked there; the Image is
            // enabled right away and shows its old sprite until the load completes.
            ResourceLoader.LoadSpriteWithCache(graphicsId, sprite =>
            {
                if (this != null)
                {
                    _questIcon.sprite = sprite;    
                }
            });
            _questIcon.enabled = true;
        }

        private void SetupMobAvatar(int graphicsId)
        {
            ResourceLoader.LoadMonsterAvatar(graphicsId, sprite =>
            {
                if (this != null)
                {
                    _questIcon.sprite = sprite;    
                }
            });
            _questIcon.enabled = true;
        }

        private void SetupRequiredIcon()
        {
            // A required item template takes precedence over the requirement panel.
            if (EventQuest.Quest.RequiredItemTemplateID > 0)
            {
                SetupRequiredIconByTemplateId(EventQuest.Quest.RequiredItemTemplateID);
                return;
            }

            if (_requirementSlot != null && GameMaster.Flags.QuestEventRequirementIcon)
            {
                // The requirement panel is used only if at least one target criterion is set;
                // otherwise the code falls back to the place icon.
                if (EventQuest.Quest.TargetWearableSlot != WearableSlot.None
                    || EventQuest.Quest.TargetQuality != GearQuality.None
                    || EventQuest.Quest.TargetItemGroup != GearItemGroup.None
                    || EventQuest.Quest.TargetEmblemID > 0)
                {
                    _requirementSlot.gameObject.ChangeActive(true);
                    _questIcon.enabled = false;
                    if (_spawnedIcon != null)
                    {
                        _spawnedIcon.gameObject.ChangeActive(false);
                    }
                    _requirementSlot.Setup(new QLQuestEventRequirementSlot.Config
                    {
                        quality = EventQuest.Quest.TargetQuality,
                        itemGroup = EventQuest.Quest.TargetItemGroup,
                        slot = EventQuest.Quest.TargetWearableSlot,
                        emblemId = EventQuest.Quest.TargetEmblemID
                    });
                    return;
                }
            }
            
            SetupPlaceIcon();
        }

        private void SetupRequiredIconByTemplateId(uint templateId)
        {
            // Spawned under _questIcon's transform; if the created object has no QLItemIcon,
            // nothing is shown and the method returns.
            if (_spawnedIcon == null)
            {
                var go = ResourceLoader.CreateIconOptimized(_questIcon.transform, QLItemIconElements.Level);
                var icon = go.GetComponent<QLItemIcon>();
                if (icon != null)
                {
                    _spawnedIcon = icon;
                }
            }

            if (_spawnedIcon == null)
            {
                return;
            }

            // Resolves which template to draw: for hero parts it is the part found for the
            // template, for key parts it is the item that the key part's combine effect produces,
            // and when neither gives a result the given template is used.
            var itemTemplateId = (uint)0;
            if (EventQuest.Quest.TargetPlace == Place.HeroParts)
            {
                var part = GameMaster.World.ItemTemplates.FindPartForTemplateID(templateId);
                if (part != null)
                {
                    itemTemplateId = part.ID;
                }
            }
            else if (EventQuest.Quest.TargetPlace == Place.HeroItemsKeyparts)
            {
                var keyPartItem = GearItem.CreateItem(templateId);
                if (keyPartItem != null)
                {
                    var combineEffectResult = GearItem.GetCombineEffectResult(keyPartItem.Effect);
                    itemTemplateId = GameMaster.World.ItemTemplates.GetTemplate(combineEffectResult);
                }
            }

            if (itemTemplateId == 0)
            {
                itemTemplateId = templateId;
            }
            
            var gearItem = GearItem.CreateItem(itemTemplateId);
            if (gearItem == null)
            {
                return;
            }
            var iconConfig = new QLItemIcon.Config
            {
                Item = gearItem,
                IconSize = 64,
                ShowAmountInPreview = false,
                ShowLevel = false,
                ShowEnhance = false,
                ShowBoost = false
            };
            // Resets the 0.8 scale that SetupPlaceIcon applies.
            _questIcon.transform.localScale = Vector3.one;
            _spawnedIcon.gameObject.ChangeActive(true);
            _spawnedIcon.Set(iconConfig);
            // Only the Image component is disabled, so the spawned icon, a child of its transform,
            // stays visible.
            _questIcon.enabled = false;
            if (_requirementSlot != null)
            {
                _requirementSlot.gameObject.ChangeActive(false);
            }
        }

        private void SetupPlaceIcon()
        {
            // Loads the icon for the quest's target place and location into _questIcon.
            ResourceLoader.GetQuestIcon(EventQuest.Quest.TargetPlace, EventQuest.Quest.TargetLocation, _questIcon);

            if (_questIcon != null)
            {
                if (_requirementSlot != null)
                {
                    _requirementSlot.gameObject.ChangeActive(false);
                }

                _questIcon.enabled = true;
                if (_spawnedIcon != null)
                {
                    _spawnedIcon.gameObject.ChangeActive(false);
                }
                _questIcon.transform.localScale = Vector3.one * 0.8f;

                if (_questIcon.sprite != null)
                {
                    // Sizes the image to the sprite's own pixel rect so it is not stretched.
                    _questIcon.rectTransform.SetUIWidth(_questIcon.sprite.rect.width);
                    _questIcon.rectTransform.SetUIHeight(_questIcon.sprite.rect.height);
                }
            }
        }

        public void GoToQuestPlace()
        {
            EventQuest.Quest.Go();
        }

        public void ShowDetailsPopup()
        {
            PopupManager.Instance.ShowPopup(PopupType.QuestCriterium);
        }
    }
}
