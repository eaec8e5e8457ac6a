/*
 * Fills one quest row from a Quest: the title, the description, the completed/required counter and
 * bar, the go button, the place label, the quest icon, the difficulty stars and, optionally, a
 * required-item icon. SetRequirement caches the quest's criterium, which GoToQuest later uses, so
 * it must run first. The required-item icon is created on first need and reused on later calls.
 * Feature flags and the criterium's place decide which item template that icon shows.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLQuestCriterium : ExtendedMonoBehaviour
    {
        public TextMeshProUGUI _title;
        public TextMeshProUGUI _info;
        public TextMeshProUGUI _progressLabel;
        public TextMeshProUGUI _placeLabel;
        public QLProgressBar _progressBar;

        public QLButtonLoader _goButton;
        public Image _questIcon;
        public List<GameObject> _stars;

        [Header("Quest item icon")]
        [SerializeField] private Transform _iconParent;
        [SerializeField] private HorizontalLayoutGroup _iconAndNameLayout;

        private Quest.CriteriumInfo _criterium;
        private BattleDifficulty _difficulty;
        private QLItemIcon _requiredItemIcon;

        public void SetRequirement(Quest quest, int requirementIndex)
        {
            _criterium = quest.Criterium;
            _difficulty = quest.Difficulty;

            _info.text = _criterium.Description.ToUpper().ParseTags(_info.color).FindAndChangeAmountToLowerCase();
            _title.text = quest.Name.ToUpper();
            // Shows raw counts, e.g. "3/4".
            _progressLabel.text = _criterium.CompletedValue + "/" + _criterium.RequiredValue;

            

            // Otherwise the bar gets the ratio, e.g. 3 of 4 gives 0.75; QLProgressBar clamps to
            // 0..1, so counts above the requirement still show a full bar.
            if (_criterium.CompletedValue == _criterium.RequiredValue)
            {
                _progressBar.Value = 1;
            }
            else
            {
                _progressBar.Value = (float)_criterium.CompletedValue / _criterium.RequiredValue;
            }

            // The go button is hidden once the requirement is met; the check below can hide it
            // further.
            _goButton.gameObject.SetActive(_criterium.CompletedValue < _criterium.RequiredValue);
            if (_goButton.gameObject.activeSelf)
            {
                // The button stays visible for any known place other than Battle, or for Battle
                // only when a battle location is also known.
                var active = (_criterium.Place != Place.Unknown && _criterium.Place != Place.Battle) || 
                          (_criterium.Place == Place.Battle && _criterium.BattleLocation != BattleLocationType.Unknown); 
                // some conditions cant be set (locked settings), dont show befor go
                _goButton.gameObject.SetActive(active);
                // The label is updated even when the line above just hid the button.
                _goButton.UpdateContent(Lexicon.Get(LexiconTags.B_GO), 0, QLTextIconType.ArrowRight);
            }


            // The lookup is done once for both branches below and may return null.
            BattleLocation battleLocation = GameMaster.World.BattleLocations.GetBattleLocationByType(_criterium.BattleLocation);

            // With a stage, the label takes two lines, the location name and then the stage word
            // with its number, e.g. "NAME\n<stage> 5". A null lookup empties the label, and an
            // unknown location with a non-null lookup falls back to the place name.
            if (_criterium.StageNumber > 0)
            {
                if(battleLocation == null)
                {
                    _placeLabel.text = string.Empty;
                }
                else
                {
                    _placeLabel.text = _criterium.BattleLocation == BattleLocationType.Unknown ?
                  Lexicon.GetPlace(_criterium.Place) :
                  battleLocation.Name.ToUpper() + "\n" + Lexicon.Get(LexiconTags.T_STAGE) + " " + _criterium.StageNumber;
                }
               

            }
            else
            {
                // Without a stage, a known BattleLocation is used directly; a failed lookup
                // falls back to the place name.
                _placeLabel.text = _criterium.BattleLocation == BattleLocationType.Unknown || battleLocation == null ?
                    Lexicon.GetPlace(_criterium.Place) :
                    battleLocation.Name.ToUpper();
            }


            // The icon is chosen from both the place and the battle location and written into
            // _questIcon.
            ResourceLoader.GetQuestIcon(_criterium.Place, _criterium.BattleLocation, _questIcon);
            SetDifficultyStars();

            #region Quest item icon
            // With the flag off, the item icon's parent is hidden instead.
            if (GameMaster.Flags.QuestRequiredItemIcon)
            {
                SetRequiredItemIcon(quest);
            }
            else
            {
                //disable parent instead of icon due to layout anchors problem
                if(_iconParent != null)
                    _iconParent.gameObject.ChangeActive(false);
            }
            #endregion
        }

        /// <summary>
        /// _stars must hold at least three entries, or indexing throws.
        /// </summary>
        private void SetDifficultyStars()
        {
            // Stars accumulate with difficulty: Normal lights one, Hard two, Hell three; lower
            // difficulties light none.
            _stars[0].SetActive((int)_difficulty >= (int)BattleDifficulty.Normal);
            _stars[1].SetActive((int)_difficulty >= (int)BattleDifficulty.Hard);
            _stars[2].SetActive((int)_difficulty >= (int)BattleDifficulty.Hell);
        }

        private void SetRequiredItemIcon(Quest quest)
        {
            if (_iconParent == null)
                return;

            // The parent's visibility follows whether the quest requires an item at all.
            _iconParent.gameObject.ChangeActive(quest.RequiredItemTplId != 0);

            if (quest.RequiredItemTplId > 0)
            {
                //create icon
                if (_requiredItemIcon == null)
                {
                    // The icon is instantiated only once, and later calls reuse it under the same
                    // parent.
                    var instance = ResourceLoader.CreateIcon(_iconParent);
                    var icon = instance.GetComponent<QLItemIcon>();
                    if (icon != null)
                    {
                        _requiredItemIcon = icon;
                    }
                }

                if (_requiredItemIcon == null)
                    return;

                uint itemToBuild = 0;

                // V2 can show the item to build instead of the required one. For HeroParts it is
                // the part template matching the required ID, and for HeroItemsKeyparts it is the
                // template for the combine result of the required item's effect. Any lookup that
                // yields nothing leaves 0, which falls back to the required ID.
                if (GameMaster.Flags.QuestRequiredItemIconV2)
                {
                    //find item to build in q(it depends on where the item will be crafted)
                    if(quest.Criterium.Place == Place.HeroParts)
                    {
                        //find part
                        var itemTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(quest.RequiredItemTplId);
                        if(itemTemplate != null)
                        {
                            itemToBuild = itemTemplate.ID;
                        }
                    }
                    else if (quest.Criterium.Place == Place.HeroItemsKeyparts)                    
                    {
                        //find item effect after combine
                        GearItem item = GearItem.CreateItem(quest.RequiredItemTplId);
                        if(item != null)
                        {
                            var nextTier = GearItem.GetCombineEffectResult(item.Effect);
                            itemToBuild = GameMaster.World.ItemTemplates.GetTemplate(nextTier);
                        }
                    }

                    //found item to show (not part or lower tier)
                    if (itemToBuild == 0)
                    {
                        itemToBuild = quest.RequiredItemTplId;
                    }
                }
                else
                {
                    itemToBuild = quest.RequiredItemTplId;
                }
                //find template
                var gearItem = GearItem.CreateItem(itemToBuild);

                // If no item can be created from the template, the icon keeps whatever it showed
                // before.
                if (gearItem == null)
                    return;

                // 65 is the icon size passed to the item icon config.
                var config = new QLItemIcon.Config { Item = gearItem, IconSize = 65 };
                _requiredItemIcon.Set(config);
            }

            // Forces the icon-and-name layout to resize now, so showing or hiding the icon reflows
            // the row at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_iconAndNameLayout.transform as RectTransform);
        }

        /// <summary>
        /// Relies on the criterium cached by SetRequirement.
        /// </summary>
        public void GoToQuest()
        {
            GoToPlace();
        }

        private void GoToPlace()
        {
            _criterium.Go();
        }
    }
}
