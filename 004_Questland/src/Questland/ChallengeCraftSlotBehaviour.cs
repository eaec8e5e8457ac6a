/*
 * Fills one challenge-craft slot in a list from a ChallengeCraft. Setup stores the craft and
 * caches its main reward items in _rewards, then runs a fixed chain of steps that size the slot,
 * toggle its labels, button and progress bar, build reward icons and start loading artwork. Icons
 * are created once and reused across Setup calls through _previewIcon, the swap icons and
 * _spawnedIcons, while loaded artwork is replaced on each call through _cachedBundle. Update
 * refreshes the countdown every frame but rewrites the text only when the whole second changes.
 * The continue button opens a details screen and records a visit timestamp, which SetNewText later
 * compares with the craft's start time to decide whether the new label shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using UnityEngine;
using Tornelia.Questland;
using TMPro;
using UnityEngine.UI;
using Zenject;

namespace Questland
{
    public class ChallengeCraftSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private List<RectTransform> _iconParents;
        [SerializeField] private List<GameObject> _iconHovers;
        [SerializeField] private RectTransform _container;
        [SerializeField] private RectTransform _previewIconParent;
        [SerializeField] private RectTransform _smallIconParent;
        [SerializeField] private RectTransform _bundleContainer;
        [SerializeField] private RectTransform _swapTopContainer;
        [SerializeField] private RectTransform _swapBottomContainer;
        [SerializeField] private QLButtonLoader _continueButton;
        [SerializeField] private GameObject _rewardsContainer;
        [SerializeField] private GameObject _isCompletedInfo;
        [SerializeField] private GameObject _progressBarWrapper;
        [SerializeField] private GameObject _swapContainer;
        [SerializeField] private QLGrid _rewardsGrid;
        [SerializeField] private QLProgressBar _progressBar;
        [SerializeField] private TextMeshProUGUI _timer;
        [SerializeField] private TextMeshProUGUI _limitLabel;
        [SerializeField] private TextMeshProUGUI _challengeCraftName;
        [SerializeField] private TextMeshProUGUI _challengeCraftDescription;
        [SerializeField] private TextMeshProUGUI _challengeCraftProgressInfo;
        [SerializeField] private TextMeshProUGUI _newLabel;
        [SerializeField] private GameObject _inProgressInfo;
        [SerializeField] private CanvasGroup _rewardIconCanvasGroup;
        [SerializeField] private LayoutElement _layout;
        [SerializeField] private TutorialElementBehaviour _tutorialElement;

        /// <summary>
        /// The object built from the last loaded artwork, either an instantiated prefab or a
        /// generated RawImage holder.
        /// </summary>
        private GameObject _cachedBundle;
        private ChallengeCraft _challengeCraft;
        private QLItemIcon _previewIcon;
        private QLItemIcon _smallMainRewardIcon;
        private QLItemIcon _swapIconTop;
        private QLItemIcon _swapIconBottom;
        private List<IItemModel> _rewards;
        /// <summary>
        /// The last whole second written to _timer, so UpdateTimer reformats the text only when it
        /// differs; starts at 0.
        /// </summary>
        private int _lastTimerSeconds;
                
        /// <summary>
        /// Icon sizes for the main reward preview: the orb size for orb items, otherwise the normal
        /// size for crafts without subchallenges and the big size for crafts with them. SIZE_REWARD
        /// is used by every small reward icon.
        /// </summary>
        private const int SIZE_MAIN_REWARD = 200;
        private const int SIZE_MAIN_REWARD_BIG = 273;
        private const int SIZE_MAIN_REWARD_ORB = 150;
        private const int SIZE_REWARD = 50;

        /// <summary>
        /// Preferred slot heights set by SetSize: SIZE_SLOT for crafts without subchallenges,
        /// SIZE_SLOT_BIG otherwise.
        /// </summary>
        private const int SIZE_SLOT = 212;
        private const int SIZE_SLOT_BIG = 309;
        
        /// <summary>
        /// Icons keyed by reward slot index, plus the small main reward icon under key 100, so
        /// repeated Setup calls reuse them instead of spawning more.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
        /// <summary>
        /// Incremented on every SetupBundle call; each load callback compares the value it captured
        /// with this one and drops artwork that belongs to an older request.
        /// </summary>
        private int _bundleRequestId;
        
        /// <summary>
        /// Can run again on the same slot with another craft. _rewards is reset and GetRewards must
        /// run before SetupMainReward and SetupBundle, which both read _rewards. With a null craft
        /// most steps hide or clear their element, while SetSize keeps the current height.
        /// </summary>
        public void Setup(ChallengeCraft challengeCraft)
        {
            _challengeCraft = challengeCraft;
            _rewards = null;
            
            GetRewards();

            SetSize();
            SetupContinueButton();
            SetupMainReward();
            SetupReward();
            SetupProgressBar();
            SetupProgressBarInformations();
            SetupChallengeCraftName();
            SetupChallengeCraftDescription();
            SetupLimitLabel();
            SetupLimitReachedInfo();
            SetupBundle();
            SetupInProgressInfo();
            SetExchangeableReward();
            SetPosition();
            SetNewText();
            SetupRewardIconVisibility();
            SetTutorialUniqueElementId();
        }

        /// <summary>
        /// Hides the main reward icons through the canvas group alpha, not by deactivation; a null
        /// craft is treated as hidden and a missing canvas group skips the step.
        /// </summary>
        private void SetupRewardIconVisibility()
        {
            if (_rewardIconCanvasGroup == null)
            {
                return;
            }

            if (_challengeCraft == null)
            {
                _rewardIconCanvasGroup.alpha = 0.0f;
                return;
            }
            
            _rewardIconCanvasGroup.alpha = _challengeCraft.ShowRewardIcon ? 1.0f : 0.0f;
        }
        
        /// <summary>
        /// Only crafts with an end time can show the label. A craft counts as new if CraftItemsSeen
        /// has no visit time for its ID, or if its StartTimestamp is later than the stored visit;
        /// e.g. a stored 1000 with StartTimestamp 1500 gives new, and a stored 2000 does not.
        /// SaveVisitTime writes those entries.
        /// </summary>
        private void SetNewText()
        {
            bool isNew = false;
            if (_challengeCraft != null)
            {
                if (_challengeCraft.HasEndTime())
                {
                    Dictionary<int, double> craftItemsSeen = GameplaySettings.CraftItemsSeen.Get();
                    int id = _challengeCraft.ID;
                    if (craftItemsSeen.ContainsKey(id))
                    {
                        double lastCheckTimestamp = (double)craftItemsSeen[id];
                        isNew = _challengeCraft.Data.StartTimestamp > lastCheckTimestamp;
                    }
                    else
                    {
                        isNew = true;
                    }
                }
            }

            _newLabel.text = isNew ? Lexicon.GetByTextTag("I_NEW") : string.Empty;
        }

        /// <summary>
        /// The swap panel needs an exchangeable craft whose GetSingleSubchallenge returns a value,
        /// a slot requirement from GetSlotRequirements(1) that has an item, and a non-empty main
        /// reward. The bottom icon shows the required item and the top icon shows the first main
        /// reward.
        /// </summary>
        private void SetExchangeableReward()
        {
            if (_challengeCraft == null ||
                !_challengeCraft.IsExchangeable ||
                _challengeCraft.GetSingleSubchallenge() == null)
            {
                _swapContainer.Deactivate();
                return;
            }

            var subchallenge = _challengeCraft.GetSingleSubchallenge();
            var slotReq = subchallenge != null ? subchallenge.GetSlotRequirements(1) : null;
            var mainReward = _challengeCraft.MainReward != null ? _challengeCraft.MainReward.GetAllItemsIncludingCurrencies() : null;
            if (slotReq == null ||
                slotReq.Item == null ||
                mainReward == null ||
                mainReward.Count == 0)
            {
                _swapContainer.Deactivate();
                return;
            }
            
            _swapContainer.Activate();

            // Both swap icons are created lazily on first use and kept for later Setup calls.
            if (_swapIconBottom == null)
            {
                _swapIconBottom = ResourceLoader.CreateIcon(_swapBottomContainer);
            }

            if (_swapIconTop == null)
            {
                _swapIconTop = ResourceLoader.CreateIcon(_swapTopContainer);
            }


            var configBottom = new QLItemIcon.Config
            {
                Item = slotReq.Item,
                IconSize = (int)_swapBottomContainer.rect.width,
                IconType = IconType.Preview,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | 
                                   QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            };
            
            var configTop = new QLItemIcon.Config
            {
                Item = mainReward[0] as GearItem,
                IconSize = (int)_swapBottomContainer.rect.width,
                IconType = IconType.Preview,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | 
                                   QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            };
            
            _swapIconBottom.Set(configBottom);
            _swapIconTop.Set(configTop);
        }

        private void SetupInProgressInfo()
        {
            if (_challengeCraft == null)
            {
                _inProgressInfo.Deactivate();
                return;
            }

            _inProgressInfo.ChangeActive(_challengeCraft.IsInProgress());
        }

        private void SetupLimitReachedInfo()
        {
            if (_challengeCraft == null ||
                !_challengeCraft.IsLimitReached())
            {
                _isCompletedInfo.Deactivate();
                return;
            }

            _isCompletedInfo.Activate();
        }

        /// <summary>
        /// Moves slots with no craft or a reached limit to the end of their parent's children,
        /// after the other slots; all other slots keep their sibling position.
        /// </summary>
        private void SetPosition()
        {
            if (_challengeCraft == null ||
                _challengeCraft.IsLimitReached())
            {
                transform.SetAsLastSibling();
                return;
            }
        }

        private void Update()
        {
            UpdateTimer();
        }

        private void GetRewards()
        {
            if (_challengeCraft == null)
            {
                return;
            }

            // A challenge without a MainReward leaves _rewards null, which hides the main reward.
            _rewards = _challengeCraft.MainReward != null ? _challengeCraft.MainReward.GetAllItemsIncludingCurrencies() : null;
        }

        /// <summary>
        /// Hidden when the craft has no end time. SecondsToEnd is truncated to an int, so e.g. 59.8
        /// gives 59 and the text changes at most once per second. At 0 or below the closed text
        /// replaces the countdown.
        /// </summary>
        private void UpdateTimer()
        {
            if (_challengeCraft == null ||
                !_challengeCraft.HasEndTime())
            {
                _timer.gameObject.Deactivate();
                return;
            }

            _timer.gameObject.Activate();

            int seconds = (int)_challengeCraft.SecondsToEnd;

            // Skips reformatting while the whole second is unchanged.
            if (seconds == _lastTimerSeconds)
            {
                return;
            }

            _lastTimerSeconds = seconds;

            if (_lastTimerSeconds <= 0)
            {
                _timer.text = Lexicon.GetByTextTag("I_CHALLENGE_CLOSED");
                return;
            }

            // The countdown text gets a timer icon tinted with the label's own color, followed by
            // the remaining seconds formatted with time symbols.
            _timer.text = Lexicon.GetByTextTag("I_CHALLENGE_ENDS_IN",
                                               QLTextIconGetter.GetIconString(QLTextIconType.Timer, _timer.color), 
                                               StringFormatter.TimeWithSymbols(_lastTimerSeconds));
        }

        /// <summary>
        /// The label field may be unassigned, in which case the step is skipped; a null craft
        /// clears the text.
        /// </summary>
        private void SetupLimitLabel()
        {
            if (_limitLabel == null)
            {
                return;
            }

            string limitText = string.Empty;

            if (_challengeCraft != null)
            {
                limitText = _challengeCraft.GetLimitText();
            }

            _limitLabel.text = limitText;
        }

        private void SetupChallengeCraftDescription()
        {
            if (_challengeCraft == null)
            {
                _challengeCraftDescription.text = string.Empty;
                return;
            }

            _challengeCraftDescription.text = _challengeCraft.Description.ToUpper();
        }

        private void SetupChallengeCraftName()
        {
            if (_challengeCraft == null)
            {
                _challengeCraftName.text = string.Empty;
                return;
            }

            _challengeCraftName.text = _challengeCraft.Name.ToUpper();
        }

        /// <summary>
        /// Produces e.g. "COMPLETED: 2/5" when two of five subchallenges are complete; the text is
        /// empty for crafts without subchallenges.
        /// </summary>
        private void SetupProgressBarInformations()
        {
            if (_challengeCraft == null ||
                _challengeCraft.IsWithoutSubChallenges())
            {
                _challengeCraftProgressInfo.text = string.Empty;
                return;
            }

            _challengeCraftProgressInfo.text =
                $"COMPLETED: {_challengeCraft.GetCountOfCompletedSubchallenges()}/{_challengeCraft.GetCountOfSubchallenges()}";
        }

        /// <summary>
        /// Shown only for crafts with subchallenges, with GetProgress passed straight to the bar;
        /// otherwise the value is reset to 0 before the wrapper is hidden.
        /// </summary>
        private void SetupProgressBar()
        {
            if (_challengeCraft == null ||
                _challengeCraft.IsWithoutSubChallenges())
            {
                _progressBar.Value = 0;
                _progressBarWrapper.Deactivate();
                return;
            }

            float progressValue = _challengeCraft.GetProgress();

            _progressBar.Value = progressValue;
            _progressBarWrapper.Activate();
        }

        /// <summary>
        /// The button stays hidden once the craft's limit is reached, matching the early return in
        /// OnClickContinueButton.
        /// </summary>
        private void SetupContinueButton()
        {
            if (_challengeCraft == null)
            {
                _continueButton.gameObject.Deactivate();
                return;
            }

            _continueButton.gameObject.ChangeActive(!_challengeCraft.IsLimitReached());
        }

        private void SetSize()
        {
            if (_challengeCraft == null)
            {
                return;
            }

            _layout.preferredHeight = _challengeCraft.IsWithoutSubChallenges() ? SIZE_SLOT : SIZE_SLOT_BIG;
        }

        /// <summary>
        /// Builds two icons for the first main reward item: a large preview icon and a small icon
        /// under _smallIconParent, both opening the item popup when selected or held. With no craft
        /// or an empty reward list both parents are hidden. For exchangeable crafts the preview
        /// parent is deactivated again after being activated, since the swap panel shows that item
        /// instead.
        /// </summary>
        private void SetupMainReward()
        {
            if (_challengeCraft == null)
            {
                _smallIconParent.gameObject.Deactivate();
                _previewIconParent.gameObject.Deactivate();
                return;
            }

            if (_rewards == null ||
                _rewards.Count <= 0)
            {
                _smallIconParent.gameObject.Deactivate();
                _previewIconParent.gameObject.Deactivate();
                return;
            }

            _smallIconParent.gameObject.Activate();
            _previewIconParent.gameObject.Activate();

            // A first reward that is not a GearItem gives null, and ShowPopupItem then ignores
            // selection.
            GearItem potentialItem = _rewards[0] as GearItem;

            QLItemIcon previewIcon = GetPreviewIcon();
            // Uses key 100 with an explicit parent, which skips the _iconParents bound check; it
            // cannot collide with slot indices while there are no more than 100 icon parents.
            QLItemIcon smallIcon = GetIcon(100, _smallIconParent);

            var configPreviewIcon = new QLItemIcon.Config
            {
                Item = potentialItem,
                IconSize = potentialItem != null && potentialItem.IsOrb ? SIZE_MAIN_REWARD_ORB :
                    _challengeCraft.IsWithoutSubChallenges() ? SIZE_MAIN_REWARD : SIZE_MAIN_REWARD_BIG,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount |
                                   QLItemIcon.RemovableElement.Level,
                ColliderEnabled = true,
                OnItemSelected = (l => ShowPopupItem(potentialItem)),
                HoldActionEnabled = true,
                IconType = IconType.Preview
            };

            var configSmallIcon = new QLItemIcon.Config
            {
                Item = potentialItem,
                IconSize = SIZE_REWARD,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                ColliderEnabled = true,
                OnItemSelected = (l => ShowPopupItem(potentialItem)),
                HoldActionEnabled = true,
                IconType = IconType.Icon
            };

            if (_challengeCraft.IsExchangeable)
            {
                _previewIconParent.gameObject.Deactivate();
            }

            smallIcon.Set(configSmallIcon);
            previewIcon.Set(configPreviewIcon);
        }

        /// <summary>
        /// Always removes the previous artwork and increments the request id first, so a craft
        /// without a GraphicID leaves the container empty and also cancels any load still in
        /// flight.
        /// </summary>
        private void SetupBundle()
        {
            RemoveCurrentBundle();
            int requestId = ++_bundleRequestId;

            if (_challengeCraft == null ||
                _challengeCraft.GraphicID == 0)
            {
                return;
            }
            AssetBundleInfo containerAssetBundleInfo = GameMaster.Resources.GetAssetBundleInfo(_challengeCraft.GraphicID);
            // Loading can finish after a later Setup call. Artwork that arrives then is
            // ignored.
            ResourceLoader.LoadGameObjectOrTexture(containerAssetBundleInfo, OnBundleLoaded);

            // Local function that captures requestId. When both a game object and a texture
            // arrive, the game object is used.
            void OnBundleLoaded(GameObject obj, Texture2D texture)
            {
                if (requestId != _bundleRequestId)
                {
                    return;
                }

                if (obj != null)
                {
                    OnBundleGameObjectLoaded(obj);
                }
                else if (texture != null)
                {
                    // The generated object is named after the graphics ID of the loaded bundle.
                    OnBundleTextureLoaded(texture, containerAssetBundleInfo.GraphicsId.ToString());
                }
                else
                {
                    GLog.Warning("Both texture and gameobject loaded are null");
                }
            }
        }

        private void OnBundleTextureLoaded(Texture2D texture, string goName)
        {
            // Textures get a stretched RawImage filling the container. The object is stored in
            // _cachedBundle, so RemoveCurrentBundle destroys it.
            var gb = new GameObject(string.Concat("DownloadedTexture_ID_", goName));
            gb.transform.SetParent(_bundleContainer, false);
            RawImage rawImage = gb.AddComponent<RawImage>();
            rawImage.texture = texture;
            rawImage.SetNativeSize();
            rawImage.rectTransform.anchorMin = Vector2.zero;
            rawImage.rectTransform.anchorMax = Vector2.one;
            rawImage.rectTransform.offsetMax = Vector2.zero;
            rawImage.rectTransform.offsetMin = Vector2.zero;

            _cachedBundle = gb;
        }

        /// <summary>
        /// Places the prefab copy at the container origin with unit scale and zero offsets, so it
        /// fills the container when its anchors stretch. If the copy has a QLImageColorPalette, a
        /// custom background disables the palette and sets the Image to white so the artwork's own
        /// colors show. Otherwise the palette color index follows the quality of the first main
        /// reward, or 0 when there are no rewards.
        /// </summary>
        private void OnBundleGameObjectLoaded(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            var bundle = Instantiate(obj, _bundleContainer);

            if (bundle == null)
            {
                Log.Message(MessageType.Warning, "Spawned bundle for challenge craft slot is equal null");
                return;
            }

            bundle.transform.localScale = Vector3.one;
            bundle.transform.localPosition = Vector3.zero;
            // The prefab root is expected to carry a RectTransform.
            var rectTransform = bundle.GetComponent<RectTransform>();

            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            if (bundle.GetComponent(typeof(QLImageColorPalette)) is QLImageColorPalette palette)
            {
                if (_challengeCraft.HasCustomBackground)
                {
                    palette.enabled = false;
                    if (bundle.GetComponent(typeof(Image)) is Image image)
                    {
                        image.color = Color.white;
                    }
                }
                else
                {
                    palette.ColorIndex = _rewards != null && _rewards.Count > 0 ? _rewards[0].GetQualityColorIndex() : 0;
                    palette.updateColor();
                }
            }

            _cachedBundle = bundle;
        }

        private void RemoveCurrentBundle()
        {
            if (_cachedBundle == null)
            {
                return;
            }

            Destroy(_cachedBundle);
            _cachedBundle = null;
        }

        /// <summary>
        /// Fills up to _iconParents.Count small icons from the subchallenge main rewards, with slot
        /// i using reward i and subchallenge i for its completion hover. Slots beyond the reward
        /// count, or holding a non-gear reward, are hidden together with their hover. E.g. with 4
        /// parents and 3 rewards, slots 0 to 2 are shown and slot 3 is hidden. The grid is
        /// repositioned after the active set changes.
        /// </summary>
        private void SetupReward()
        {
            if (_challengeCraft == null)
            {
                _rewardsContainer.Deactivate();
                return;
            }

            List<IItemModel> subChallengesRewards = _challengeCraft.GetMainRewardsFromSubChallenges();

            if (subChallengesRewards == null ||
                subChallengesRewards.Count == 0 ||
                _challengeCraft.IsWithoutSubChallenges())
            {
                _rewardsContainer.Deactivate();
                return;
            }

            _rewardsContainer.Activate();
            
            // _iconHovers is indexed with the same i, so it needs at least as many entries as
            // _iconParents.
            for (int i = 0, count = _iconParents.Count; i < count; i++)
            {
                if (i >= subChallengesRewards.Count)
                {
                    _iconParents[i].gameObject.Deactivate();
                    _iconHovers[i].Deactivate();
                    continue;
                }

                GearItem potentialItem = subChallengesRewards[i] as GearItem;

                if (potentialItem == null)
                {
                    _iconParents[i].gameObject.Deactivate();
                    _iconHovers[i].Deactivate();
                    continue;
                }

                // Returns the icon stored under this index if an earlier Setup created one.
                QLItemIcon smallIcon = GetIcon(i);

                _iconParents[i].gameObject.Activate();
                _iconHovers[i].SetActive(_challengeCraft.IsSubChallengeComplete(i));

                var configSmallIcon = new QLItemIcon.Config
                {
                    Item = potentialItem,
                    IconSize = SIZE_REWARD,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                       QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                    ColliderEnabled = true,
                    OnItemSelected = (l => ShowPopupItem(potentialItem)),
                    HoldActionEnabled = true,
                    IconType = IconType.Icon
                };

                smallIcon.Set(configSmallIcon);
            }

            _rewardsGrid.Reposition();
        }

        private void ShowPopupItem(GearItem item)
        {
            if (item == null) return;
            
            item.ShowPopup(null);
        }

        /// <summary>
        /// Created under _previewIconParent on first call and returned as the same instance
        /// afterwards.
        /// </summary>
        public QLItemIcon GetPreviewIcon()
        {
            if (_previewIcon != null)
            {
                return _previewIcon;
            }

            _previewIcon = ResourceLoader.CreateIcon(_previewIconParent);

            return _previewIcon;
        }

        /// <summary>
        /// Returns the cached icon for key i. Otherwise it creates one under parent, or under
        /// _iconParents[i] when parent is null, and makes it the first sibling so it renders behind
        /// the parent's other children. Without a parent, i must be below _iconParents.Count or a
        /// warning is logged and null is returned. The cache is keyed by i alone, so a later call
        /// with the same i returns the first icon whatever parent is passed.
        /// </summary>
        private QLItemIcon GetIcon(int i, Transform parent = null)
        {
            if (parent == null && i >= _iconParents.Count)
            {
                Log.Message(MessageType.Warning, "not enough icon parents");
                return null;
            }

            if (_spawnedIcons.TryGetValue(i, out QLItemIcon iconFromDictionary))
            {
                return iconFromDictionary;
            }

            var qlItemIcon = ResourceLoader.CreateIcon(parent == null ? _iconParents[i] : parent);
            qlItemIcon.transform.SetAsFirstSibling();

            _spawnedIcons[i] = qlItemIcon;

            return qlItemIcon;
        }
        
        /// <summary>
        /// Tags the tutorial element with the craft ID; skipped when either is missing.
        /// </summary>
        private void SetTutorialUniqueElementId()
        {
            if (_tutorialElement == null || _challengeCraft == null)
            {
                return;
            }
            
            _tutorialElement.UserData = _challengeCraft.ID;
        }

        #region UI callbacks
        /// <summary>
        /// Ended crafts show an alert and crafts at their limit do nothing. Crafts with an end time
        /// record the visit first, so the next SetNewText compares their start time with this
        /// visit. Crafts with subchallenges open the details screen, and those without open the
        /// subchallenge screen for their single subchallenge. Target IDs are placed in static
        /// properties on the panel types before the screen switch.
        /// </summary>
        public void OnClickContinueButton()
        {
            if (_challengeCraft.IsEnded())
            {
                AlertManager.Instance.ShowAlert("I_CHALLENGE_CRAFT_ENDED_ALERT");
                return;
            }
            
            if (_challengeCraft == null)
            {
                return;
            }

            if (_challengeCraft.IsLimitReached())
            {
                return;
            }

            if (_challengeCraft.HasEndTime())
            {
                SaveVisitTime();
            }

            if (!_challengeCraft.IsWithoutSubChallenges())
            {
                ChallengeCraftDetailsPanelBehaviour.ChallengeCraftID = _challengeCraft.ID;
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.CraftChallengeDetails);
                return;
            }

            SubChallengeCraftPanelBehaviour.ChallengeCraftToDisplayID = _challengeCraft.ID;
            SubChallengeCraftPanelBehaviour.SubChallengeCraftToDisplayID = _challengeCraft.GetSingleSubchallenge().ID;
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SubCraftChallengeDetails);
        }

        /// <summary>
        /// Opens the popup of the main reward's first gear item; it does nothing when there is no
        /// craft, no main reward or no gear item.
        /// </summary>
        public void OnClickMainRewardPreview()
        {
            if (_challengeCraft == null ||
                _challengeCraft.MainReward == null)
            {
                return;
            }

            GearItem gear = _challengeCraft.MainReward.GetFirstItem;

            if (gear == null)
            {
                return;
            }

            gear.ShowPopup(null);
        }
        #endregion

        /// <summary>
        /// Stores the current timestamp for this craft ID, overwriting any earlier visit, writes
        /// the whole dictionary back to CraftItemsSeen and then raises RefreshForgeBadge.
        /// </summary>
        private void SaveVisitTime()
        {
            var lastCraftItemVisitTimes = GameplaySettings.CraftItemsSeen.Get();
            double timestamp = Timer.Timestamp();

            if (lastCraftItemVisitTimes.ContainsKey(_challengeCraft.ID))
            {
                lastCraftItemVisitTimes[_challengeCraft.ID] = timestamp;
            }
            else
            {
                lastCraftItemVisitTimes.Add(_challengeCraft.ID, timestamp);
            }

            GameplaySettings.CraftItemsSeen.Set(lastCraftItemVisitTimes);
            GameMaster.Events.Rise(GameEventType.RefreshForgeBadge);
        }
    }
}
