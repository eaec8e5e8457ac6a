/*
 * Lists extract recipes in two grids, normal and featured, and lets the player pick one to set as
 * current. Setup fills each grid through SetupRecipes and GetSlot, which reuse pooled slot objects
 * kept per type in _spawnedSlots, and then reads the current recipe id and updates the select
 * button. Update follows the event location mode: it reruns Setup two seconds after the event
 * starts, reruns it once when time left reaches zero, and otherwise rewrites the countdown text
 * only when the second count changes. A slot click stores its id through OnSelected, and
 * OnClickSelectRecipe applies that id and closes the popup.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



namespace Questland
{
    public class QLExtractRecipesPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField]
        TMPro.TextMeshProUGUI _textTimer;
        [SerializeField]
        private Transform _prefabToSpawn;
        [SerializeField]
        private Transform _normalRecipesGrid;
        [SerializeField]
        private Transform _featuredRecipesGrid;
        [SerializeField]
        private GameObject _gridMarginObj;
        [SerializeField]
        private QLButtonLoader _selectButton;
        [SerializeField]
        private ContentSizeFitter _sizeFitter;

        /// <summary>
        /// Placeholders are filled, in order, with the localized label, the timer icon string and
        /// the formatted time left, separated by spaces.
        /// </summary>
        private const string TIMER_FORMAT = "{0} {1} {2}";
        private const string TIMER_TEXT = "I_EVENT_RECIPES_WILL_ENDS_IN";
        private List<ExtractRecipe> _recipes;

        /// <summary>
        /// Slot pools keyed by TYPE_NORMAL and TYPE_EVENT, where list index i holds the slot for
        /// the i-th recipe of that pool; on refresh, slots are hidden and reused rather than
        /// destroyed.
        /// </summary>
        private Dictionary<string, List<QLExtractRecipeSlot>> _spawnedSlots = new Dictionary<string, List<QLExtractRecipeSlot>>();

        /// <summary>
        /// Zero means no recipe is chosen, and SetupButton then disables the select button.
        /// </summary>
        private uint CurrentlySetId;
        /// <summary>
        /// Last value written to the timer text, so Update rebuilds the string only when the
        /// whole-second count changes.
        /// </summary>
        private int _secondsLeft;

        /// <summary>
        /// Set in OnEnable while the event has not yet started, so Update can schedule a rebuild
        /// once it starts.
        /// </summary>
        private bool _waitForStartTime;
        /// <summary>
        /// Stops the time-left-reached-zero branch in Update from calling Setup again every frame
        /// after it has run once.
        /// </summary>
        private bool _reloaded;

        /// <summary>
        /// Loaded lazily from the recipe store; if the store returns null, it is asked again on the
        /// next access. The grids use GetRecipes and GetFeaturedRecipes, and this list serves only
        /// as a null gate.
        /// </summary>
        private List<ExtractRecipe> Recipes
        {
            get
            {
                if (_recipes == null)
                {
                    _recipes = GameMaster.World.ExtractRecipes.GetAllRecipes();
                }

                return _recipes;
            }
        }

        protected override void OnEnable()
        {
            // Evaluated before Setup so that Update knows whether to watch for the start of the
            // event.
            _waitForStartTime = GetFeaturedTimeToStart() > 0;

            Setup();
            base.OnEnable();
        }

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[] { GameEventType.NewExtractRecipes, GameEventType.LocalizationChanged });
            // Must run before any Setup, because SetupRecipes indexes _spawnedSlots[type]
            // directly, and a missing key would throw there before GetSlot could add it.
            InitializeSlotsDictionary();

            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _selectButton.UpdateContent();
            base.UpdateLocalization();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (gameEvent.Type == GameEventType.NewExtractRecipes)
            {
                Setup();
            }

            base.OnGameEvent(gameEvent);
        }

        void Update()
        {
            if (!FeaturedRecipesEnabled()) return;

            if (_waitForStartTime)
            {
                if (GetFeaturedTimeToStart() <= 0)
                {
                    _waitForStartTime = false;
                    // Returns at once, so the timer text is not updated this frame, and Setup runs
                    // two seconds later through the job system.
                    GameMaster.Jobs.AddJob(Job.CreateDelayedSec(2, Setup, this));
                    return;
                }
            }

            // GetFeaturedTimeLeft yields 0 when the mode is missing, not started or finished.
            int secondsLeft = GetFeaturedTimeLeft();
            if (secondsLeft <= 0 && !_reloaded)
            {
                _reloaded = true;
                Setup();
                return;
            }

            // Same second as last frame, so nothing to redraw.
            if (secondsLeft == _secondsLeft) return;

            _secondsLeft = secondsLeft;
            _textTimer.text = string.Format(TIMER_FORMAT,
                Lexicon.GetByTextTag(TIMER_TEXT),
                QLTextIconGetter.GetIconString(QLTextIconType.Timer, _textTimer.color),
                StringFormatter.TimeWithSymbols(_secondsLeft));
        }

        void InitializeSlotsDictionary()
        {
            _spawnedSlots[TYPE_NORMAL] = new List<QLExtractRecipeSlot>();
            _spawnedSlots[TYPE_EVENT] = new List<QLExtractRecipeSlot>();
        }

        void Setup()
        {
            // Unity's overloaded == makes this == null true for a destroyed component, which
            // covers the delayed job firing after the popup is gone.
            if (this == null || this.Destroyed() || Recipes == null)
            {
                return;
            }

            // Whether featured recipes are currently shown is passed to the store, so the normal
            // pool can depend on the event state.
            List<ExtractRecipe> normalPool = GameMaster.World.ExtractRecipes.GetRecipes(ShowFeaturedRecipes());
            List<ExtractRecipe> eventPool = GameMaster.World.ExtractRecipes.GetFeaturedRecipes();

            SetupRecipes(normalPool, TYPE_NORMAL);
            SetupRecipes(eventPool, TYPE_EVENT);

            // Order matters: SetupButton reads CurrentlySetId, so the id must be refreshed first.
            SetupCurrentId();
            SetupButton();

            // Forces the size fitter to recompute now, after slot activation in the grids has
            // changed.
            _sizeFitter.SetLayoutHorizontal();
            _sizeFitter.SetLayoutVertical();
        }

        void SetupButton()
        {
            // Starts disabled so the button stays off when Recipes is null.
            _selectButton.IsEnabled = false;

            if (Recipes == null)
            {
                return;
            }

            if (CurrentlySetId == 0)
            {
                _selectButton.IsEnabled = false;
            }
            else
            {
                _selectButton.IsEnabled = true;
            }
        }

        void SetupCurrentId()
        {
            if (Recipes == null)
            {
                return;
            }

            ExtractRecipe currentRecipe = GameMaster.World.ExtractRecipes.GetCurrentRecipe();
            CurrentlySetId = currentRecipe != null ? currentRecipe.ID : 0;
        }

        private const string TYPE_NORMAL = "NORMAL";
        private const string TYPE_EVENT = "EVENT";

        void SetupRecipes(List<ExtractRecipe> recipes, string type)
        {
            if (recipes == null)
            {
                return;
            }

            // With no featured window open, the event grid and its margin are hidden and its slots
            // are left untouched.
            if (!ShowFeaturedRecipes() && type == TYPE_EVENT)
            {
                _featuredRecipesGrid.gameObject.Deactivate();
                _gridMarginObj.Deactivate();
                return;
            }

            // Every pooled slot of this type is hidden first, and GetSlot reactivates one per
            // recipe index, so slots left over from a longer earlier list stay hidden.
            foreach (var slot in _spawnedSlots[type].Each())
                if (slot != null)
                {
                    slot.gameObject.SetActive(false);
                }

            for (int i = 0, end = recipes.Count; i < end; ++i)
            {
                var recipe = recipes[i];
                QLExtractRecipeSlot slot = GetSlot(i, type);

                if (slot == null) continue;

                if (!IsRecipeValid(recipe)) continue;

                slot.Setup(recipe, OnSelected, type == TYPE_EVENT);
                // Builds a name key from a settable flag ("1" if it can be set, otherwise "2"),
                // then 10 minus the numeric quality, then the index padded to three digits; for
                // example, a settable recipe of quality 4 at index 7 gets "1", "6" and the padded
                // 7.
                slot.name = recipe.IsAbleToSet() ? "1" + (10 - (int)recipe.ResultItem.Quality) + StringFormatter.AddLeadingZeros(i, 3) : "2" + (10 - (int)recipe.ResultItem.Quality) + StringFormatter.AddLeadingZeros(i, 3);
            }

            if (ShowFeaturedRecipes() && type == TYPE_EVENT)
            {
                // The event grid and its margin are shown only when the featured pool is
                // non-empty.
                bool hasRecipes = recipes.Count > 0;
                _featuredRecipesGrid.gameObject.ChangeActive(hasRecipes);
                _gridMarginObj.ChangeActive(hasRecipes);
            }
        }

        bool ShowFeaturedRecipes()
        {
            // True only while the feature flag is on and the event location mode is running with
            // time left.
            return FeaturedRecipesEnabled() && GetFeaturedTimeLeft() > 0;
        }

        bool FeaturedRecipesEnabled()
        {
            return GameMaster.World.ExtractRecipes.FeaturedRecipesEnabled();
        }

        int GetFeaturedTimeLeft()
        {
            SingleEventMode eventMode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation);
            return (eventMode != null && eventMode.HaveStarted && !eventMode.IsFinished) ? eventMode.SecondsLeftToEnd() : 0;
        }

        int GetFeaturedTimeToStart()
        {
            SingleEventMode eventMode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation);
            // Zero once the mode has started or when it does not exist, which ends the wait in
            // Update.
            return (eventMode != null && !eventMode.HaveStarted) ? eventMode.SecondsLeftToStart() : 0;
        }

        bool IsRecipeValid(ExtractRecipe recipe)
        {
            if (recipe == null)
            {
                Log.Message(MessageType.Warning, "Recipe is null");
                return false;
            }

            if (recipe.ResultItem == null)
            {
                Log.Message(MessageType.Warning, "Result item for extract recipe(", recipe.ID, ") is null");
                return false;
            }

            // A missing component rejects the recipe without logging, unlike the two checks above.
            if (recipe.Component == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the clicked id, calls Unselect on every pooled slot of both types, and then
        /// re-evaluates the select button.
        /// </summary>
        void OnSelected(uint recipeId)
        {
            CurrentlySetId = recipeId;

            string[] types = { TYPE_NORMAL, TYPE_EVENT };

            foreach (var type in types)
            {
                for (int i = 0, count = _spawnedSlots[type].Count; i < count; ++i)
                {
                    _spawnedSlots[type][i].Unselect();
                }
            }

            SetupButton();
        }

        public void OnClickSelectRecipe()
        {
            // CurrentlySetId is unsigned, so this test only catches zero.
            if (CurrentlySetId <= 0)
            {
                Log.Message(MessageType.Warning, "Button select should be disabled when no recipe is selected");
                return;
            }

            ExtractRecipe recipe = GameMaster.World.ExtractRecipes.Get(CurrentlySetId, false);

            if (recipe == null)
            {
                Log.Message(MessageType.Error, "Recipe is null, id : " + CurrentlySetId);
                return;
            }

            // Applies the recipe through the store and then closes, so the popup is not left
            // showing a stale selection.
            recipe.SetAsCurrent();
            CloseSelf();
        }

        /// <summary>
        /// Returns the pooled slot at index i, activated, when one exists; otherwise it
        /// instantiates the prefab under the grid for the type (normal goes to the normal grid, any
        /// other type to the featured grid), zeroes its local position and rotation, and stores it
        /// at i, either replacing a null entry or appending. Callers pass i counting up from 0, so
        /// an append lands at index i.
        /// </summary>
        QLExtractRecipeSlot GetSlot(int i, string type)
        {
            // Guards types other than the two created in InitializeSlotsDictionary.
            if (!_spawnedSlots.ContainsKey(type)) _spawnedSlots[type] = new List<QLExtractRecipeSlot>();

            var spawnedSlots = _spawnedSlots[type];

            if (i < spawnedSlots.Count)
            {
                if (spawnedSlots[i] != null)
                {
                    spawnedSlots[i].gameObject.SetActive(true);
                    return spawnedSlots[i];
                }
            }

            Transform parent = type == TYPE_NORMAL ? _normalRecipesGrid : _featuredRecipesGrid;
            Transform spawnedObject = Instantiate(_prefabToSpawn, parent, false);

            if (spawnedObject == null)
            {
                Log.Message(MessageType.Error, "Spawned slot is null");
                return null;
            }

            spawnedObject.localPosition = Vector3.zero;
            spawnedObject.localEulerAngles = Vector3.zero;

            var extractSlot = spawnedObject.GetComponent<QLExtractRecipeSlot>();

            if (extractSlot == null)
            {
                Log.Message(MessageType.Error, "spawned slot doesn't have ExtractRecipeSlot.");
                return null;
            }

            if (i < spawnedSlots.Count)
            {
                spawnedSlots[i] = extractSlot;
            }
            else
            {
                spawnedSlots.Add(extractSlot);
            }

            extractSlot.gameObject.SetActive(true);
            return extractSlot;
        }
    }
}
