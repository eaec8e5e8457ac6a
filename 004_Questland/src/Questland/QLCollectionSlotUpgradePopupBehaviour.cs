/*
 * Popup that spends a collection currency to raise one collection slot's percentage bonus, either
 * once or as a batch of up to ten. Upgrade deducts the cost locally, freezes stat updates, resets
 * the display, sends the network request and starts the progress-bar animation. The result arrives
 * separately through the CollectionSlotUpgradeResult event, as a float or, for batches, as an
 * array of doubles. CheckCompleted acts only after both the request callback and the animator's
 * AnimationFinished call have happened. It then re-enables the buttons, shows the final stat and
 * allows closing again. In batch mode the animator's loop-cycle callbacks walk the result array,
 * firing a success or failure trigger and advancing the shown stat for each cycle.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Questland
{
    public class QLCollectionSlotUpgradePopupBehaviour : GenericPopupBehaviour
    {
		/// <summary>
		/// Trigger names on _progressBarAnimator. The success and failure triggers are reset at
		/// each start so one left over from an earlier run doesn't fire.
		/// </summary>
		private const string TRIGGER_START = "start";
		private const string TRIGGER_SUCCESS = "success";
		private const string TRIGGER_FAILURE = "failure";
		/// <summary>
		/// Rich text where {0} is the stat icon string shown at 110% size and {1} is the stat
		/// number after a plus sign.
		/// </summary>
		private const string STAT_VALUE_FORMAT = "<size=110%>{0}<size=100%> +{1}";

		public class Config
		{
            public GearItem.StatType        StatType;
            public QLTextIconType           IconType;
            public int                      SlotNumber;
            public CollectionsType          CollectionType;
            public GearItem                 Item;
        }

		[SerializeField] private Image                      _arrow;
        [SerializeField] private Image                      _statIcon;
        [SerializeField] private Sprite[]                   _statIcons;
        [SerializeField] private QLButtonLoader             _upgradeButton;
        [SerializeField] private QLButtonLoader             _upgradeX10Button;
        [SerializeField] private TextMeshProUGUI            _title;
        [SerializeField] private TextMeshProUGUI            _info;
        [SerializeField] private TextMeshProUGUI            _success;
        [SerializeField] private TextMeshProUGUI            _failure;
        [SerializeField] private TextMeshProUGUI            _statCurrent;
        [SerializeField] private TextMeshProUGUI            _statBefore;
        [SerializeField] private TextMeshProUGUI            _statAfter;
        [SerializeField] private TextMeshProUGUI            _statName;
        [SerializeField] private TextMeshProUGUI            _currentStatValue;
        [SerializeField] private Color                      _beforeColor;
        [SerializeField] private Color                      _successColor;
        [SerializeField] private Color                      _failureColor;
		[SerializeField] private QLProgressBar              _progressBar;
		[SerializeField] private ParticleSystem[]           _particles;
		[SerializeField] private Animator                   _progressBarAnimator;
        [SerializeField] private Image                      _progressBarImage;

		private Config                                      _config;
		private bool                                        _requestCompleted;
		private bool                                        _animationCompleted;
		private float                                       _newUpgradeValue;
		/// <summary>
		/// Each particle renderer's sorting order as it was at the first SetDepth. Later depth
		/// changes are offset from these, so they don't pile up.
		/// </summary>
		private Dictionary<Renderer, int>                   _origianlSortingOrders;
		private bool                                        _upgradeX10InProgress;
		private int                                         _upgradeX10LoopCount;
		/// <summary>
		/// Per-cycle changes for a batch upgrade, taken from the result event. Null in single mode
		/// or until the event arrives.
		/// </summary>
		private double[]                                    _upgradeX10Results;
		/// <summary>
		/// Running stat shown during a batch. It starts at the slot's current value and each
		/// cycle's change is added to it.
		/// </summary>
		private float                                       _upgradeX10CurrentStat;

		private TweenBase                                   _tweenStatBump;
        private TweenBase                                   _tweenHeaderBump;
		/// <summary>
		/// Cleared by Upgrade and set again by CheckCompleted or OnDisable; CloseSelf does nothing
		/// while it is false.
		/// </summary>
		private bool                                        _closingPopupEnabled = true;

		protected override void Awake ()
		{
			ListenToEvents (GameEventType.LocalizationChanged, GameEventType.CollectionSlotUpgradeResult);
			base.Awake ();
		}

        protected override void OnEnable()
        {
            base.OnEnable();

            _upgradeButton.IsEnabled = true;
            if (_upgradeX10Button != null)
            {
                _upgradeX10Button.IsEnabled = true;
            }
        }

        protected override void OnDisable()
        {
			Audio.StopSound("collection_upgrade_loop");
			
			// Removes the bump tweens this popup created so none keep running on a disabled popup.
			TweensManager.RemoveAllAnimationsByCreator(this);
			_closingPopupEnabled = true;

            base.OnDisable();
        }

		public override void SetDepth (int depth)
		{
			// this == null catches a destroyed Unity object whose C# reference still exists.
			if (this == null || Destroyed())
			{
				return;
			}

			base.SetDepth (depth);

			if (_particles == null)
			{
				return;
			}

			if (_origianlSortingOrders == null)
			{
				_origianlSortingOrders = new Dictionary<Renderer, int>();
				// Collects the renderer on each particle object and on all of its children.
				// GetComponentsInChildren also returns the root, and the dictionary key absorbs
				// that duplicate. A particle that is null or has no root renderer is skipped
				// together with its children.
				for (int i = 0; i < _particles.Length; ++i)
				{
					if (_particles[i] == null) continue;
					Renderer r = _particles[i].gameObject.GetComponent<Renderer>();
					if (r == null) continue;
					_origianlSortingOrders[r] = r.sortingOrder;
					foreach (Renderer renderer in _particles[i].gameObject.GetComponentsInChildren<Renderer>())
					{
						_origianlSortingOrders[renderer] = renderer.sortingOrder;
					}
				}
			}

			foreach (var item in _origianlSortingOrders)
			{
				// Example: an original order of 2 at depth 10 becomes 2 + 10 + 1 = 13.
				item.Key.sortingOrder = item.Value + depth + 1;
			}
		}

		protected override void UpdateLocalization ()
		{
			_title.text         = Lexicon.GetByTextTag("T_SLOT_UPGRADE");
			_info.text          = Lexicon.GetByTextTag("I_SLOT_UPGRADE_INFO");
			_success.text       = Lexicon.GetByTextTag("I_SUCCESS");
			_failure.text       = Lexicon.GetByTextTag("I_FAILURE");
		}

		protected override void OnGameEvent (GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.CollectionSlotUpgradeResult:
					if (gameEvent.Parameter == null)
					{
						return;
					}

					// An array counts as batch results only while the batch flag is on. Its last
					// entry becomes _newUpgradeValue, which picks the end sound and the final
					// colour.
					if (GameMaster.Flags.CollectionUpgradeX10 &&
					    gameEvent.Parameter.GetType().IsArray)
					{
						_upgradeX10Results = (double[])gameEvent.Parameter;
						_newUpgradeValue = (float) _upgradeX10Results[_upgradeX10Results.Length - 1];
					}
					else if (gameEvent.Parameter is float)
					{
						_newUpgradeValue = (float) gameEvent.Parameter;
					}
					else if (gameEvent.Parameter != null)
					{
						GLog.Warning($"Event parameter is invalid {gameEvent.Parameter.GetType()}");
					}
					else
					{
						GLog.Warning($"Event parameter is null");
					}
					break;
			}

			base.OnGameEvent(gameEvent);
		}

        public override TweenBase Show (object parameter)
        {
			Config slotConfig = parameter as Config;

			if (slotConfig != null)
			{
				_config = slotConfig;
				Setup();
			}
			else
			{
				// With no Config the popup closes one frame later, after base.Show below has run.
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
			}

			return base.Show(parameter);
		}

		public void Upgrade()
		{
			Upgrade(false);
		}
		
		public void Upgrade(bool x10 = false)
		{
			uint collectionCurrencyTemplateID = GameMaster.World.Config.GetCollectionCurrencyTemplateID(_config.CollectionType);
			int itemsAmount = GameMaster.World.Items.ItemAmount(collectionCurrencyTemplateID);
			int upgradeCost = GameMaster.World.Config.GetCollectionUpgradeCost(_config.CollectionType);

			// Checks that one upgrade is affordable; the batch count below is then limited by how
			// much currency is held.
			if (itemsAmount < upgradeCost)
			{
				AlertManager.Instance.ShowAlert("I_NOT_ENOUGH_ITEMS");
				return;
			}

			// Example: 35 held at cost 10 gives a batch of 3. With 15 held it gives 1, so x10
			// becomes false and a single upgrade is sent.
			int upgradeAmount = x10 ? GetUpgradeAmount() : 1;
			x10 = upgradeAmount < 2 ? false : x10;
			if (upgradeAmount < 1)
			{
				GLog.Warning("Collection upgrade can't be perform when upgrade count (amount) is less than 1");
				return;
			}

			GearItem collectionItem = GameMaster.World.Items.FindItemByTemplateId(collectionCurrencyTemplateID);

			if (collectionItem != null)
			{
				// The currency is deducted locally before the request is sent: cost times count,
				// for example 10 × 3 = 30.
				GameMaster.World.Items.ChangeItemAmount(collectionItem, -upgradeCost * upgradeAmount);
			}

			// Matched by StatsUpdateUnfreeze in AnimationFinished.
			GameMaster.Events.Rise(GameEventType.StatsUpdateFreeze);

			// Resets the shown values to the pre-upgrade state and relabels the buttons using the
			// balance after the deduction.
			Setup();

			// Every collection type other than Collection2 maps to Collection1.
			GearItem.EquipedPlace equipedPlace = _config.CollectionType == CollectionsType.Collection2 ? GearItem.EquipedPlace.Collection2 : GearItem.EquipedPlace.Collection1;

			_requestCompleted				= false;
            _animationCompleted             = false;
            _newUpgradeValue                = 0;
			_closingPopupEnabled			= false;
            _upgradeButton.IsEnabled        = false;
            if (_upgradeX10Button != null)
            {
                _upgradeX10Button.IsEnabled     = false;
            }

			if (x10 && GameMaster.Flags.CollectionUpgradeX10)
			{
				// Seeds the running total with the slot's current value so each cycle's change is
				// added to it.
				_upgradeX10CurrentStat = GameMaster.Hero.Stats.GetCollectionSlotUpgrade(_config.CollectionType, _config.SlotNumber);
				_upgradeX10InProgress = true;
				// In batch mode this callback only marks the request done. The per-cycle results
				// come from the event, and completion goes through AnimationFinished.
				GameMaster.Network.SendRequest (new ItemCollectionUpgradeSlotMultipleTimesRequest(equipedPlace, _config.SlotNumber, upgradeAmount), (ItemCollectionUpgradeSlotMultipleTimesRequest request) =>
				{
					if (this == null || Destroyed())
					{
						return;
					}

					_requestCompleted = true;
				}, false);
			}
			else
			{
				GameMaster.Network.SendRequest (new ItemCollectionUpgradeSlotRequest(equipedPlace, _config.SlotNumber), (ItemCollectionUpgradeSlotRequest request) =>
				{
					if (this == null || Destroyed())
					{
						return;
					}

					_requestCompleted = true;
					// Uses the value the result event has set by now; if the event hasn't arrived,
					// the value is still 0 and the failure trigger fires.
					_progressBarAnimator.SetTrigger(_newUpgradeValue > 0 ? TRIGGER_SUCCESS : TRIGGER_FAILURE);
					CheckCompleted();
				}, false);
			}

			StartAnimation(x10);
		}

		private void StartAnimation (bool x10 = false)
		{
			if (_progressBarImage != null)
			{
				_progressBarImage.color = _successColor;
			}

			if (GameMaster.Flags.CollectionUpgradeX10)
			{
				// With the batch flag off, the animator's loop parameter is left as it is.
				_progressBarAnimator.SetBool("loop", x10);
			}

			_upgradeX10LoopCount    = 0;
			_animationCompleted     = false;
			_progressBar.Value      = 0;

			_progressBarAnimator.ResetTrigger(TRIGGER_SUCCESS);
			_progressBarAnimator.ResetTrigger(TRIGGER_FAILURE);
			_progressBarAnimator.SetTrigger(TRIGGER_START);

			Audio.PlaySound("collection_upgrade_start", 0.4f);
			// The loop sound keeps playing until CheckCompleted or OnDisable stops it.
			Audio.PlaySound("collection_upgrade_loop", 0.5f, false, true);
		}

		public void AnimationFinished()
		{
			// Clears all batch state before the completion check, so its UpgradeResult call starts
			// from a running total of 0.
			_upgradeX10InProgress = false;
			_upgradeX10CurrentStat = 0;
			_upgradeX10LoopCount = 0;
			_upgradeX10Results = null;

			_animationCompleted = true;
			CheckCompleted();
			GameMaster.Events.Rise(GameEventType.StatsUpdateUnfreeze);
		}

		public void AnimationLoopCycleStart()
		{
			if (_progressBarImage != null)
			{
				_progressBarImage.color = _successColor;
			}
			
			// Until batch results exist there is nothing to show for each cycle. Once the request
			// has completed, the loop is ended.
			if (_upgradeX10Results == null)
			{
				if (_requestCompleted)
				{
					_progressBarAnimator.SetBool("loop", false);
				}
				return;
			}
			// After the last result the loop flag is cleared so the animation can end. Otherwise
			// this cycle's entry fires a trigger: 0.5 fires success, while 0 or a negative value
			// fires failure.
			if (_upgradeX10LoopCount >= _upgradeX10Results.Length)
			{
				_progressBarAnimator.SetBool("loop", false);
			}
			else
			{
				_progressBarAnimator.SetTrigger(_upgradeX10Results[_upgradeX10LoopCount] > 0 ? TRIGGER_SUCCESS : TRIGGER_FAILURE);
			}
		}

		public void AnimationLoopCycleFinished()
		{
			if (_upgradeX10Results == null)
			{
				return;
			}
			// The index advances only after a cycle finishes, so the start and finish of one cycle
			// read the same entry. Passing changeBeforeStats moves the previous value into the
			// before text.
			if (_upgradeX10LoopCount < _upgradeX10Results.Length)
			{
				UpgradeResult((float)_upgradeX10Results[_upgradeX10LoopCount], false, true);
			}
			_upgradeX10LoopCount++;
		}

		public void ResetParticleSystems()
		{
			for (int i = 0; i < _particles.Length; i++)
			{
				_particles[i].gameObject.Deactivate();
				_particles[i].Clear();
			}
		}

		private void CheckCompleted()
		{
			// Does its work only when called second, whichever of the request or the animation
			// finished last.
			if (_requestCompleted && _animationCompleted)
			{
				Audio.StopSound("collection_upgrade_loop");
				Audio.PlaySound(_newUpgradeValue > 0 ? "collection_upgrade_end_positive" : "collection_upgrade_end_negative");

				_closingPopupEnabled			= true;
                _upgradeButton.IsEnabled        = true;
                SetupUpgradeX10Button();
				// Shows the hero's stored slot value, coloured by _newUpgradeValue.
				UpgradeResult(_newUpgradeValue);
				SetStatValue(_config.Item != null ? _config.Item.GetCollectionStatValue() : 0);
			}
		}

		public void Setup()
		{
            if (_config == null)
            {
                return;
            }

			_progressBar.Value = 0;

			int upgradeCost = GameMaster.World.Config.GetCollectionUpgradeCost(_config.CollectionType);

            _upgradeButton.UpdateContent(Lexicon.Get(LexiconTags.B_UPGRADE), upgradeCost, _config.IconType);
            SetupUpgradeX10Button();

			float value = GameMaster.Hero.Stats.GetCollectionSlotUpgrade(_config.CollectionType, _config.SlotNumber);

			_statCurrent.text   = StringFormatter.Round(value) + "%";
			_statBefore.text    = StringFormatter.Round(value) + "%";
			// Stays "?" until a result arrives.
			_statAfter.text     = "?";
			_statName.text      = Lexicon.GetStatShortcut(_config.StatType);

			_arrow.color        = _beforeColor;
			_statAfter.color    = _arrow.color;

			_success.gameObject.Deactivate();
			_failure.gameObject.Deactivate();

			// _statIcons is indexed in Health, Attack, Defence, Magic order, so the inspector
			// array needs at least four sprites.
			switch (_config.StatType)
			{
				case GearItem.StatType.Health:
                    _statIcon.sprite = _statIcons[0];
					break;

				case GearItem.StatType.Attack:
                    _statIcon.sprite = _statIcons[1];
					break;

				case GearItem.StatType.Defence:
                    _statIcon.sprite = _statIcons[2];
					break;

				case GearItem.StatType.Magic:
                    _statIcon.sprite = _statIcons[3];
					break;

				default:
                    _statIcon.sprite = null;
					break;
			}

			if (GameMaster.Flags.CollectionUpgradeX10)
			{
				_progressBarAnimator.SetBool("loop", false);
				_upgradeX10LoopCount = 0;
				_upgradeX10CurrentStat = 0;
				_upgradeX10Results = null;
			}

			SetStatValue(_config.Item != null ? _config.Item.GetCollectionStatValue() : 0);
		}

        private void SetupUpgradeX10Button()
        {
            if (!GameMaster.Flags.CollectionUpgradeX10)
            {
                return;
            }

            if (_upgradeX10Button == null)
            {
                return;
            }

            int upgradeCost = GameMaster.World.Config.GetCollectionUpgradeCost(_config.CollectionType);
            int upgradeAmount = GetUpgradeAmount();

            // The button is enabled only when at least two upgrades are affordable, and the label
            // never shows fewer than 2. Example: 15 held at cost 10 gives 1, so the button is
            // disabled and labelled 2 for a cost of 20.
            _upgradeX10Button.IsEnabled = upgradeAmount > 1;
            upgradeAmount = upgradeAmount < 2 ? 2 : upgradeAmount;
			_upgradeX10Button.UpdateContent(Lexicon.GetByTextTag("B_COLLECTION_UPGRADE_X10", upgradeAmount), upgradeCost * upgradeAmount, _config.IconType);
        }

		private int GetUpgradeAmount()
		{
            uint collectionCurrencyTemplateID = GameMaster.World.Config.GetCollectionCurrencyTemplateID(_config.CollectionType);
            int itemsAmount = GameMaster.World.Items.ItemAmount(collectionCurrencyTemplateID);
            int upgradeCost = GameMaster.World.Config.GetCollectionUpgradeCost(_config.CollectionType);

            // Integer division rounds down and the result is capped at 10. Example: 125 held at
            // cost 10 gives 12, which becomes 10.
            int result = itemsAmount / upgradeCost;
            return result > 10 ? 10 : result;
        }

        public void UpgradeResult(float pctChange, bool useHeroStats = true, bool changeBeforeStats = false)
		{
			// The change is always added to the running total, even when useHeroStats shows the
			// stored hero value instead.
			_upgradeX10CurrentStat += pctChange;
			float value = useHeroStats ? GameMaster.Hero.Stats.GetCollectionSlotUpgrade(_config.CollectionType, _config.SlotNumber) : _upgradeX10CurrentStat;

			if (changeBeforeStats)
			{
				_statBefore.text    = _statCurrent.text;
			}
			
			_statCurrent.text   = StringFormatter.Round(value) + "%";
			_statAfter.text     = StringFormatter.Round(value) + "%";

			// A change of exactly 0 counts as failure.
			bool isProgress = pctChange > 0;
			_arrow.color        = isProgress ? _successColor : _failureColor;
			_statAfter.color    = _arrow.color;

            _success.gameObject.ChangeActive (isProgress);
            _failure.gameObject.ChangeActive (!isProgress);

			if (_progressBarImage != null)
			{
				_progressBarImage.color = isProgress ? _successColor : _failureColor;
			}

			BumpTween(ref _tweenStatBump, _statAfter.transform);
            BumpTween(ref _tweenHeaderBump, isProgress ? _success.transform : _failure.transform);
		}

		private void BumpTween (ref TweenBase tween, Transform transform)
		{
			// Stops the earlier bump on the same field so repeated results restart it from full
			// scale.
			if (tween != null)
			{
				tween.Stop();
				TweensManager.RemoveAnimation(tween);
				tween = null;
			}

			// Scales from 1.1 down to 1 over 0.3 seconds with ease-out.
			tween         = new TweenScale (transform, Vector3.one * 1.1f, Vector3.one)
			{
				Time = 0.3f,
				Easing = TweenEasing.CreateSimple(EasingType.EaseOut)
			};

			// Setting the creator lets RemoveAllAnimationsByCreator in OnDisable find this tween.
			tween.Creator = this;
			tween.Play();
		}

		private void SetStatValue (int value)
		{
			QLTextStatType statType = QLTextStatType.None;

			switch (_config.StatType)
			{
				case GearItem.StatType.Health:
					statType = QLTextStatType.Health;
					break;
                case GearItem.StatType.Attack:
                    statType = QLTextStatType.Attack;
                    break;
                case GearItem.StatType.Defence:
                    statType = QLTextStatType.Defence;
                    break;
                case GearItem.StatType.Magic:
					statType = QLTextStatType.Magic;
					break;
			}

			// Zero or a negative value clears the text. Stat types outside the four listed map to
			// None.
			if (value > 0)
			{
                _currentStatValue.text = string.Format(STAT_VALUE_FORMAT, QLTextIconGetter.GetStatString(statType, _currentStatValue.color), StringFormatter.StatNumber(value, false));
			}
			else
			{
				_currentStatValue.text = string.Empty;
			}
		}

		public override void CloseSelf ()
		{
			if (_closingPopupEnabled)
			{
				base.CloseSelf();
			}
		}

		public void OnClickUpgrade () => Upgrade(false);

		public void OnClickUpgradeX10 ()
		{
			if (!GameMaster.Flags.CollectionUpgradeX10) return;
			// Ignores repeat taps while a batch is running; AnimationFinished clears the flag.
			if (_upgradeX10InProgress) return;
			Upgrade(true);
		}
    }
}
