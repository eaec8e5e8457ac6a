/*
 * Shows info/news entries one at a time in a fading panel and queues any that arrive while one is
 * on screen. ShowInfo makes an entry current, fills the labels and icons, then takes one of two
 * paths. For graphical-popup-only entries it loads a bundle graphic; otherwise it spawns an NPC
 * and then a background. When loading finishes, the panel fades in and the tap button is enabled.
 * Tapping fades the panel out; at the end of the fade the entry is marked seen, removed from the
 * world list and its spawned objects destroyed. Then the next queued entry is shown, or the
 * InfoNews popup is hidden. A failed load drops the current entry and moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;

namespace Questland
{
    public class QLInfoNewsManager : ExtendedMonoBehaviour
    {
        #region Original Editor Variables

        [SerializeField]
        private CanvasGroup _panelForInfos;
        [SerializeField]
        private RectTransform _graphicPanel;
        [SerializeField]
        private RectTransform _parentForNPC;
        [SerializeField]
        private RectTransform _tapButton;
        [SerializeField]
        private TextMeshProUGUI _titleLabel;
        [SerializeField]
        private TextMeshProUGUI _textLabel;
        [SerializeField]
        private TextMeshProUGUI _tapToContinueLabel;
        [SerializeField]
        private Transform _cloudTransform;
        [SerializeField]
        private Transform _cloudDefaultPosition;
        [SerializeField]
        private GameObject _iconsContainer;
        [Header("Graphical popup")]
        [SerializeField]
        private RectTransform _graphicalPopupParent;
        [Header("Go to place")]
        [SerializeField]
        private GameObject _tapToContinueButtonContainer;
        [SerializeField]
        private GameObject _bottomButtonsContainer;
        [SerializeField]
        private float _showHideAnimationTime = 0.5f;

        /// <summary>
        /// SetupIcon maps index 0 to the Blacksmith icon and index 1 to the Goblin icon.
        /// </summary>
        [SerializeField]
        private List<GameObject> _icons = new List<GameObject>();

        #endregion

        #region Private Variables

        /// <summary>
        /// FIFO queue of entries received while another was current; CheckForNextInfo drains it
        /// from index 0.
        /// </summary>
        private readonly List<Info> _infosToShow = new List<Info>();
        private NpcCharacter _spawnedNPC;
        /// <summary>
        /// Holds either the graphical popup instance or the background instance; RemoveBackground
        /// destroys whichever is present.
        /// </summary>
        private GameObject _spawnedGameObject;
        /// <summary>
        /// Non-null while an entry is loading or on screen, and ShowInfo uses this as its busy
        /// flag.
        /// </summary>
        private Info _currentInfo;
        /// <summary>
        /// Only one fade tween is kept; starting a new fade stops the previous one first.
        /// </summary>
        private TweenBase _panelAnimation;

        #endregion

        #region Public

        /// <summary>
        /// LoadNPC gets LoadBackground as its success callback and FailedToLoadTryNextInfo as its
        /// failure callback. For graphical-only entries, LoadNPC calls neither, and the panel is
        /// shown from LoadGraphicalPopup's callback instead.
        /// </summary>
        public void ShowInfo(Info info)
        {
            if (_currentInfo != null)
            {
                _infosToShow.Add(info);
                return;
            }

            _currentInfo = info;
            SetupIcon();
            SetupTapToContinueLabel();
            SetupTextLabel();
            SetupTitleLabel();
            LoadGraphicalPopup();
            LoadNPC(ResourceLoader.LoadNPCPrefab(), LoadBackground, FailedToLoadTryNextInfo);
            
            // If loading failed synchronously, _currentInfo may by now be the next queued entry or
            // null. A null entry gets the tap-to-continue layout.
            SetupBottomButtonsPanel();
        }
        
        private void SetupBottomButtonsPanel()
        {
            // The Visit button row appears only when the entry has a VisitPlace; otherwise, or
            // with no entry, tap-to-continue is shown.
            if (_currentInfo == null || _currentInfo.VisitPlace == Place.Unknown)
            {
                _bottomButtonsContainer.Deactivate();
                _tapToContinueButtonContainer.Activate();
                return;
            }

            _bottomButtonsContainer.Activate();
            _tapToContinueButtonContainer.Deactivate();
        }

        #endregion

        #region Private

        private void LoadGraphicalPopup()
        {
            // Text entries keep the speech cloud visible and load nothing here.
            if (_currentInfo == null || !_currentInfo.IsGraphicalPopupOnly())
            {
                _cloudTransform.gameObject.Activate();
                return;
            }

            AssetBundleInfo popupGraphicBundle = _currentInfo.PopupGraphic;
            // A graphical entry with no bundle can't be shown, so it is skipped.
            if (popupGraphicBundle == null)
            {
                _cloudTransform.gameObject.Activate();
                FailedToLoadTryNextInfo();
                return;
            }
            
            ResourceLoader.LoadGameObjectFromBundle(popupGraphicBundle, (popupGraphic) =>
            {
                // The load completes asynchronously, so the manager may have been destroyed by the
                // time this runs.
                if (this == null || this.Destroyed() || transform == null || gameObject == null)
                    return;
                if (popupGraphic == null)
                {
                    FailedToLoadTryNextInfo();
                    return;
                }

                // The background and the graphical popup share _spawnedGameObject, so the old
                // instance is destroyed before the new one replaces it.
                RemoveBackground();
                _spawnedGameObject = Instantiate(popupGraphic, _graphicalPopupParent, true);

                if (_spawnedGameObject == null)
                {
                    _cloudTransform.gameObject.Activate();
                    FailedToLoadTryNextInfo();
                    return;
                }
                _cloudTransform.gameObject.Deactivate();
                // The local transform is reset after parenting, so the graphic sits at the
                // parent's origin with unit scale and no rotation.
                _spawnedGameObject.transform.localScale = Vector3.one;
                _spawnedGameObject.transform.localPosition = Vector3.zero;
                _spawnedGameObject.transform.localEulerAngles = Vector3.zero;
                ShowPanel();
            });            
        }

        private void FailedToLoadTryNextInfo()
        {
            // Unlike OnPanelHided, a failed entry is not marked as seen and is not removed from
            // the world entry list.
            _currentInfo = null;
            _tapButton.gameObject.SetActive(false);
            RemoveUnnecessaryObjects();
            CheckForNextInfo();
        }

        private void ShowPanel()
        {
            if (_panelAnimation != null)
            {
                _panelAnimation.Stop();
                _panelAnimation = null;
            }

            // Each fade starts from the panel's current alpha. Reversing mid-fade, for example at
            // alpha 0.4, continues from 0.4 rather than jumping.
            _panelAnimation = CreateAnimation(_showHideAnimationTime);
        }

        private void HidePanel()
        {
            if (_panelAnimation != null)
            {
                _panelAnimation.Stop();
                _panelAnimation = null;
            }

            _panelAnimation = CreateAnimation(_showHideAnimationTime, false);
        }

        private void SetupTitleLabel()
        {
            if (_currentInfo == null || _currentInfo.IsGraphicalPopupOnly())
            {
                if (_titleLabel != null)
                {
                    _titleLabel.text = string.Empty;
                }
                return;
            }

            if (_titleLabel != null)
            {
                _titleLabel.text = _currentInfo.Title;
            }
        }

        private void SetupTextLabel()
        {
            if (_currentInfo == null || _currentInfo.IsGraphicalPopupOnly())
            {
                if (_textLabel != null)
                {
                    _textLabel.text = string.Empty;
                }
                return;
            }
            if (_textLabel != null)
            {
                _textLabel.text = _currentInfo.Text;
            }
        }

        private void SetupIcon()
        {
            // Every icon is switched off first, so an icon from the previous entry never stays on.
            foreach (var each in _icons.Each())
            {
                each.SetActive(false);
            }

            if (_currentInfo == null || _currentInfo.IsGraphicalPopupOnly() || _icons.Count == 0)
            {
                _iconsContainer.gameObject.SetActive(false);
                return;
            }

            if (!_iconsContainer.gameObject.activeSelf)
            {
                _iconsContainer.gameObject.SetActive(true);
            }

            // The container stays visible only for Blacksmith or Goblin; any other NPC type hides
            // it.
            switch (_currentInfo.NpcToSet)
            {
                case NPCType.Blacksmith:
                    _icons[0].SetActive(true);
                    break;
                case NPCType.Goblin:
                    _icons[1].SetActive(true);
                    break;
                default:
                    _iconsContainer.gameObject.SetActive(false);
                    break;
            }
        }

        private void SetupTapToContinueLabel()
        {
            if (_tapToContinueLabel != null)
            {
                if (_currentInfo == null || _currentInfo.IsGraphicalPopupOnly())
                {
                    _tapToContinueLabel.text = string.Empty;
                    return;
                }
                // The localized prompt is upper-cased before display.
                _tapToContinueLabel.text = Lexicon.Get(LexiconTags.I_INFO_NEWS_MANAGER_TAP_TO_CONTINUE).ToUpper();
            }
        }

        private TweenBase CreateAnimation(float time, bool show = true)
        {
            // Fades the alpha from its current value to 1 for show or to 0 for hide.
            TweenCanvasGroupAlpha tween = new TweenCanvasGroupAlpha(_panelForInfos, _panelForInfos.alpha, show ? 1f : 0f);
            tween.Time = time;
            if (show)
            {
                tween.OnFinish = OnPanelShowed;
            }
            else
            {
                // The wrapper calls OnPanelHided with its default, so a tap-driven hide always
                // goes on to the next queued entry.
                tween.OnFinish = () => { OnPanelHided();
                };
            }
            tween.Play();

            return tween;
        }

        private void OnPanelShowed()
        {
            if (this == null || this.Destroyed() || _tapButton.gameObject == null)
            {
                return;
            }
            // Re-enables the tap button, which OnTap and FailedToLoadTryNextInfo disable; taps are
            // accepted only after a fade-in finishes.
            _tapButton.gameObject.SetActive(true);
        }

        private void OnPanelHided(bool checkForNextInfo = true)
        {
            if (this == null || this.Destroyed() || _currentInfo == null)
            {
                return;
            }
            // Event popups record the world's current event Id, not the entry's ID. Other entries
            // add their ID to the seen set, and AddUnique keeps it free of duplicates.
            if (_currentInfo.IsEventPopup)
            {
                GameplaySettings.LastViewedEventPopup.Set(GameMaster.World.EventNew.Id);
            }
            else
            {
                GameplaySettings.InfoNewsSeen.Modify(seen => { seen.AddUnique(_currentInfo.ID); return seen; });
            }

            GameMaster.World.InfoNewses.RemoveObject(_currentInfo);
            _currentInfo = null;
            // Destroys the NPC and the background or graphic before the next entry, if any, spawns
            // its own.
            RemoveUnnecessaryObjects();
            if (checkForNextInfo)
            {
                CheckForNextInfo();
            }
        }

        private void CheckForNextInfo()
        {
            if (_infosToShow.Count > 0)
            {
                Info info = _infosToShow[0];
                _infosToShow.RemoveAt(0);
                ShowInfo(info);
            }
            else
            {
                // The popup is hidden only once the queue is empty.
                PopupManager.Instance.HidePopup(PopupType.InfoNews);
            }
        }

        private void RemoveBackground()
        {
            if (_spawnedGameObject != null)
            {
                Destroy(_spawnedGameObject.gameObject);
                _spawnedGameObject = null;
            }
        }

        private void RemoveNPC()
        {
            if (_spawnedNPC != null)
            {
                Destroy(_spawnedNPC.gameObject);
                _spawnedNPC = null;
            }
        }

        private void LoadNPC(GameObject prefab, Action onLoad, Action onFail)
        {
            // Any previous NPC is destroyed before the checks, so a failed load leaves no stale
            // NPC.
            RemoveNPC();
            if (_currentInfo == null)
            {
                onFail();
                return;
            }

            // Graphical-only entries return without calling onLoad or onFail; LoadGraphicalPopup
            // handles them.
            if (_currentInfo.IsGraphicalPopupOnly())
            {
                return;
            }
            if (prefab == null)
            {
                Log.Message(MessageType.Warning, "npc prefab is null");
                onFail();
                return;
            }
            GameObject newNpc = Instantiate(prefab);
            if (newNpc == null)
            {
                Log.Message(MessageType.Warning, "cant instantiate npc");
                onFail();
                return;
            }
            ResourceLoader.SetLayer(newNpc.transform, _parentForNPC.gameObject.layer);
            newNpc.transform.SetParent(_parentForNPC.transform);
            newNpc.transform.localEulerAngles = Vector3.zero;
            newNpc.transform.localPosition = Vector3.zero;
            newNpc.transform.localScale = Vector3.one;

            _spawnedNPC = newNpc.GetComponent<NpcCharacter>();
            if (_spawnedNPC == null)
            {
                Log.Message(MessageType.Warning, "can't get npc character componen from loaded npc");
                onFail();
                return;
            }
            // An entry with NPCType.None falls back to group_B.
            _spawnedNPC.LoadNpc(_currentInfo.NpcToSet == NPCType.None ? NPCType.group_B : _currentInfo.NpcToSet, null);
            _spawnedNPC.SetNPCColor(true);
            _spawnedNPC.SetExpression(_currentInfo.Text);
            
            // The NPC is offset by 130 when the Visit buttons are shown, and by 0 otherwise.
            _spawnedNPC.SetNewsPosition(_currentInfo.VisitPlace == Place.Unknown ? 0 : 130);
            _spawnedNPC.GetNewsCloudPosition(cloudPosition =>
            {
                if (cloudPosition == null)
                {
                    // With no cloud anchor from the NPC, the cloud moves to its default position.
                    _cloudTransform.position = _cloudDefaultPosition.position;
                    return;
                }

                _cloudTransform.position = cloudPosition.position;
            });
            
            // onLoad runs right after the cloud position is requested; it does not wait for that
            // callback.
            onLoad();
        }

        /// <summary>
        /// Every outcome after the destroyed-check ends in OnBackgroundLoaded, so the panel still
        /// fades in when the background is missing or fails to spawn.
        /// </summary>
        private void LoadBackground()
        {
            if (_currentInfo.IsGraphicalPopupOnly())
            {
                RemoveBackground();
                return;
            }
            ResourceLoader.LoadInfoNewsBackgroundFromBundle(_currentInfo.Bundle, (prefab) =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                RemoveBackground();
                if (prefab == null)
                {
                    OnBackgroundLoaded();
                    return;
                }

                if (_graphicPanel == null || _graphicPanel.transform == null)
                {
                    OnBackgroundLoaded();
                    return;
                }
                _spawnedGameObject = Instantiate(prefab, _graphicPanel.transform);
                if (_spawnedGameObject == null)
                {
                    Log.Message(MessageType.Warning, "Spawned info background is null");
                    OnBackgroundLoaded();
                    return;
                }
                _spawnedGameObject.transform.localPosition = Vector3.zero;
                _spawnedGameObject.transform.localScale = Vector3.one;
                _spawnedGameObject.transform.localEulerAngles = Vector3.zero;
                OnBackgroundLoaded();
            });
        }

        private void OnBackgroundLoaded()
        {
            if (this == null || this.Destroyed())
            {
                return;
            }

            ShowPanel();
        }

        private void RemoveUnnecessaryObjects()
        {
            RemoveBackground();
            RemoveNPC();
        }

        #endregion

        #region Editor Events

        public void OnTap()
        {
            // The button is disabled first, so repeated taps cannot start more hides during the
            // fade-out.
            _tapButton.gameObject.SetActive(false);
            HidePanel();
        }

        public void OnClickVisit()
        {
            // Visit works only for text entries that have a VisitPlace.
            if (_currentInfo == null || _currentInfo.IsGraphicalPopupOnly() || _currentInfo.VisitPlace == Place.Unknown)
            {
                return;
            }
                
            PopupManager.Instance.HidePopup(PopupType.InfoNews);
            GameMaster.Switcher.GoToPlace(_currentInfo.VisitPlace);
            // The InfoNews popup was already hidden, so the entry is finalized without showing the
            // next one, and any queued entries stay in _infosToShow.
            OnPanelHided(false);
        }
        #endregion
    }
}
