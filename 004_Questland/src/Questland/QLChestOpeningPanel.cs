/*
 * Runs the animated chest-opening screen, from sending the open request to showing the won item.
 * Setup resets per-opening state, checks the chest, then either calls the supplied buy action or
 * sends its own request. It also spends currency, loads the chest sprites, pauses GC and starts
 * the looping speed-line tweens. The server result arrives as a ChestRewardReady event carrying
 * Draws. Update waits until at least one second has passed since Reset, then fills the belt slots
 * over several frames; when the last slot's icon loads, the draw tween gets its target, and
 * OnDrawFinished opens the chest and resumes GC. OnDisable stops sounds, tweens and slots, and
 * GoBack and OnClickOpenNext run only while _buttonActionsEnabled is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using DataEntity;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLChestOpeningPanel : GenericPanel
	{
		/// <summary>
		/// Banner chosen by SetLegendaryDraw; GetLegendaryDrawTypeByKeyType returns a value other
		/// than NotLegendary only for universal chests.
		/// </summary>
		private enum LegendaryDrawType
		{
			NotLegendary,
			Legendary,
			Relic,
			Artefact
		}

		/// <summary>
		/// The same 112 is passed as a literal to _drawTween.SetTarget in OnRewardIconLoaded.
		/// </summary>
		private const int ICONS_SPACING = 112;

		/// <summary>
		/// Given the reward index, slot spacing, a bronze/silver flag and OnDrawFinished as its
		/// completion callback in OnRewardIconLoaded.
		/// </summary>
		[SerializeField] private QLDrawTween _drawTween;

		[SerializeField] private Transform _grid;

		[SerializeField] private QLRewardPanel _rewardPanel;

		/// <summary>
		/// Together with _fakeItemsRight, receives the roll sprite loaded in Setup; OnEnable makes
		/// both fully transparent.
		/// </summary>
		[SerializeField] private Image _fakeItemsLeft;

		[SerializeField] private Image _fakeItemsRight;

		/// <summary>
		/// Shows the hero's premium money; refreshed by SetCurrency and may be left unassigned.
		/// </summary>
		[SerializeField] private QLCurrencyCounter _currenyCounter;

		/// <summary>
		/// Shows the key count, while _keyCurrencyCounter holds the key template and is the object
		/// that SetKeyCurrency shows or hides.
		/// </summary>
		[SerializeField] private QLCurrencyCounter _keyCurrency;
		[SerializeField] private CurrencySlotBehaviour _keyCurrencyCounter;

		[Header("Chests")]
		[SerializeField] private Image _chestImageTop;

		[SerializeField] private Image _chestImageBottom;

		[Header("Animations")]
		[SerializeField] private GameObject _legendrayDrawContainer;

		[SerializeField] private GameObject _legendaryText;
		[SerializeField] private GameObject _relicText;
		[SerializeField] private GameObject _artefactText;

		[SerializeField] private Animator _chestAnimator;

		[SerializeField] private ParticleSystem _chestParticles;

		[SerializeField] private Image _line1;

		[SerializeField] private RectTransform _line2;

		[SerializeField] private RectTransform _line3;

		[SerializeField] private RectTransform _line4;

		[SerializeField] private GameObject _slotPrefab;

		/// <summary>
		/// Scaled in once the reward icon loads, and only when CanEnableFastForward allows it.
		/// </summary>
		[SerializeField] private GameObject _textFastForward;

		[SerializeField] private GameObject _fastForwardButton;

		/// <summary>
		/// Shown only while a tutorial is active, the inverse of _extendedMenuParent in SetMenu.
		/// </summary>
		[SerializeField] private GameObject _buttonClaimOld;

		[Header("Spliting to parts")]
		[SerializeField] private CanvasGroup _cgPartsSpawn;

		[SerializeField] private RectTransform _tPartsSpawnParent;

		[Header("Extended menu")]
		[SerializeField] private Transform _extendedMenuParent;

		[SerializeField] private QLButtonLoader _btnDrawPaid;

		[SerializeField] private QLButtonLoader _btnDrawFree;

		/// <summary>
		/// Every speed-line tween is added here, including each self-restart, so the list grows
		/// while the lines loop; OnDisable stops and clears it.
		/// </summary>
		private readonly List<TweenBase> _tweens = new List<TweenBase>();

		/// <summary>
		/// Maps a belt position to its slot. GetSlot fills it lazily, and the slots are kept and
		/// reused across openings.
		/// </summary>
		private readonly Dictionary<int, QLChestOpeningSlot> _slots = new Dictionary<int, QLChestOpeningSlot>();

		/// <summary>
		/// Holds only the main won item; GetMainReward needs exactly one custom item here.
		/// </summary>
		private readonly Reward _reward = new Reward();

		/// <summary>
		/// Created on first use by SplitToPartsSmallReward.
		/// </summary>
		private QLItemIcon _partIcon;

		private Chest _chest;

		private Draws _draws;

		/// <summary>
		/// Seconds since the last Reset, accumulated every frame by Update.
		/// </summary>
		private float _elapsedTime;

		/// <summary>
		/// Set when a valid Draws arrives; Update consumes it once the minimum spin time has
		/// passed.
		/// </summary>
		private bool _responseReady;

		/// <summary>
		/// Same offset as the literal 5 in GetRewardIndex.
		/// </summary>
		private const int REWARD_INDEX_FROM_END = 5;

		/// <summary>
		/// Same count as the literal 25 in SpawnIcons.
		/// </summary>
		private const int MAX_ICONS_COUNT = 25;

		/// <summary>
		/// Same minimum as the literal 1f checked in Update.
		/// </summary>
		private const float LOOP_ANIMATION_TIME = 1f;

		private System.Action _backAction;

		private System.Action _buyAction;

		/// <summary>
		/// Latency mode saved by PauseGC and restored by ResumeGC.
		/// </summary>
		private GCLatencyMode _prevGcLatencyMode;

		private bool _isGcPaused;

		/// <summary>
		/// Starts false, so GoBack and OnClickOpenNext do nothing until ShowReward's delayed job or
		/// ForceGoBack sets it.
		/// </summary>
		private bool _buttonActionsEnabled;

		/// <summary>
		/// Records whether the last SendRequest opened a chest with a key; OnClickOpenNext uses it
		/// to ask before a paid opening follows.
		/// </summary>
		private bool _wasLastFromKey;

		protected override void Awake()
		{
			// SpawnIcons creates all belt slots hidden up front, so later draws reuse them instead
			// of instantiating mid-animation.
			ListenToEvents(GameEventType.ChestRewardReady);
			SpawnIcons();
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Chest halves and fake roll strips start fully transparent on every enable.
			_chestImageTop.canvasRenderer.SetAlpha(0f);
			_chestImageBottom.canvasRenderer.SetAlpha(0f);
			_fakeItemsLeft.canvasRenderer.SetAlpha(0f);
			_fakeItemsRight.canvasRenderer.SetAlpha(0f);
			_textFastForward.SetActive(false);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ChestRewardReady:
					// A null parameter changes no state and is only forwarded to the base handler.
					if (gameEvent.Parameter == null)
					{
						base.OnGameEvent(gameEvent);
						return;
					}
					// A parameter that is not a Draws becomes null through "as" and is treated as
					// a failed response.
					_draws = gameEvent.Parameter as Draws;
					if (_draws == null)
					{
						ForceGoBack();
						Log.Message(MessageType.Warning, new object[]
						{
							"Draws object is equal null"
						});
						base.OnGameEvent(gameEvent);
						return;
					}
					// The draw is not started here; Update starts it, so the belt spins for at
					// least a second even when the response is fast.
					_responseReady = true;
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		protected override void OnDisable()
		{
			// Cleanup runs only while the component itself is enabled.
			if (base.enabled)
			{
				Di.Resolve<ShareableItem>().Clear();
				Audio.StopSound("chest_loop");
				Audio.StopSound("chest_slow_down_long");
				Audio.StopSound("chest_slow_down_short");
				Audio.StopSound("chest_reward");
				_draws = null;
				_buyAction = null;
				_backAction = null;
				// Each tween is removed from the manager and stopped before the list is cleared.
				for (int i = 0; i < _tweens.Count; i++)
				{
					TweensManager.RemoveAnimation(_tweens[i]);
					_tweens[i].Stop();
					_tweens[i] = null;
				}
				foreach (KeyValuePair<int, QLChestOpeningSlot> slot in _slots)
				{
					slot.Value.Reset();
				}
				_tweens.Clear();
				_rewardPanel.gameObject.SetActive(false);
				_legendrayDrawContainer.SetActive(false);
				// Restores GC when the panel closes before OnDrawFinished has resumed it.
				if (_isGcPaused)
				{
					ResumeGC();
				}
			}
			base.OnDisable();
		}

		/// <summary>
		/// Order matters: Reset clears the previous opening and restarts the speed lines. The
		/// callbacks are stored before validation, so a null or non-animatable chest still leaves
		/// through ForceGoBack with the caller's back action, run one frame later.
		/// </summary>
		public void Setup(ChestData chestData, System.Action buyChestAction, System.Action backAction)
		{
			Reset();
			_chest = DataObject<ChestData>.Create<Chest>(chestData);
			_backAction = backAction;
			_buyAction = buyChestAction;
			if (_chest == null)
			{
				ForceGoBack();
				Log.Message(MessageType.Warning, new object[]
				{
					"Something went wrong given chest in Setup is null"
				});
				return;
			}
			if (!_chest.IsAbleToBeAnimated())
			{
				ForceGoBack();
				Log.Message(MessageType.Warning, new object[]
				{
					"Chest do not have provided correct graphics to be able to animate it"
				});
				return;
			}
			SetLegendaryDraw();
			SetFastForwardButton();
			// With a buy action the caller sends the request; otherwise SendRequest does. Either
			// way the result is expected as a ChestRewardReady event.
			if (_buyAction != null)
			{
				_buyAction();
			}
			else
			{
				SendRequest();
			}
			// Currency is spent locally right after the request is issued, without waiting for the
			// response.
			_chest.SpendCorrectCurrency();
			ResourceLoader.LoadChestBundleSprites(_chest.JumpingChestBundleInfo, _chestImageBottom, _chestImageTop);
			// The legendary roll sprite is used only when the chest is a legendary draw and has
			// one; otherwise the normal roll sprite is used.
			ResourceLoader.LoadChestRollSprite(_chest.IsLegendaryDraw() && _chest.LegendaryRoll != null ? _chest.LegendaryRoll : _chest.ChestRollBundleInfo, _fakeItemsLeft, _fakeItemsRight);
			// GC stays paused until OnDrawFinished or OnDisable resumes it.
			PauseGC();
			Audio.PlaySound("chest_start", 0f);
			Audio.PlaySound("chest_loop", 0f, false, true);
			SetMenu();
		}

		private void SetCurrency()
		{
			if (!(_currenyCounter == null))
			{
				_currenyCounter.CurrencyUpdate(GameMaster.Hero.Stats.Money.Premium, true);
			}
		}

		private void SetKeyCurrency()
		{
			if (!GameMaster.Flags.ChestKeyCurrency)
			{
				if (_keyCurrencyCounter != null)
				{
					_keyCurrencyCounter.gameObject.Deactivate();
				}
			}
			else
			{
				if (_keyCurrencyCounter == null)
				{
					return;
				}
				// uint.MaxValue means no key template was found. Universal chests use the gift box
				// item's template, event chests never show the counter, and other kinds map their
				// key effect to a template.
				uint keyTemplateId = uint.MaxValue;
				if (_chest.Kind == ChestKind.ChestUniversal)
				{
					GearItem item = GameMaster.World.Items.GetItem(_chest.GiftBoxId);
					if (item != null)
					{
						keyTemplateId = item.TemplateID;
					}
				}
				else if (_chest.Kind == ChestKind.ChestEvent)
				{
					_keyCurrencyCounter.gameObject.Deactivate();
					return;
				}
				else
				{
					keyTemplateId = GameMaster.World.ItemTemplates.GetTemplate(_chest.GetKeyEffect());
				}
				if (keyTemplateId == uint.MaxValue)
				{
					_keyCurrencyCounter.gameObject.Deactivate();
					return;
				}
				int keyCount = GameMaster.World.Items.ItemAmount(keyTemplateId);
				// The counter is shown only if the hero owns at least one key; with zero keys it
				// is hidden.
				if (keyCount < 1)
				{
					_keyCurrencyCounter.gameObject.Deactivate();
					return;
				}
				_keyCurrencyCounter.SetTemplateId(keyTemplateId, null);
				_keyCurrency.CurrencyUpdate(keyCount, true);
				_keyCurrencyCounter.gameObject.Activate();
			}
		}

		private void SetMenu()
		{
			// The extended menu and the old claim button are mutually exclusive, switched by
			// whether any tutorial is active.
			bool enableMenu = !QLTutorialManager.Instance.IsAnyTutorialActive();
			if (_extendedMenuParent != null)
			{
				_extendedMenuParent.gameObject.ChangeActive(enableMenu);
			}
			if (_buttonClaimOld != null)
			{
				_buttonClaimOld.ChangeActive(!enableMenu);
			}
		}

		private void SetFastForwardButton()
		{
			_fastForwardButton.SetActive(CanEnableFastForward());
		}

		private void SetFastForwardText()
		{
			// The text is only ever shown here, never hidden, and grows from zero to full scale
			// over half a second.
			bool canFastForward = CanEnableFastForward();
			if (canFastForward)
			{
				_textFastForward.SetActive(canFastForward);
				_textFastForward.transform.localScale = Vector3.zero;
				new TweenScale(_textFastForward.transform, Vector3.zero, Vector3.one)
				{
					Time = 0.5f,
					Creator = this,
					Easing = TweenEasing.CreateSimple(EasingType.EaseOut, 2f)
				}.Play();
			}
		}

		/// <summary>
		/// True for universal, golden and event chests; false for every other kind or when no chest
		/// is set.
		/// </summary>
		private bool CanEnableFastForward()
		{
			if (_chest == null)
			{
				return false;
			}
			if (_chest.Kind != ChestKind.ChestUniversal && _chest.Kind != ChestKind.ChestGolden)
			{
				return _chest.Kind == ChestKind.ChestEvent;
			}
			return true;
		}

		/// <summary>
		/// Both conditions must hold: a response that arrives at 0.3 s waits until the elapsed time
		/// reaches 1 s, and one that arrives at 2 s is handled on the next frame.
		/// </summary>
		private void Update()
		{
			_elapsedTime += Time.deltaTime;
			if (_responseReady && !(_elapsedTime < 1f))
			{
				_responseReady = false;
				OnDrawReady();
			}
		}

		private void SpawnIcons()
		{
			// Runs only once; after that the cached slots are reused.
			if (_slots.Count > 0)
			{
				return;
			}
			for (int i = 0; i < 25; i++)
			{
				QLChestOpeningSlot slot = GetSlot(i);
				if (slot != null)
				{
					slot.gameObject.Deactivate();
				}
			}
		}

		private void SetLegendaryDraw()
		{
			// The container is shown when the chest is a legendary draw or the universal key
			// qualifies. Relic and Artefact pick their own text, and every other case, including a
			// chest-based legendary draw, shows the legendary text.
			LegendaryDrawType legendaryDrawTypeByKeyType = GetLegendaryDrawTypeByKeyType();
			bool isLegendaryDraw = _chest.IsLegendaryDraw() || legendaryDrawTypeByKeyType != LegendaryDrawType.NotLegendary;
			_legendrayDrawContainer.SetActive(isLegendaryDraw);
			if (isLegendaryDraw)
			{
				_legendaryText.SetActive(false);
				_relicText.SetActive(false);
				_artefactText.SetActive(false);
				switch (legendaryDrawTypeByKeyType)
				{
					case LegendaryDrawType.Relic:
						_relicText.SetActive(true);
						break;
					case LegendaryDrawType.Artefact:
						_artefactText.SetActive(true);
						break;
					default:
						_legendaryText.SetActive(true);
						break;
				}
			}
		}

		private LegendaryDrawType GetLegendaryDrawTypeByKeyType()
		{
			// Classifies the items inside the selected universal key, from narrowest to widest.
			// All relic gives Relic, all artifact gives Artefact, and any mix of legendary or
			// higher gives Legendary. For example, one Relic and one Artifact fail the first two
			// checks but pass the third.
			if (_chest.Kind != ChestKind.ChestUniversal)
			{
				return LegendaryDrawType.NotLegendary;
			}
			if (GameplaySettings.SelectedUniversalKey == 0)
			{
				Log.Message(MessageType.Warning, new object[]
				{
					"Opening universal chest without SelectedUniversalKey set"
				});
				return LegendaryDrawType.NotLegendary;
			}
			long selectedUniversalKey = GameplaySettings.SelectedUniversalKey;
			GearItem item = GameMaster.World.Items.GetItem(selectedUniversalKey);
			if (item == null)
			{
				Log.Message(MessageType.Warning, new object[]
				{
					"Could not find item with ID: " + selectedUniversalKey
				});
				return LegendaryDrawType.NotLegendary;
			}
			List<GearItem> items = item.GetItems();
			if (items.Count == 0)
			{
				return LegendaryDrawType.NotLegendary;
			}
			if (items.All((GearItem x) => x.Quality == GearItem.ItemQuality.Relic || x.Quality == GearItem.ItemQuality.RelicPlus))
			{
				return LegendaryDrawType.Relic;
			}
			if (items.All((GearItem x) => x.Quality == GearItem.ItemQuality.Artifact || x.Quality == GearItem.ItemQuality.ArtifactPlus))
			{
				return LegendaryDrawType.Artefact;
			}
			if (items.All((GearItem x) => x.Quality == GearItem.ItemQuality.Legendary || x.Quality == GearItem.ItemQuality.LegendaryPlus || x.Quality == GearItem.ItemQuality.Relic || x.Quality == GearItem.ItemQuality.RelicPlus || x.Quality == GearItem.ItemQuality.Artifact || x.Quality == GearItem.ItemQuality.ArtifactPlus))
			{
				return LegendaryDrawType.Legendary;
			}
			return LegendaryDrawType.NotLegendary;
		}

		private int GetRewardIndex()
		{
			// Unity's overloaded comparison also catches a destroyed panel.
			if (this == null || this.Destroyed())
			{
				return 0;
			}
			Draw draw = _draws.GetDraw(0);
			if (draw == null)
			{
				Log.Message(MessageType.Warning, new object[]
				{
					"Can't get chest draw"
				});
				return 0;
			}
			// The reward sits six places from the end: 30 belt items give index 24. Six or fewer
			// items give 0, which SetIcons treats as a failure.
			if (draw.BeltItems.Count > 5)
			{
				return draw.BeltItems.Count - 1 - 5;
			}
			return 0;
		}

		private void OnDrawReady()
		{
			SetIcons();
			SetSpeedLines(false);
		}

		private void SetIcons()
		{
			Draw draw = _draws.GetDraw(0);
			int rewardIndex = GetRewardIndex();
			if (draw == null)
			{
				Log.Message(MessageType.Warning, new object[]
				{
					"Can't get draw with index {0}",
					0
				});
				ForceGoBack();
			}
			else if (rewardIndex == 0)
			{
				Log.Message(MessageType.Warning, new object[]
				{
					"There is not enough items in chest draw"
				});
				ForceGoBack();
			}
			else
			{
				List<GearItem> drawItems = draw.BeltItems;
				// The belt list is changed in place. With 30 belt items, the main item is inserted
				// at 24, giving 31 items with 6 after the reward.
				drawItems.Insert(rewardIndex, draw.MainItem);
				draw.MainItem.Data.Origin = ItemOrigin.Chest;
				_reward.Data.Origin = RewardOrigin.Chest;
				// Only the main item goes into _reward; GetMainReward matches it against the
				// server reward later.
				_reward.AddCustomItems(new List<GearItem> { draw.MainItem });
				_rewardPanel.PreloadItem(draw.MainItem, draw.ExtraItems);
				StartCoroutine(SetSlotsInTime(drawItems, rewardIndex));
			}
		}

		private IEnumerator SetSlotsInTime(List<GearItem> drawItems, int rewardIndex)
		{
			// Takes the larger count: extra cached slots are hidden, and items beyond the cached
			// slots get new slots from GetSlot.
			int count = Mathf.Max(_slots.Count, drawItems.Count);
			for (int i = 0; i < count; i++)
			{
				QLChestOpeningSlot slot = GetSlot(i);
				if (!(slot == null))
				{
					if (i >= drawItems.Count)
					{
						slot.gameObject.Deactivate();
						continue;
					}
					QLChestOpeningSlot.Config config = new QLChestOpeningSlot.Config
					{
						Item = drawItems[i]
					};
					// Only the last item's icon load starts OnRewardIconLoaded, which sets the
					// tween target and the buttons.
					if (i == drawItems.Count - 1)
					{
						config.OnIconLoaded = delegate
							{
							OnRewardIconLoaded(rewardIndex);
							};
					}
					slot.gameObject.Activate();
					slot.Set(config);
					// Yields a frame after each even index to spread slot setup, so 31 items take
					// about 16 frames.
					if (i % 2 == 0)
					{
						yield return null;
					}
				}
			}
		}

		/// <summary>
		/// Returns the cached slot, or instantiates one under _grid with a reset transform,
		/// appended as the last sibling. A failed instantiate returns null and is not cached.
		/// </summary>
		private QLChestOpeningSlot GetSlot(int i)
		{
			QLChestOpeningSlot slot;
			if (_slots.TryGetValue(i, out slot))
			{
				return slot;
			}
			GameObject slotObject = Object.Instantiate(_slotPrefab, _grid);
			if (slotObject == null)
			{
				return null;
			}
			slotObject.transform.localScale = Vector3.one;
			slotObject.transform.localPosition = Vector3.zero;
			slotObject.transform.SetAsLastSibling();
			slot = slotObject.GetComponent<QLChestOpeningSlot>();
			_slots[i] = slot;
			return slot;
		}

		private void OnRewardIconLoaded(int rewardIndex)
		{
			// Bronze and silver chests pass true as the third argument; 112 is the slot spacing.
			_drawTween.SetTarget(rewardIndex, 112, _chest.Kind == ChestKind.ChestBronze || _chest.Kind == ChestKind.ChestSilver, OnDrawFinished);
			SetFastForwardText();
			SetButtonDrawFree();
			SetButtonDrawPaid();
			SetCurrency();
			SetKeyCurrency();
		}

		private void OnDrawFinished()
		{
			PlayOpenChestAnimation();
			ResumeGC();
		}

		private void PauseGC()
		{
			GLog.Info("Pausing GC");
			// Collects fully first, then switches to sustained low latency and stops
			// ResourceLoader cleaning for the rest of the animation, saving the previous mode for
			// ResumeGC.
			System.GC.Collect();
			_prevGcLatencyMode = GCSettings.LatencyMode;
			GCSettings.LatencyMode = GCLatencyMode.SustainedLowLatency;
			ResourceLoader.SuppressCleaning();
			_isGcPaused = true;
		}

		private void ResumeGC()
		{
			// Guards against restoring a latency mode that was never saved. _isGcPaused is
			// cleared here, so the saved mode is restored only once per pause.
			if (!_isGcPaused)
			{
				GLog.Stat("GC is not paused!");
				return;
			}
			GLog.Info("Resuming GC");
			GCSettings.LatencyMode = _prevGcLatencyMode;
			ResourceLoader.ResumeCleaning();
			_isGcPaused = false;
		}

		/// <summary>
		/// Disabling only hides the lines; their tweens stay in _tweens until OnDisable removes
		/// them.
		/// </summary>
		private void SetSpeedLines(bool enable)
		{
			_line1.gameObject.SetActive(enable);
			_line2.gameObject.SetActive(enable);
			_line3.gameObject.SetActive(enable);
			_line4.gameObject.SetActive(enable);
			if (enable)
			{
				AnimateLine1(true);
				AnimateLine2(true);
				AnimateLine3(true);
				AnimateLine4(true);
			}
		}

		/// <summary>
		/// Clears per-opening state and restarts the one-second timer. Clearing LastChestReward
		/// stops GetMainReward from matching a previous opening's reward.
		/// </summary>
		private void Reset()
		{
			_elapsedTime = 0f;
			_responseReady = false;
			_chestParticles.gameObject.SetActive(false);
			_rewardPanel.gameObject.SetActive(false);
			_draws = null;
			_chest = null;
			_reward.Clean();
			GameMaster.World.LastChestReward = null;
			SetSpeedLines(true);
		}

		/// <summary>
		/// Each line tween restarts itself in OnFinish with the same argument, making an endless
		/// loop. The argument is negated into Reversed, so passing true plays forward, and _line1's
		/// alpha runs between 0.188 and 1 over half a second.
		/// </summary>
		private void AnimateLine1(bool reversed)
		{
			TweenImageAlpha tweenImageAlpha = new TweenImageAlpha(_line1, 0.188f, 1f)
			{
				Delay = 0.025f,
				Time = 0.5f,
				Reversed = !reversed,
				OnFinish = delegate
				{
					AnimateLine1(reversed);
					}
			};
			tweenImageAlpha.Play();
			_tweens.Add(tweenImageAlpha);
		}

		private void AnimateLine2(bool reversed)
		{
			// _line2 moves 12 units vertically in 0.15 s, _line3 moves diagonally in 0.15 s, and
			// _line4 moves 19 units in 0.2 s.
			TweenAnchoredPosition tweenAnchoredPosition = new TweenAnchoredPosition(_line2, new Vector2(0f, 284f), new Vector2(0f, 296f))
			{
				Time = 0.15f,
				Reversed = !reversed,
				OnFinish = delegate
				{
					AnimateLine2(reversed);
					}
			};
			tweenAnchoredPosition.Play();
			_tweens.Add(tweenAnchoredPosition);
		}

		private void AnimateLine3(bool reversed)
		{
			TweenAnchoredPosition tweenAnchoredPosition = new TweenAnchoredPosition(_line3, new Vector2(-164f, 278f), new Vector2(-183f, 296f))
			{
				Time = 0.15f,
				Reversed = !reversed,
				OnFinish = delegate
				{
					AnimateLine3(reversed);
					}
			};
			tweenAnchoredPosition.Play();
			_tweens.Add(tweenAnchoredPosition);
		}

		private void AnimateLine4(bool reversed)
		{
			TweenAnchoredPosition tweenAnchoredPosition = new TweenAnchoredPosition(_line4, new Vector2(-156f, 278f), new Vector2(-156f, 297f))
			{
				Time = 0.2f,
				Reversed = !reversed,
				OnFinish = delegate
				{
					AnimateLine4(reversed);
					}
			};
			tweenAnchoredPosition.Play();
			_tweens.Add(tweenAnchoredPosition);
		}

		public void PlayWiggleChestAnimation()
		{
			// The animator's isReady flag selects the animation: false gives the wiggle, and true,
			// set in PlayOpenChestAnimation, opens the chest.
			_chestAnimator.SetBool("isReady", false);
		}

		public void PlayOpenChestAnimation()
		{
			Audio.PlaySound("chest_reward", 0f);
			_chestAnimator.SetBool("isReady", true);
		}

		public void PlayChestParticles()
		{
			_chestParticles.gameObject.SetActive(true);
			_chestParticles.Play(true);
		}

		public void ShowReward()
		{
			// Acts only while the reward panel is hidden. The panel appears after half a second,
			// and button actions stay blocked for ChestButtonEnableDelay seconds.
			if (!_rewardPanel.gameObject.activeSelf)
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.5, delegate
				{
					_rewardPanel.gameObject.SetActive(true);
					_rewardPanel.Show(null);
				}, this));
				_buttonActionsEnabled = false;
				GameMaster.Jobs.AddJob(Job.CreateDelayedSec(GameMaster.Flags.ChestButtonEnableDelay, delegate
				{
					_buttonActionsEnabled = true;
				}, this));
			}
		}

		private void ForceGoBack()
		{
			// Sets the gate first, so error paths can leave even before ShowReward has enabled the
			// buttons.
			_buttonActionsEnabled = true;
			GoBack();
		}

		public void GoBack()
		{
			if (!_buttonActionsEnabled)
			{
				return;
			}
			// If the parts checkbox is on, the reward is converted to parts and shown as a popup
			// before leaving.
			SplitToParts(smallReward: false);
			if (_backAction != null)
			{
				// The back action is cleared before it runs, so a second GoBack falls through to
				// the premium shop. The callback itself runs one frame later.
				System.Action tmp = _backAction;
				System.Action backAction = delegate
				{
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
					{
						tmp();
					}, null));
				};
				_backAction = null;
				backAction();
			}
			else
			{
				GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true, null);
			}
		}

		private void SendRequest()
		{
			// Universal chests open the selected key item as a gift box. Others buy from the chest
			// shop, flagged free only when the chest is free and the opening does not use a key.
			if (_chest.Kind == ChestKind.ChestUniversal)
			{
				GameMaster.Network.SendRequest(new ItemOpenGiftboxRequest(GameplaySettings.SelectedUniversalKey, 1));
				return;
			}
			bool wasLastFromKey = (_wasLastFromKey = _chest.IsForKey());
			ChestShopBuyRequest chestShopBuyRequest = new ChestShopBuyRequest(_chest.ID, _chest.IsForFree() && !wasLastFromKey, wasLastFromKey);
			int num = -1;
			// Bronze, silver and golden chests map to initial-tutorial step numbers. The step is
			// attached only while that tutorial is active and the step is not yet saved.
			num = _chest.Kind switch
			{
				ChestKind.ChestBronze => 4,
				ChestKind.ChestSilver => 5,
				ChestKind.ChestGolden => 6,
				_ => -1,
			};
			if (num != -1 && QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial) && !QLTutorialManager.Instance.IsSaveAbleStepCompleted(TutorialType.Initial, num))
			{
				chestShopBuyRequest.AdditionalParameters = new Dictionary<string, string>
				{
					{
						"tutorial_step",
						Tutorial.Pack(num, TutorialType.Initial, false).ToString()
					}
				};
			}
			GameMaster.Network.SendRequest(chestShopBuyRequest);
		}

		private GearItem GetMainReward()
		{
			// Returns the entry in the server's LastChestReward whose template matches the single
			// won item, taking the first match. It returns null when _reward does not hold exactly
			// one item or no server reward is recorded.
			List<GearItem> items = _reward?.GetCustomItems();
			GearItem wonItem = ((items != null && items.Count == 1) ? items[0] : null);
			if (wonItem == null || GameMaster.World.LastChestReward == null)
			{
				return null;
			}
			items = GameMaster.World.LastChestReward.Items;
			if (items == null)
			{
				return null;
			}
			for (int i = 0; i < items.Count; i++)
			{
				GearItem rewardItem = items[i];
				if (rewardItem.TemplateID == wonItem.TemplateID)
				{
					return rewardItem;
				}
			}
			return null;
		}

		private void SplitToParts(bool smallReward)
		{
			// Conversion needs the flag, the reward panel's TransformToParts choice and a matched
			// reward. It sends the renew request, then shows either the popup or the small flying
			// icon.
			if (GameMaster.Flags.ShowChestTransformIntoPartsCheckbox)
			{
				GearItem mainReward = GetMainReward();
				if (_rewardPanel.TransformToParts && mainReward != null)
				{
					GameMaster.Network.SendRequest(new CraftingItemRenewRequest(mainReward.ID, 0L, true));
					if (smallReward)
					{
						SplitToPartsSmallReward();
					}
					else
					{
						SplitToPartsReward();
					}
				}
			}
		}

		private GearItem GetRewardAsParts()
		{
			GearItem mainReward = GetMainReward();
			if (mainReward == null)
			{
				Log.Message(MessageType.Warning, "missing chest main reward");
				return null;
			}
			ItemTemplate itemTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(mainReward.TemplateID);
			if (itemTemplate == null)
			{
				Log.Message(MessageType.Warning, "Item with id: " + mainReward.TemplateID + " does not have part item");
				return null;
			}
			// The same 30 is also set as FakeAmount in SplitToPartsReward.
			GearItem gearItem = GearItem.CreateItem(itemTemplate.ID, 30);
			if (gearItem == null)
			{
				Log.Message(MessageType.Warning, "Item with id: " + mainReward.TemplateID + " does not exists");
				return null;
			}
			return gearItem;
		}

		private void SplitToPartsReward()
		{
			GearItem rewardAsParts = GetRewardAsParts();
			if (!(rewardAsParts == null))
			{
				// The popup takes a queue, here holding just the single parts item.
				Queue<IItemModel> queue = new Queue<IItemModel>();
				rewardAsParts.FakeAmount = 30;
				queue.Enqueue(rewardAsParts);
				QLClaimRewardsPopup.Config parameter = new QLClaimRewardsPopup.Config
				{
					Items = queue
				};
				PopupManager.Instance.ShowPopup(PopupType.ClaimRewards, parameter);
			}
		}

		private void SplitToPartsSmallReward()
		{
			GearItem rewardAsParts = GetRewardAsParts();
			// Quietly skips the animation if either spawn object is unassigned or no parts item
			// could be built.
			if (rewardAsParts == null || _tPartsSpawnParent == null || _cgPartsSpawn == null)
			{
				return;
			}
			if (_partIcon == null)
			{
				_partIcon = ResourceLoader.CreateIcon(_tPartsSpawnParent);
			}
			QLItemIcon.Config parameter = new QLItemIcon.Config
			{
				Item = rewardAsParts,
				IconSize = (int)_tPartsSpawnParent.sizeDelta.x,
				ColliderEnabled = false,
				ShowLevel = false,
				ElementsToRemove = (QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level)
			};
			_partIcon.Set(parameter);
			_partIcon.transform.localScale = Vector3.one;
			_partIcon.transform.localEulerAngles = Vector3.zero;
			_partIcon.transform.localPosition = Vector3.zero;
			_partIcon.gameObject.Activate();
			_partIcon.transform.parent.gameObject.Activate();
			_tPartsSpawnParent.localPosition = Vector3.zero;
			// The icon rises 300 units over 3 s after a 0.5 s delay and is destroyed a second
			// after arriving. The canvas group fades in from 0.5 to 1.0 s and out from 1.0 to 2.5
			// s.
			new TweenPosition(_tPartsSpawnParent, _tPartsSpawnParent.localPosition, _tPartsSpawnParent.localPosition + new Vector3(0f, 300f, 0f))
			{
				OnFinish = delegate
				{
					Object.Destroy(_partIcon.gameObject, 1f);
				},
				Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
				Time = 3f,
				Delay = 0.5f
			}.Play();
			_cgPartsSpawn.alpha = 0f;
			new TweenCanvasGroupAlpha(_cgPartsSpawn, 0f, 1f)
			{
				Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
				Time = 0.5f,
				Delay = 0.5f
			}.Play();
			new TweenCanvasGroupAlpha(_cgPartsSpawn, 1f, 0f)
			{
				Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
				Time = 1.5f,
				Delay = 1f
			}.Play();
		}

		private void SetButtonDrawPaid()
		{
			if (_btnDrawPaid == null)
			{
				return;
			}
			if (_chest == null)
			{
				_btnDrawPaid.IsEnabled = false;
				return;
			}
			// When the chest refers to a gift box item the hero no longer has, the button is
			// disabled and hidden.
			if (_chest.GiftBoxId > 0)
			{
				GearItem item = GameMaster.World.Items.GetItem(_chest.GiftBoxId);
				if (item == null)
				{
					_btnDrawPaid.IsEnabled = false;
					_btnDrawPaid.gameObject.ChangeActive(false);
					return;
				}
			}
			// Free chests hide the paid button, and expired event chests hide it when the flag is
			// on. Otherwise it shows the premium price.
			if (_chest.IsForFree())
			{
				_btnDrawPaid.gameObject.ChangeActive(false);
			}
			else if (GameMaster.Flags.EventChestCheck && _chest.Kind == ChestKind.ChestEvent && !_IsEventChestStillAvailable())
			{
				_btnDrawPaid.IsEnabled = false;
				_btnDrawPaid.gameObject.ChangeActive(false);
			}
			else
			{
				int premium = _chest.Price.Premium;
				_btnDrawPaid.UpdateContent(Lexicon.GetByTextTag("T_CHEST_OPENING_DRAW"), premium, QLTextIconType.Gems);
				_btnDrawPaid.IsEnabled = true;
				_btnDrawPaid.gameObject.ChangeActive(true);
			}
		}

		private void SetButtonDrawFree()
		{
			if (_btnDrawFree == null)
			{
				return;
			}
			if (_chest == null)
			{
				_btnDrawFree.IsEnabled = false;
				_btnDrawFree.gameObject.ChangeActive(false);
				return;
			}
			if (_chest.GiftBoxId > 0)
			{
				GearItem item = GameMaster.World.Items.GetItem(_chest.GiftBoxId);
				if (item == null)
				{
					_btnDrawFree.IsEnabled = false;
					_btnDrawFree.gameObject.ChangeActive(false);
					return;
				}
			}
			_btnDrawFree.IsEnabled = true;
			// The label reflects key use, and the button is visible only for free chests.
			_btnDrawFree.UpdateContent(Lexicon.GetByTextTag(_chest.IsForKey() ? "B_CHEST_USE_KEY" : "T_CHEST_OPENING_DRAW_FREE"));
			_btnDrawFree.gameObject.ChangeActive(_chest.IsForFree());
		}

		public void OnClickOpenNext()
		{
			if (_buttonActionsEnabled)
			{
				// A small parts animation plays before the next opening starts.
				SplitToParts(smallReward: true);
				if (_chest == null)
				{
					Back();
					Log.Message(MessageType.Warning, new object[]
					{
						"Given chest is equal null"
					});
				}
				else if (GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
				{
					if (!_chest.IsForFree() && !HeroActivity.HasEnoughMoney(_chest.Price, null, null, "buy_chest"))
					{
						return;
					}
					if (!GameMaster.Flags.EventChestCheck || _chest.Kind != ChestKind.ChestEvent || _IsEventChestStillAvailable())
					{
						// The data and callbacks are saved first because the disable/enable toggle
						// runs OnDisable, which clears both callbacks. OnEnable then resets the
						// visuals before Setup starts a fresh opening.
						ChestData savedData = _chest.Data;
						System.Action savedBuyAction = _buyAction;
						System.Action savedBackAction = _backAction;
						// Asks for confirmation when the flag is on, the next opening does not use
						// a key and the previous request did; cancel does nothing.
						if (GameMaster.Flags.AskIfOpenPaidChestAfterFreeOne && !_chest.IsForKey() && _wasLastFromKey)
						{
							System.Action confirmAction = delegate
							{
								base.gameObject.SetActive(false);
								base.gameObject.SetActive(true);
								Setup(savedData, savedBuyAction, savedBackAction);
							};
							System.Action cancelAction = delegate
							{
							};
							PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup, new Dictionary<string, object>
							{
								{
									"confirmAction",
									confirmAction
								},
								{
									"cancelAction",
									cancelAction
								},
								{
									"textToShow",
									Lexicon.GetByTextTag("T_BUY_CHEST_CONFIRMATION")
								}
							});
						}
						else
						{
							base.gameObject.SetActive(false);
							base.gameObject.SetActive(true);
							Setup(savedData, savedBuyAction, savedBackAction);
						}
					}
				}
			}
		}

		private bool _IsEventChestStillAvailable()
		{
			// Scans sub-events from last to first and returns false at the first inactive one
			// holding this chest ID; returns true if none match.
			for (int num = GameMaster.World.EventNew.SubEvents.Count - 1; num > -1; num--)
			{
				if (GameMaster.World.EventNew.SubEvents[num].Chest != null && GameMaster.World.EventNew.SubEvents[num].Chest.ID == _chest.ID && !GameMaster.World.EventNew.SubEvents[num].IsActive())
				{
					GLog.Info("User tried to open 'event chest' after event expired");
					return false;
				}
			}
			return true;
		}
	}
}
