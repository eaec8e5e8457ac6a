/*
 * Builds and runs a paged events screen from the tabs of the current event in
 * GameMaster.World.EventNew. On each enable it sends an open-screen request, then walks every tab
 * and its subevents. For each subevent it gets or creates a marker placeholder in the horizontal
 * scroll, a button marker and a bottom button, then loads the subevent's panel prefab, possibly
 * asynchronously, and makes that panel follow its marker. All spawned objects are cached in
 * dictionaries keyed by subevent type or tab index and reused on later enables, and types no
 * longer active are destroyed. Two frames after setup the horizontal snap centers on the static
 * SubEventTypeToCenterOn, or on the first item, and from then on button clicks and drags keep the
 * horizontal view and the bottom menu in step through the markers.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// A GenericPanel whose Unity lifecycle overrides drive the work: Awake subscribes to events
    /// once, OnEnable rebuilds the content, and OnDisable may clear an expired event.
    /// </summary>
    public class QLNewEventsPanelBehaviour : GenericPanel
    {
        /// <summary>
        /// Below this many spawned bottom buttons, UpdateBottomScrollbarArrows hides both arrows
        /// whatever the scroll position; with 5 buttons no arrows show, and with 6 they follow the
        /// normalized position.
        /// </summary>
        private const int MINIMUM_SCROLLABLE_COUNT_OF_EVENT_BUTTONS = 6;

        /// <summary>
        /// The BlockEventsScrolling event enables or disables the horizontal scroll rect, and each
        /// loaded subevent panel also receives it, together with its snap, through SetScrollToDrag.
        /// </summary>
        [Header("Old Events Functionallity")]
        [SerializeField] private ScrollRectEx _horizontalEventsScrollRect;
        /// <summary>
        /// Every change of its value refreshes the arrows through the listener added in Awake, and
        /// BlockEventsScrolling enables or disables it as well.
        /// </summary>
        [SerializeField] private ScrollRectEx _bottomMenuScrollRect;
        /// <summary>
        /// Snaps to the marker placeholders, not to the loaded panels, so an item can be centered
        /// before its panel has downloaded; its drag-end and snap-end events are both handled here.
        /// </summary>
        [SerializeField] private ScrollRectSnap _horizontalEventsScrollRectSnap;
        /// <summary>
        /// Snaps to the button markers rather than to the bottom buttons themselves.
        /// </summary>
        [SerializeField] private ScrollRectSnap _bottomMenuScrollRectSnap;
        [SerializeField] private GameObject _leftBottomMenuArrow;
        [SerializeField] private GameObject _rightBottomMenuArrow;
        /// <summary>
        /// GetButton instantiates this without a parent; where the button then sits is left to the
        /// tab's InsertButton.
        /// </summary>
        [SerializeField] private GameObject _bottomButtonPrefab;
        /// <summary>
        /// Parent of the instantiated subevent panels; each one is placed at the local origin and
        /// then set to follow its marker's transform.
        /// </summary>
        [SerializeField] private RectTransform _parentForBehaviours;

        [Header("New Events Functionallity")]
        [SerializeField] private QLEventTabMenuBehaviour _tabBehaviour;
        [SerializeField] private RectTransform _menuTabsParent;
        /// <summary>
        /// Markers under this parent take a sibling index equal to their sorting order, which sets
        /// their order in the horizontal scroll.
        /// </summary>
        [SerializeField] private RectTransform _parentForMarkers;
        /// <summary>
        /// Cloned once per tab index and given that tab together with the markers prepared for it.
        /// </summary>
        [SerializeField] private QLFollowableTopBarObject _topBarPrefab;
        [SerializeField] private RectTransform _parentForTopBars;
        /// <summary>
        /// One clone per subevent type under _buttonMarkersParent; the bottom snap targets these
        /// clones.
        /// </summary>
        [SerializeField] private GameObject _buttonMarkerPrefab;
        [SerializeField] private RectTransform _buttonMarkersParent;
        
        /// <summary>
        /// A bottom-button click sets this flag and the next OnEventPanelsDragFinished clears it,
        /// so that one drag-end callback returns early instead of working out the selection again
        /// from the centered object.
        /// </summary>
        private bool _scrolledByButton = false;

        /// <summary>
        /// Loaded subevent panels by type; an entry is replaced when the subevent's graphics id
        /// changes and removed when it has no bundle info.
        /// </summary>
        private readonly Dictionary<SubeventType, QLNewSubEventBehaviour> _spawnedSubEvents = new Dictionary<SubeventType, QLNewSubEventBehaviour>();
        /// <summary>
        /// Marker placeholders by type; OnEventPanelsDragFinished and ActivateCorrectButton compare
        /// their game objects against the centered object to find the current type.
        /// </summary>
        private readonly Dictionary<SubeventType, QLEventMarkerBehaviour> _spawnedLoadingPanels = new Dictionary<SubeventType, QLEventMarkerBehaviour>();
        /// <summary>
        /// Bottom buttons by type; UpdateBottomScrollbarArrows uses the number of entries to decide
        /// whether arrows can show.
        /// </summary>
        private readonly Dictionary<SubeventType, QLEventBottomButtonBehaviour> _spawnedButtons = new Dictionary<SubeventType, QLEventBottomButtonBehaviour>();
        /// <summary>
        /// Keyed by position in the tab list, not by any tab id; the code here deactivates entries
        /// but never removes or destroys them, so clones stay around for reuse when there are fewer
        /// tabs.
        /// </summary>
        private readonly Dictionary<int, QLEventTabMenuBehaviour> _spawnedTabs = new Dictionary<int, QLEventTabMenuBehaviour>();
        /// <summary>
        /// Graphics id string recorded per type when a load starts; GetSubevent reuses a cached
        /// panel only when the id it holds matches the subevent's current one.
        /// </summary>
        private readonly Dictionary<SubeventType, string> _currentGraphicAdresses = new Dictionary<SubeventType, string>();
        /// <summary>
        /// Keyed by tab index, like _spawnedTabs.
        /// </summary>
        private readonly Dictionary<int, QLFollowableTopBarObject> _followableTopBarObjects = new Dictionary<int, QLFollowableTopBarObject>();
        /// <summary>
        /// Button markers by type; OnClickButtonAction and ActivateButtonByKey snap the bottom menu
        /// to these.
        /// </summary>
        private readonly Dictionary<SubeventType, GameObject> _buttonMarkers = new Dictionary<SubeventType, GameObject>();
        
        /// <summary>
        /// Static, so its value outlives a single enable: a button click or a drag end writes it,
        /// and SetupCurrentPosition reads it and resets it to Unknown once it has used it.
        /// </summary>
        public static SubeventType SubEventTypeToCenterOn;
        
        /// <summary>
        /// Reads GameMaster.World.EventNew on each access rather than caching it.
        /// </summary>
        private Event Event
        {
            get { return GameMaster.World.EventNew; }
        }

        /// <summary>
        /// The subscriptions here are made once per instance, while the snap-end handler is
        /// attached on every Setup and removes itself again.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents(GameEventType.BlockEventsScrolling);
            
            _bottomMenuScrollRect.onValueChanged.AddListener(val =>
            {
                UpdateBottomScrollbarArrows();
            });
            
            _horizontalEventsScrollRectSnap.OnDragEndEvent += OnEventPanelsDragFinished;

            base.Awake();
        }

        /// <summary>
        /// The BlockEventsScrolling parameter is a bool meaning "block", so it is inverted: true
        /// disables both scroll rects and false enables them again. Every event, whatever its type,
        /// is still passed to the base class.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (gameEvent == null)
            {
                GLog.Warning("Game Event is null in new events panel");
                return;
            }

            GameEventType type = gameEvent.Type;

            if (type == GameEventType.BlockEventsScrolling)
            {
                bool enabled = !(bool)gameEvent.Parameter;
                
                // Unity's overloaded equality makes this == null true once the component has been
                // destroyed, so the handler does nothing on a dead panel.
                if (this != null && !this.Destroyed())
                {
                    if (_horizontalEventsScrollRect != null)
                        _horizontalEventsScrollRect.enabled = enabled;
                    else
                        GLog.Warning("_horizontalScrollRect in Events is null");

                    if (_bottomMenuScrollRect != null)
                        _bottomMenuScrollRect.enabled = enabled;
                    else
                    {
                        GLog.Warning("_bottomMenuScrollRect is null");
                    }
                }
            }
            
            base.OnGameEvent(gameEvent);
        }
        
        /// <summary>
        /// The open-screen request goes out on every enable, before the content is rebuilt.
        /// </summary>
        protected override void OnEnable()
        {
            SendAnalyticEventRequest();
            
            Setup();
            
            base.OnEnable();
        }

        /// <summary>
        /// Panels are built straight away, but centering waits on a job delayed by two frames.
        /// </summary>
        private void Setup()
        {
            SetupSubeventPanels();
            
            GameMaster.Jobs.AddJob( Job.CreateDelayedFrames( 2, () =>
            {
                // The panel may have been destroyed during the two-frame wait, so the job checks
                // again before touching the snap.
                if (this == null || this.Destroyed() || this.transform == null || this.gameObject == null)
                        return;

                // The snap-end handler is attached only after this initial snap; it unsubscribes
                // itself the first time it runs.
                SetupCurrentPosition();
                
                //add callback for snap cooldown 
                _horizontalEventsScrollRectSnap.OnSnapEndEvent += OnCenteredOnSetup;
            }, this));
        }

        /// <summary>
        /// Chooses the start position: with Unknown it snaps to index 0. Otherwise it clears the
        /// static first, prefers the loaded panel's follow rect and falls back to the marker; if
        /// neither exists for that type, nothing snaps and no button is activated.
        /// </summary>
        private void SetupCurrentPosition()
        {
            SubeventType subEventType = SubEventTypeToCenterOn;
            if (subEventType == SubeventType.Unknown)
            {
                _horizontalEventsScrollRectSnap.Snap(0, false);
                ActivateCorrectButton();
            }
            else
            {
                SubEventTypeToCenterOn = SubeventType.Unknown;
                
                QLNewSubEventBehaviour subEvent;
                if (_spawnedSubEvents.TryGetValue(subEventType, out subEvent))
                {
                    _horizontalEventsScrollRectSnap.Snap(subEvent.GetRectToFollow().gameObject, false);
                    ActivateCorrectButton();
                }
                else
                {
                    QLEventMarkerBehaviour loadingBehaviour;
                    if (_spawnedLoadingPanels.TryGetValue(subEventType, out loadingBehaviour))
                    {
                        _horizontalEventsScrollRectSnap.Snap(loadingBehaviour.gameObject, false);
                        ActivateCorrectButton();
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the content from the event's tabs. sortingOrder runs across all tabs rather
        /// than restarting per tab, so if tab 0 has two subevents and tab 1 has three, they get 1,
        /// 2 and then 3, 4, 5. Only types that got a marker count as active, and every cached
        /// object of any other type is destroyed at the end.
        /// </summary>
        private void SetupSubeventPanels()
        {
            // Everything in the bottom menu is deactivated first, so only the items prepared in
            // this pass are active again afterwards.
            DisableBottomMenu();

            List<EventTab> setup = Event.GetTabs();
            // With no tab list, the panels are deactivated and the method returns before the
            // stale-object cleanup, so cached objects are kept.
            if(setup == null)
            {
                DisableAllPanels();
                return;
            }
                
            List<SubeventType> subEventTypesActive = new List<SubeventType>();
            int sortingOrder = 1;
            for (int i = 0, iMax = setup.Count; i < iMax; i++)
            {
                QLEventTabMenuBehaviour tabBehaviour = GetTab(i);
                if (tabBehaviour == null)
                    continue;

                // The top bar is fetched, and created if needed, even for a tab that turns out to
                // have no subevents.
                QLFollowableTopBarObject followableTopBarObject = GetFollowableTopBar(i);

                EventTab tab = setup[i];
                tabBehaviour.Setup(tab);

                List<SubEvent> subEvents = tab.GetSubEventsForThisTab();
                if (subEvents == null || subEvents.Count <= 0)
                {
                    tabBehaviour.gameObject.Deactivate();
                    continue;
                }

                tabBehaviour.gameObject.Activate(); 
                    
                List<QLEventMarkerBehaviour> markers = new List<QLEventMarkerBehaviour>();
                for (int j = 0, jMax = subEvents.Count; j < jMax; j++)
                {
                    SubEvent subEvent = subEvents[j];
                    if (subEvent == null)
                        continue;

                    // sortingOrder is incremented before the call, so a subevent that PreparePanel
                    // rejects, such as one that should not be displayed, still uses up a number; a
                    // null subevent does not.
                    QLEventMarkerBehaviour marker = PreparePanel(subEvent, tabBehaviour, sortingOrder++);

                    if (marker == null)
                    {
                        GLog.Info("Not adding marker to be followed by a topBar");
                        continue;
                    }

                    subEventTypesActive.Add(subEvent.Type);
                    markers.Add(marker);
                }

                // Markers for this tab are already prepared at this point, so a missing top bar
                // only skips the top-bar setup.
                if (followableTopBarObject == null)
                {
                    GLog.Warning("Top bar is null so it cannot be setup");
                    continue;
                }
                
                followableTopBarObject.SetupEventTab(tab, markers);
            }
            
            DeleteUnnecessaryObjects(subEventTypesActive);
        }

        /// <summary>
        /// All four dictionaries are keyed by subevent type and pruned against the same active
        /// list.
        /// </summary>
        private void DeleteUnnecessaryObjects(List<SubeventType> subEventTypesActive)
        {
            DeleteUnnecessaryObjectsInDict(_spawnedButtons, subEventTypesActive);
            DeleteUnnecessaryObjectsInDict(_spawnedLoadingPanels, subEventTypesActive);
            DeleteUnnecessaryObjectsInDict(_buttonMarkers, subEventTypesActive);
            DeleteUnnecessaryObjectsInDict(_spawnedSubEvents, subEventTypesActive);
        }

        /// <summary>
        /// Overload for component values: it destroys the component's game object. Keys are
        /// collected during the loop and removed from the dictionary after it.
        /// </summary>
        private void DeleteUnnecessaryObjectsInDict<T>(Dictionary<SubeventType, T> dict, List<SubeventType> subEventTypesActive)
            where T: MonoBehaviour
        {
            List<SubeventType> removeButtons = new List<SubeventType>();
            foreach (KeyValuePair<SubeventType, T> buttonPair in dict.Each())
            {
                if (subEventTypesActive.Contains(buttonPair.Key)) continue;
                    
                removeButtons.Add(buttonPair.Key);

                if (buttonPair.Value != null)
                    Destroy(buttonPair.Value.gameObject);
            }
                
            for (int i = 0, iMax = removeButtons.Count; i < iMax; i++)
            {
                dict.Remove(removeButtons[i]);
            }
        }

        /// <summary>
        /// Same pruning for dictionaries that hold game objects directly; C# overload resolution
        /// picks this one for _buttonMarkers.
        /// </summary>
        private void DeleteUnnecessaryObjectsInDict(Dictionary<SubeventType, GameObject> dict, List<SubeventType> subEventTypesActive)
        {
            List<SubeventType> removeButtons = new List<SubeventType>();
            foreach (KeyValuePair<SubeventType, GameObject> buttonPair in dict.Each())
            {
                if (subEventTypesActive.Contains(buttonPair.Key)) continue;
                    
                removeButtons.Add(buttonPair.Key);

                if (buttonPair.Value != null)
                    Destroy(buttonPair.Value.gameObject);
            }
                
            for (int i = 0, iMax = removeButtons.Count; i < iMax; i++)
            {
                dict.Remove(removeButtons[i]);
            }
        }

        /// <summary>
        /// Prepares one subevent in this order: marker, button marker, bottom button, then the
        /// panel load. It returns the marker straight away, while the panel may still be loading;
        /// the button stays in its loading state until OnSubEventDownloaded gives it its graphic.
        /// </summary>
        private QLEventMarkerBehaviour PreparePanel(SubEvent sub, QLEventTabMenuBehaviour tabBehaviour, int sortingOrder)
        {
            if (tabBehaviour == null)
            {
                GLog.Warning("given tab behaviour is null, cannot set subevents if there is no corresponding tab to it");
                return null;
            }

            // Returning null here leaves the type out of the active list, so any objects cached
            // for it are destroyed at the end of SetupSubeventPanels.
            if (sub == null || ShouldNotBeDisplayed(sub.Type))
                return null;

            QLEventMarkerBehaviour marker = GetLoadingPanel(sub.Type, sortingOrder);
            if (marker == null)
            {
                GLog.Error("Can't setup subEvent if there is no marker panel for it");
                return null;
            }
            marker.gameObject.Activate();
            
            GameObject buttonMarker = GetButtonMarker(sub.Type);
            if (buttonMarker != null)
            {
                // The button marker and the button both use sortingOrder as their sibling index,
                // which keeps the bottom order in line with the horizontal marker order.
                buttonMarker.transform.SetSiblingIndex(sortingOrder);
                buttonMarker.gameObject.Activate();
            }

            QLEventBottomButtonBehaviour button = GetButton(sub.Type);
            if (button != null)
            {
                button.gameObject.Activate();
                // The click action captures this marker and button marker, so a click snaps both
                // scrolls to these exact objects.
                button.Setup( () => OnClickButtonAction(marker.gameObject, buttonMarker, sub.Type), null);
                button.SetLoading();
                button.CreateSubEventBadge(sub);
                button.transform.SetSiblingIndex(sortingOrder);
                
                //add the new button to the correct tab behaviour
                tabBehaviour.InsertButton(button, sub, sortingOrder);
            }
            
            // The callback can run at once, for a cached panel or for no bundle info, or later
            // when the asset loader finishes.
            GetSubevent(sub, sortingOrder, subEventBehaviour => OnSubEventDownloaded(sub, subEventBehaviour, button, marker, buttonMarker));

            return marker;
        }
        
        /// <summary>
        /// Returns the cached marker for the type, or creates one under _buttonMarkersParent and
        /// caches it.
        /// </summary>
        private GameObject GetButtonMarker(SubeventType subType)
        {
            if (_buttonMarkers.TryGetValue(subType, out GameObject spawnedMarker))
                return spawnedMarker;
            
            spawnedMarker = Instantiate(_buttonMarkerPrefab, _buttonMarkersParent, false);
            if (spawnedMarker == null)
            {
                GLog.Warning("Spawned button marker is null");
                return null;
            }

            _buttonMarkers[subType] = spawnedMarker;
            
            return spawnedMarker;
        }
        
        /// <summary>
        /// Only TopupPremiumDaily is filtered out.
        /// </summary>
        private bool ShouldNotBeDisplayed(SubeventType subType)
        {
            return (subType == SubeventType.TopupPremiumDaily);
        }

        /// <summary>
        /// Sets the flag so the next drag-end callback is ignored, and stores the type so that the
        /// next setup centers on it again.
        /// </summary>
        private void OnClickButtonAction(GameObject gameObjectToCenterOn, GameObject buttonMarker, SubeventType type)
        {
            _scrolledByButton = true;

            SubEventTypeToCenterOn = type;
            
            // using the loading game object to hold the bottom menu and the selected event panel in sync in behaviour
            _horizontalEventsScrollRectSnap.Snap(gameObjectToCenterOn, false);
            // buttonMarker is the button marker object, not the bottom button itself; the bottom bar
            // snaps to that marker.
            _bottomMenuScrollRectSnap.Snap(buttonMarker, false);
        }

        /// <summary>
        /// Finishes a subevent after its panel load. If the marker or the panel is missing, it
        /// deletes the button and its marker and destroys the placeholder. Otherwise it turns off
        /// the placeholder's loading state, sets up the panel, lets it drag the horizontal scroll,
        /// makes it follow the marker and gives the button its graphic.
        /// </summary>
        private void OnSubEventDownloaded(SubEvent sub, QLNewSubEventBehaviour subEventBehaviour, QLEventBottomButtonBehaviour button, QLEventMarkerBehaviour marker, GameObject buttonMarker)
        {
            // When the load finishes asynchronously the panel may already be destroyed, so this
            // returns before touching anything.
            if (this == null || this.Destroyed() || this.transform == null || this.gameObject == null)
                    return;
            
            if (sub == null)
            {
                GLog.Warning("Given subevent is null in OnSubEventDownloaded");
                return;
            }

            if (marker == null)
            {
                DeleteButton(sub, button);
                DisableLoading(sub, true);

                GLog.Warning("Spawned subevent marker is null", " subevent type : " + sub.Type);
                return;
            }

            if (subEventBehaviour == null)
            {
                DeleteButton(sub, button);
                DisableLoading(sub, true);

                GLog.Warning("Spawned subevent behaviour is null", " subevent type : " + sub.Type);
                return;
            }
            
            marker.DisableLoading();
            
            subEventBehaviour.Setup(sub);
            subEventBehaviour.SetScrollToDrag(_horizontalEventsScrollRect, _horizontalEventsScrollRectSnap);
            subEventBehaviour.SetTransformToFollow(marker.GetTransform());
            
            button.SetupButtonFromBundle(subEventBehaviour.GetButtonGraphicPrefab());

            // for rare-light refresh 
            GameMaster.Events.Rise(GameEventType.RefreshItemRewardIcons);
        }
        
        /// <summary>
        /// Removes the type's button marker and button from both the scene and their dictionaries.
        /// </summary>
        private void DeleteButton(SubEvent sub, QLEventBottomButtonBehaviour button)
        {
            if(sub == null) return;
            
            if (_buttonMarkers.TryGetValue(sub.Type, out GameObject marker))
            {
                Destroy(marker);
                _buttonMarkers.Remove(sub.Type);
            }
            
            _spawnedButtons.Remove(sub.Type);
            Destroy(button.gameObject);
        }

        /// <summary>
        /// Returns the cached tab for this index, or creates one; a new clone is moved to the last
        /// sibling, so tabs appear in the order they were created.
        /// </summary>
        public QLEventTabMenuBehaviour GetTab(int i)
        {
            if (_spawnedTabs.TryGetValue(i, out QLEventTabMenuBehaviour spawnedBehaviour))
                return spawnedBehaviour;
            
            spawnedBehaviour = Instantiate(_tabBehaviour, _menuTabsParent, false);
            if (spawnedBehaviour == null)
            {
                GLog.Warning("Couldn't instantiate event tab menu behaviour");
                return null;
            }
            
            spawnedBehaviour.transform.SetAsLastSibling();

            _spawnedTabs[i] = spawnedBehaviour;
            return spawnedBehaviour;
        }
        
        /// <summary>
        /// Runs once per Setup because it unsubscribes itself; it puts every loaded panel back at
        /// its local origin after the first snap ends.
        /// </summary>
        private void OnCenteredOnSetup()
        {
            _horizontalEventsScrollRectSnap.OnSnapEndEvent -= OnCenteredOnSetup;

            foreach (KeyValuePair<SubeventType, QLNewSubEventBehaviour> pair in _spawnedSubEvents.Each())
            {
                pair.Value.transform.localPosition = Vector3.zero;
            }
        }

        private void OnEventPanelsDragFinished(Transform obj)
        {
            // After a button-driven scroll, clearing the flag and returning keeps the selection
            // the click already made.
            if (_scrolledByButton)
            {
                _scrolledByButton = false;
                return;
            }
            
            // Finds the type whose marker is centered, by comparing game objects; if one is found
            // it activates that button and stores the type for the next open.
            Transform centeredObject = _horizontalEventsScrollRectSnap.GetCenteredObject();
            if (centeredObject == null)
            {
                Log.Message(MessageType.Warning, "Couldn't get centered game object from scrollrect snap");
                return;
            }

            GameObject go = centeredObject.gameObject;
            SubeventType keyOfCenteredObject  = SubeventType.Unknown;
            foreach (KeyValuePair<SubeventType, QLEventMarkerBehaviour> pair in _spawnedLoadingPanels.Each())
            {
                if (pair.Value.gameObject.Equals(go))
                {
                    keyOfCenteredObject = pair.Key;
                    break;
                }
            }

            if (keyOfCenteredObject != SubeventType.Unknown) // If unknown, it could be the player's header panel or the default one
            {
                ActivateButtonByKey(keyOfCenteredObject);
                SubEventTypeToCenterOn = keyOfCenteredObject;
            }
        }

        /// <summary>
        /// Same lookup as OnEventPanelsDragFinished, but it neither writes the static nor reads the
        /// click flag; the setup paths use it after their initial snap.
        /// </summary>
        private void ActivateCorrectButton()
        {
            Transform centeredObject = _horizontalEventsScrollRectSnap.GetCenteredObject();
            if (centeredObject == null)
            {
                Log.Message(MessageType.Warning, "Couldn't get centered game object from scrollrect snap");
                return;
            }

            GameObject go = centeredObject.gameObject;
            SubeventType keyOfCenteredObject  = SubeventType.Unknown;
            foreach (KeyValuePair<SubeventType, QLEventMarkerBehaviour> pair in _spawnedLoadingPanels.Each())
            {
                if (pair.Value.gameObject.Equals(go))
                {
                    keyOfCenteredObject = pair.Key;
                    break;
                }
            }

            if (keyOfCenteredObject != SubeventType.Unknown) // If unknown, it could be the player's header panel or the default one
            {
                ActivateButtonByKey(keyOfCenteredObject);
            }
        }
        
        /// <summary>
        /// Raises DeactivateButtons before activating only the chosen button. Entries whose object
        /// Unity has destroyed compare equal to null and are removed from the dictionary instead.
        /// </summary>
        private void ActivateButtonByKey(SubeventType key)
        {
            GameMaster.Events.Rise(GameEventType.DeactivateButtons);
            
            if (_spawnedButtons.TryGetValue(key, out QLEventBottomButtonBehaviour spawnedButton))
            {
                if (spawnedButton == null)
                {
                    _spawnedButtons.Remove(key);
                }
                else
                {
                    spawnedButton.SetActive();
                }
            }
            
            if (_buttonMarkers.TryGetValue(key, out GameObject spawnedMarker))
            {
                if (spawnedMarker == null)
                {
                    _buttonMarkers.Remove(key);
                }
                else
                {
                    // Snapping to the marker scrolls the bottom menu so the selected button comes
                    // into view.
                    _bottomMenuScrollRectSnap.Snap(spawnedMarker, false);
                }
            }
        }

        private void SendAnalyticEventRequest()
        {
            ClientOpenScreenRequest request = new ClientOpenScreenRequest(SceneSwitcher.GameplayScreen.EventsPanelNew);
            // No response callback is passed.
            GameMaster.Network.SendRequest(request, null, false, true);
        }

        /// <summary>
        /// Outside the small-count case, the left arrow shows from 0.02 and the right arrow up to
        /// 0.98: at 0 only the right one shows, at 0.5 both do, and at 1 only the left one shows.
        /// </summary>
        private void UpdateBottomScrollbarArrows()
        {
            if (_spawnedButtons.Count < MINIMUM_SCROLLABLE_COUNT_OF_EVENT_BUTTONS)
            {
                _leftBottomMenuArrow.SetActive(false);
                _rightBottomMenuArrow.SetActive(false);
            }
            else
            {
                _leftBottomMenuArrow.SetActive(_bottomMenuScrollRect.horizontalNormalizedPosition >= 0.02f);
                _rightBottomMenuArrow.SetActive(_bottomMenuScrollRect.horizontalNormalizedPosition <= 0.98f);
            }
        }

        /// <summary>
        /// With destroy set, it also removes the placeholder and its dictionary entry; the removal
        /// uses marker.Type, which GetLoadingPanel set to the same key the panel is stored under.
        /// </summary>
        private void DisableLoading(SubEvent subevent, bool destroy = false)
        {
            if (this == null || this.transform == null || this.gameObject == null || subevent == null)
                return;

            QLEventMarkerBehaviour marker;
            if (!_spawnedLoadingPanels.TryGetValue(subevent.Type, out marker))
                return;
            
            marker.DisableLoading();
            if (destroy)
            {
                _spawnedLoadingPanels.Remove(marker.Type);
                Destroy(marker.gameObject);
            }
        }

        /// <summary>
        /// Only deactivates; the objects stay cached for the next setup to reactivate.
        /// </summary>
        private void DisableBottomMenu()
        {
            foreach (KeyValuePair<SubeventType, QLEventBottomButtonBehaviour> pair in _spawnedButtons.Each())
                pair.Value.gameObject.Deactivate();
            foreach (KeyValuePair<int, QLEventTabMenuBehaviour> pair in _spawnedTabs.Each())
                pair.Value.gameObject.Deactivate();
            foreach (KeyValuePair<SubeventType, GameObject> pair in _buttonMarkers.Each())
                pair.Value.gameObject.Deactivate();
        }

        /// <summary>
        /// Used only when the event has no tab list, alongside the bottom menu that was already
        /// deactivated.
        /// </summary>
        private void DisableAllPanels()
        {
            foreach (KeyValuePair<SubeventType, QLNewSubEventBehaviour> pair in _spawnedSubEvents.Each())
                pair.Value.gameObject.Deactivate();
            foreach (KeyValuePair<SubeventType, QLEventMarkerBehaviour> pair in _spawnedLoadingPanels.Each())
                pair.Value.gameObject.Deactivate();
        }
        
        /// <summary>
        /// Filters all spawned buttons by SubEventTabId and returns them in dictionary enumeration
        /// order.
        /// </summary>
        public List<QLEventBottomButtonBehaviour> GetSpawnedButtonsBySubEventTabId(int id)
        {
            List<QLEventBottomButtonBehaviour> buttons = new List<QLEventBottomButtonBehaviour>();

            List<QLEventBottomButtonBehaviour> list = _spawnedButtons.Values.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].SubEventTabId == id)
                {
                    buttons.Add(list[i]);
                }
            }

            return buttons;
        }

        public List<QLEventBottomButtonBehaviour> GetSpawnedButtons()
        {
            return _spawnedButtons.Values.ToList();
        }

        /// <summary>
        /// "First" follows dictionary enumeration, not sorting order; it returns null when there
        /// are no buttons.
        /// </summary>
        public QLEventBottomButtonBehaviour GetFirstSpawnedButton()
        {
            List<QLEventBottomButtonBehaviour> buttons = _spawnedButtons.Values.ToList();
            
            return buttons.FirstOrDefault();
        }

        /// <summary>
        /// Besides returning the button, it also activates its game object.
        /// </summary>
        public QLEventBottomButtonBehaviour GetSpawnedButton(SubeventType type)
        {
            if (!_spawnedButtons.ContainsKey(type))
                return null;
            
            QLEventBottomButtonBehaviour button = _spawnedButtons[type];
            if (button == null)
                return null;

            button.gameObject.SetActive(true);
            return button;
        }

        /// <summary>
        /// Reuses the cached button if it still exists; otherwise it instantiates a new one, with
        /// no parent, and overwrites the entry.
        /// </summary>
        private QLEventBottomButtonBehaviour GetButton(SubeventType type)
        {
            if (_spawnedButtons.ContainsKey(type))
            {
                QLEventBottomButtonBehaviour button = _spawnedButtons[type];
                if (button != null)
                {
                    button.gameObject.SetActive(true);
                    return button;
                }
            }
            
            GameObject buttonGameObj = Instantiate(_bottomButtonPrefab);
            if (buttonGameObj == null)
            {
                Log.Message(MessageType.Warning, "Bottom event button prefab is null");
                return null;
            }
            
            QLEventBottomButtonBehaviour buttonBehaviour = buttonGameObj.GetComponent<QLEventBottomButtonBehaviour>();
            if (buttonBehaviour == null)
            {
                Log.Message(MessageType.Warning, "Spawned button dont have correct behaviour component");
                return null;
            }
            
            _spawnedButtons[type] = buttonBehaviour;
            return buttonBehaviour;
        }

        /// <summary>
        /// A cached panel is returned as it is, so its sibling index and name are set only when it
        /// is first created.
        /// </summary>
        private QLEventMarkerBehaviour GetLoadingPanel(SubeventType type, int sortingOrder)
        {
            if (_spawnedLoadingPanels.TryGetValue(type, out QLEventMarkerBehaviour spawnedPanel))
            {
                spawnedPanel.gameObject.SetActive(true);
                return spawnedPanel;
            }

            GameObject panelGameObj = ResourceLoader.GameObjectLoadUUIEventMarkerNew();
            if (panelGameObj == null)
            {
                Log.Message(MessageType.Warning, "prefab of event screen placeholder is null");
                return null;
            }
            
            GameObject panelClone = Instantiate(panelGameObj, _parentForMarkers, false);
            if (panelClone == null)
                return null;
            panelClone.transform.SetSiblingIndex(sortingOrder);
            
            spawnedPanel = panelClone.GetComponent<QLEventMarkerBehaviour>();
            if (spawnedPanel == null)
            {
                Log.Message(MessageType.Warning, "spawned event screen placeholder is null");
                return null;
            }
            
            spawnedPanel.EnableLoading();
            spawnedPanel.Type = type;
            // The name starts with sortingOrder padded by AddLeadingZeros to width 4.
            spawnedPanel.name = StringFormatter.AddLeadingZeros(sortingOrder,4) + ".loading";

            _spawnedLoadingPanels[type] = spawnedPanel;
            return spawnedPanel;
        }

        /// <summary>
        /// Three cases. Without bundle info, any old panel is destroyed and null is reported, which
        /// leads to the button and marker being removed. With a live cached panel and an unchanged
        /// graphics id, that panel is reactivated and reported synchronously. Otherwise the old
        /// panel is destroyed, the new id is recorded and the prefab is loaded asynchronously.
        /// </summary>
        private void GetSubevent(SubEvent subEvent, int sortingOrder, System.Action<QLNewSubEventBehaviour> onLoaded)
        {
            if (onLoaded == null)
            {
                Log.Message(MessageType.Warning, "needed parameter on loaded is null");
                return;
            }
            
            if (subEvent.AssetBundleInfo == null)
            {
                //if there is a old subevent delete it
                if (_spawnedSubEvents.ContainsKey(subEvent.Type) && _spawnedSubEvents[subEvent.Type] != null)
                {
                    Destroy(_spawnedSubEvents[subEvent.Type].gameObject);
                    _spawnedSubEvents.Remove(subEvent.Type);
                }

                onLoaded.Invoke(null);
                return;
            } 
            
            //if subevent is already loaded - return it
            if (_spawnedSubEvents.ContainsKey(subEvent.Type) && _spawnedSubEvents[subEvent.Type] != null  && _currentGraphicAdresses.ContainsKey(subEvent.Type) && _currentGraphicAdresses[subEvent.Type] == subEvent.AssetBundleInfo.GraphicsId.ToString())
            {
                _spawnedSubEvents[subEvent.Type].gameObject.SetActive(true);
                onLoaded.Invoke(_spawnedSubEvents[subEvent.Type]);
                return;
            }
            
            if (_spawnedSubEvents.ContainsKey(subEvent.Type) && _spawnedSubEvents[subEvent.Type] != null)
            {
                Destroy(_spawnedSubEvents[subEvent.Type].gameObject);
                _spawnedSubEvents.Remove(subEvent.Type);
            }
            
            // The id is recorded before the load finishes, so a later call compares against it
            // even while the load is still pending.
            _currentGraphicAdresses[subEvent.Type] = subEvent.AssetBundleInfo.GraphicsId.ToString();
            
            ResourceLoader.LoadUuiSubEventPanel(subEvent, prefab =>
            {
                if (prefab == null)
                {
                    Log.Message(MessageType.Warning, "Cannot load prefab from bundle for subevent: ",subEvent.Type);
                    onLoaded.Invoke(null);
                    return;
                }
                
                // If the panel is destroyed before the load ends, this returns without calling
                // onLoaded at all.
                if (this == null || this.Destroyed() || this.gameObject == null || this.transform == null)
                        return;

                GameObject go = Instantiate(prefab);
                if (go == null)
                {
                    Log.Message(MessageType.Warning, "Spawned event panel is null");
                    onLoaded.Invoke(null);
                    return;
                }

                //_spawnedSubEvents remembers the go in the end
                
                go.name = StringFormatter.AddLeadingZeros(sortingOrder,4) + prefab.name;
                // The parent is set after instantiation, so the local position, scale and rotation
                // are reset explicitly right after.
                go.transform.SetParent(_parentForBehaviours);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.transform.localEulerAngles = Vector3.zero;

                QLNewSubEventBehaviour behaviour = go.GetComponent<QLNewSubEventBehaviour>();
                if (behaviour == null)
                {
                    Log.Message(MessageType.Warning, "Spawned event panel dont have correct behaviour component");
                    onLoaded.Invoke(null);
                    return;
                }
                
                // If another load for the same type has meanwhile stored a different instance,
                // that instance is destroyed before this one takes its place.
                if (_spawnedSubEvents.TryGetValue(subEvent.Type, out QLNewSubEventBehaviour previous) && previous != null && previous != behaviour)
                    Destroy(previous.gameObject);

                _spawnedSubEvents[subEvent.Type] = behaviour;
                onLoaded.Invoke(behaviour);
            });
        }
        
        /// <summary>
        /// Returns the cached top bar for this tab index, or instantiates one under
        /// _parentForTopBars and caches it.
        /// </summary>
        private QLFollowableTopBarObject GetFollowableTopBar(int i)
        {
            if (_followableTopBarObjects.TryGetValue(i, out QLFollowableTopBarObject spawnedBehaviour))
                return spawnedBehaviour;
            
            spawnedBehaviour = Instantiate(_topBarPrefab, _parentForTopBars, false);
            if (spawnedBehaviour == null)
            {
                GLog.Warning("instantiated top bar is null");
                return null;
            }
            
            _followableTopBarObjects[i] = spawnedBehaviour;
            return spawnedBehaviour;
        }
        
        protected override void OnDisable()
        {
            // An expired event is cleared when the panel is disabled.
            if (GameMaster.World.EventNew.IsExpired())
            {
                //turn off the event, as this is old architecture and event logic is different
                GameMaster.World.EventNew.ClearEvent();
            }

            base.OnDisable();
        }
    } // class QLNewEventsPanelBehaviour
} // namespace Questland
