/*
 * Runs a popup for upgrading one glyph (orb) item. Show resets the animator and particles, reads
 * the item id from the "glyphID" entry of a dictionary parameter, and fills the current stats,
 * price, gold, buttons, icon and glow colours, then offsets particle sorting orders by the popup
 * depth. An upgrade button checks gold and calls SendRequest, which stores the mode (0 normal, 1
 * x10, 2 max), hides the buttons, freezes stat updates and triggers the animator.
 * SendRequestAfterAnimationIsPrepared sends the network request and sets the animator's
 * ResponseReceived flag when the reply arrives, and SetupAfterAnimation redraws the popup with the
 * upgraded item and any bonus reported through a GlyphUpgradeStatus event. While the animation
 * flag is set, the popup refuses to close itself.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLGlyphUpgradePopupBehaviour : GenericPopupBehaviour {
		/// <summary>
		/// These strings must match the parameter names defined in the animator.
		/// </summary>
		private const string AnimatorAnimateTriggerName = "Animate";
		private const string AnimatorResponseReceivedBoolName = "ResponseReceived";

		#region Serialized fields

		/// <summary>
		/// Built on the first FixParticlesRenderers call; it keeps each renderer's sorting order
		/// from that moment, so later shows add the depth to the original value instead of
		/// stacking.
		/// </summary>
		private Dictionary<Renderer, int> _initialParticlesDepths;
		[SerializeField]
		private List<Renderer> _particleRenderers;

		[SerializeField]
		private TextMeshProUGUI _labelTitle;

		[SerializeField]
		private TextMeshProUGUI _labelLevelUpCost;
		[SerializeField]
		private TextMeshProUGUI _goldCount;

		[SerializeField]
		private TextMeshProUGUI _glyphName;
		[SerializeField]
		private TextMeshProUGUI _glyphQuality;
		[SerializeField]
		private TextMeshProUGUI _glyphLevel;
		[SerializeField]
		private TextMeshProUGUI _glyphStat;

		[SerializeField]
		private TextMeshProUGUI _afterLevel;
		[SerializeField]
		private TextMeshProUGUI _afterStat;
		[SerializeField]
		private GameObject _afterContent;
		[SerializeField]
		private GameObject _arrowsImage;

		[SerializeField]
		private GameObject _bonusSuper;

		[SerializeField]
		private UUITextMeshProColorPalette _colorPalette;

		[SerializeField]
		private QLButtonLoader _buttonNormal;
		[SerializeField]
		private QLButtonLoader _buttonX10;
		[SerializeField]
		private QLButtonLoader _buttonMax;

		[SerializeField]
		private RectTransform _underSprite;
		[SerializeField]
		private Image _orbIconSprite;
		[SerializeField]
		private ParticleSystem _systemToColor;
		[SerializeField]
		private ParticleSystem _systemToEmit;

		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private TextMeshProUGUI _nextLevelUpgradePrice;

		[SerializeField] private List<Image> _orbGlowsToColor;
		[SerializeField] private List<Color> _qualityGlowColors;
		
		[SerializeField]
		private HorizontalLayoutGroup _menuLayoutGroup;

		[Header("Lexicon Tags")]
		[SerializeField]
		private string _textSubscriptionRequired;

		#endregion		

		/// <summary>
		/// Set in SendRequest and cleared in ResetAnimator; while true, CloseSelf does nothing.
		/// </summary>
		private bool _animationIsPlaying;

		/// <summary>
		/// Upgrade mode sent with the request: 0 normal, 1 x10, 2 max.
		/// </summary>
		private int _upgradeValue;
		private int _upgradePrice;
		/// <summary>
		/// Stays 0 when the parameter has no "glyphID" key.
		/// </summary>
		private long _orbId;
		private GlyphUpgradeBonus _bonus;

		/// <summary>
		/// Looked up on every access, so after an upgrade it returns the item's new state.
		/// </summary>
		private GearItem Orb {
			get {
				return GameMaster.World.Items.GetItem(_orbId);
			}
		}

		public override TweenBase Show(object parameter) {
			// These resets run before the parameter check, so even a bad parameter opens the popup
			// with its buttons shown and stat updates unfrozen.
			ResetAnimator();
			ResetParticles();
			SetupButtons(true);
			if (!(parameter is Dictionary<string, object> p)) {
				Log.Message(MessageType.Warning, "Parameter is null");
				return ShowAnimation();
			}

			// The cast unboxes, so the stored value must be a boxed long.
			_orbId = p.ContainsKey("glyphID") ? (long) p["glyphID"] : 0;
			_afterContent.SetActive(false);
			_arrowsImage.SetActive(false);
			ResetVisibility();
			SetBaseStats();
			SetContent();
			FixParticlesRenderers(GetDepth());
			return ShowAnimation();
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.GlyphUpgradeStatus, GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			_labelTitle.text = Lexicon.Get(LexiconTags.B_UPGRADE);
			_labelLevelUpCost.text = Lexicon.Get(LexiconTags.I_LEVEL_UP_COST);
			base.UpdateLocalization();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.GlyphUpgradeStatus:
					// The bonus is only stored here; ShowBonus displays it after the animation,
					// and ResetVisibility clears it to Unknown before each request.
					_bonus = (GlyphUpgradeBonus)gameEvent.Parameter;
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		private void ResetVisibility() {
			_bonus = GlyphUpgradeBonus.Unknown;
			ShowBonus();
		}

		private void SetContent()
		{
            if (Orb == null) {
                Log.Message(MessageType.Error, "There is no glyph with given id: " + _orbId);
                return;
            }

            // Price of a single level step from the item's current level.
            _upgradePrice = Equations.OrbUpgradePrice(Orb.Level);

			SetGoldCount();
			SetButtons(Orb.Level);
            SetGlyphHeader(Orb);
			SpawnIcon();
            SetupCurrentPrice();
            SetupGlowColors();
		}

        private void SetupGlowColors() {
            // Glows are reset to white first, so a missing orb leaves them neutral.
            for (int i = 0, l = _orbGlowsToColor.Count; i < l; i++) {
                _orbGlowsToColor[i].color = Color.white;
            }
            if (Orb == null) {
	            return;
            }
			// The quality colour index also indexes _qualityGlowColors, so that list needs an
			// entry for every index the item can return.
			var colorIndex = Orb.GetQualityColorIndex();
            for (int i = 0, l = _orbGlowsToColor.Count; i < l; i++) {
                _orbGlowsToColor[i].color = _qualityGlowColors[colorIndex];
            }
        }

		private void SetupCurrentPrice() {
			_nextLevelUpgradePrice.text = string.Empty;
			if (Orb == null) {
				_nextLevelUpgradePrice.gameObject.SetActive(false);
				return;
			}

			// Re-activates the label if an earlier missing-orb case hid it.
			if (!_nextLevelUpgradePrice.gameObject.activeSelf) {
				_nextLevelUpgradePrice.gameObject.SetActive(true);
			}

			_nextLevelUpgradePrice.text = StringFormatter.BigNumberSymbolicated(Equations.OrbUpgradePrice(Orb.Level));
		}

		private void SetGlyphHeader(GearItem glyph) {
			_glyphName.text = glyph.Name;
			_glyphQuality.text = Lexicon.GetItemQuality(glyph.Quality);
			_colorPalette.ColorIndex = glyph.GetQualityColorIndex();
			_colorPalette.updateColor();
		}

		private void ShowBonus() {
			_bonusSuper.SetActive(_bonus == GlyphUpgradeBonus.Super);
		}


		private void SetGoldCount() {
			_goldCount.text = StringFormatter.BigNumberSymbolicated(GameMaster.Hero.Stats.Money.Basic);
		}

		private void SetButtons(int level) {
			// Normal and x10 are disabled once the item is at the maximum level.
			var enabled = level < GearItem.GetMaxLvlOfItem();
			_buttonNormal.UpdateContent();
			_buttonX10.UpdateContent();

			_buttonNormal.IsEnabled = enabled;
			_buttonX10.IsEnabled = enabled;

			var hasSubscription = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
			if (_buttonMax != null) {
				_buttonMax.UpdateContent();
				// Max needs both the Basic subscription and a level below the maximum; the
				// subscription icon shows when the subscription is missing.
				_buttonMax.IsEnabled = hasSubscription && enabled;
				_buttonMax.SetSubscriptionIcon(!hasSubscription);
			}

			if (_menuLayoutGroup != null) {
				// Forces a horizontal layout pass, since the buttons' content and visibility may
				// change their widths.
				_menuLayoutGroup.CalculateLayoutInputHorizontal();
				_menuLayoutGroup.SetLayoutHorizontal();
			}
		}

		private void SetBaseStats() {
            _glyphLevel.text = string.Empty;
            _glyphStat.text = string.Empty;

            if (Orb == null) {
                return;
            }

			// Gives, for example, "LEVEL 5": the localized word uppercased, a space character and
			// the level number.
			_glyphLevel.text = Lexicon.Get(LexiconTags.B_LEVEL).ToUpper() + ' ' + Orb.Level;
			_glyphStat.text = Orb.GetFullOrbStat();
		}
		
		/// <summary>
		/// Reads the item again after the upgrade and shows its new level and a "+"-prefixed stat,
		/// then reveals the after section and arrows.
		/// </summary>
		private void SetAfterStats() {
			GearItem glyph = GameMaster.World.Items.GetItem(_orbId);

			if (glyph == null) {
				Log.Message(MessageType.Error, "There is no glyph with given id: " + _orbId);
				return;
			}
			
			_afterLevel.text = Lexicon.Get(LexiconTags.B_LEVEL).ToUpper() + ' ' + glyph.Level;
			_afterStat.text = "+" + StringFormatter.StatNumber(glyph.GetOrbStat(), false) + " " + Lexicon.GetStatShortcut(glyph.GetOrbType()).ToUpper();

			_afterContent.SetActive(true);
			_arrowsImage.SetActive(true);
		}

		private void SpawnIcon() {
			_orbIconSprite.sprite = null;

			if (Orb == null) {
				return;
			}
			// The icon loads asynchronously; the callback returns early if the popup or the image
			// was destroyed before the load finished, and otherwise matches the icon size to the
			// underlay.
			ResourceLoader.CreateItemSpriteIcon(_orbId, Orb.AssetBundleInfo, GearItem.EquipSlot.Glyphs, Orb.Quality, _orbIconSprite, IconType.Preview, () => {
				if (this == null || this.Destroyed() || _orbIconSprite == null || _orbIconSprite.Destroyed()) {
					return;
				}

				_orbIconSprite.rectTransform.sizeDelta = _underSprite.sizeDelta;
			});
		}

        private void SetupButtons(bool show) {
            // While the buttons are hidden during an upgrade, the exit button cannot close the
            // popup.
            BlockQuitByExitButton = !show;

            _buttonNormal.gameObject.SetActive(show);
            _buttonX10.gameObject.SetActive(show);
			if (_buttonMax != null) {
				_buttonMax.gameObject.SetActive(show);
			}
        }

		public void UpgradeNormal() {
			// Compares the hero's gold with _upgradePrice, the one-level price set in SetContent.
			if (!HeroActivity.HasEnoughMoney(new Currency(_upgradePrice, 0), null, null, "orb_upgrade")) {
				return;
			}

			SendRequest(0);
		}

		public void UpgradeX10() {
			if (!HeroActivity.HasEnoughMoney(new Currency(_upgradePrice, 0), null, null, "orb_upgradex10")) {
				return;
			}

			SendRequest(1);
		}

		public void UpgradeMax() {
			if (!HeroActivity.HasEnoughMoney(new Currency(_upgradePrice, 0), null, null, "orb_upgrademax")) {
				return;
			}

			GearItem orb = Orb;
			int maxLevel = GearItem.GetMaxLvlOfItem();
			int level = orb.Level;
			int gold = 0;
			// Accumulates level prices until the next one is unaffordable; at level 3 with max 5,
			// 100 gold and prices 30 then 80, it adds 30, stops at 110 > 100, and confirms 3 to 4
			// for 30 gold.
			for (; level < maxLevel; level++) {
				int upgradePrice = Equations.OrbUpgradePrice(level);
				if (gold + upgradePrice > GameMaster.Hero.Stats.Money.Basic) {
					break;
				}

				gold += upgradePrice;
			}

			PopupManager.Instance.ShowPopup(PopupType.ConfirmUpgradePopup, new QLConfirmUpgradePopupBehaviour.Parameters
			{
				ConfirmAction = () => {
					if (this == null || this.Destroyed()) {
						return;
					}

					SendRequest(2);
				},
				Type = QLConfirmUpgradePopupBehaviour.Type.Orb,
				GoldCost = gold,
				LevelFrom = orb.Level,
				LevelTo = level
			});
		}

		public void OnClickUpgradeMaxDisabled() {
			if (Orb == null) {
				return;
			}

			var hasSubscription = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
			var orbLevelOK = Orb.Level < GearItem.GetMaxLvlOfItem();
			if (!hasSubscription && orbLevelOK) {
				AlertManager.Instance.ShowAlert(_textSubscriptionRequired);
			}
		}

		public void SendRequest(int value) {
			if (this == null || this.Destroyed()) {
				return;
			}

			ResetVisibility();
			SetupButtons(false);
			_upgradeValue = value;
			_animator.SetTrigger(AnimatorAnimateTriggerName);
			// Paired with StatsUpdateUnfreeze in ResetAnimator.
			GameMaster.Events.Rise(GameEventType.StatsUpdateFreeze);
			_animationIsPlaying = true;
			Audio.PlaySound("orb_upgrade_start");
			// The loop sound is stopped in the request reply or in OnDisable.
			Audio.PlaySound("orb_upgrade_loop", 0.4f, false, true);
		}

		public void SendRequestAfterAnimationIsPrepared()
		{
			SetBaseStats();
			GLog.Info($"Upgrading orb from level: {Orb.Level}");
			// The end sounds always play on reply, but the animator is only told about the
			// response if the popup and animator still exist and the popup is visible.
			GameMaster.Network.SendRequest(new GlyphUpgradeRequest(_orbId, _upgradeValue), (GlyphUpgradeRequest req) => {
				Audio.StopSound("orb_upgrade_loop");
				Audio.PlaySound("orb_upgrade_end");
				if (this == null || this.Destroyed() || _animator == null || _animator.Destroyed() || !PopupManager.Instance.IsPopupVisible(PopupType)) {
					return;
				}

				_animator.SetBool(AnimatorResponseReceivedBoolName, true);				
			});
			// Reset right after queuing; the mode has already been passed into the request object.
			_upgradeValue = 0;
		}

		/// <summary>
		/// Redraws from the upgraded item, shows the after-stats and any stored bonus, and raises
		/// the tutorial event.
		/// </summary>
		private void SetupAfterAnimation() {			
			SetContent();
			SetAfterStats();
			ShowBonus();
			GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
		}

		private void EmitUpgradeParticles() {
			_systemToEmit.Clear(true);
			_systemToEmit.Play(true);
			var particleSystemMain = _systemToColor.main;
			// Particle colour comes from the palette, which SetGlyphHeader set to the item's
			// quality colour.
			particleSystemMain.startColor = _colorPalette.getColor();
		}

		protected override void OnDisable() {
            Audio.StopSound("orb_upgrade_loop");
			// Skipped when GameMaster has no instance, since ResetAnimator raises an event through
			// it.
			if (enabled && GameMaster.IsInstanceCreated()) {
				ResetAnimator();
			}
			base.OnDisable();
		}

		private void ResetAnimator() {			
			_animator.SetBool(AnimatorResponseReceivedBoolName, false);
            SetupButtons(true);
            GameMaster.Events.Rise(GameEventType.StatsUpdateUnfreeze);
			_animationIsPlaying = false;
		}

		private void ResetParticles() {
			_systemToEmit.Clear(true);
			_systemToEmit.Stop(true);
		}

		private void FixParticlesRenderers(int popupDepth) {
			if (_initialParticlesDepths == null) {
				_initialParticlesDepths = new Dictionary<Renderer, int>();
				for (int i = 0; i < _particleRenderers.Count; i++) {
					var renderer = _particleRenderers[i];
					_initialParticlesDepths[renderer] = renderer.sortingOrder;
				}
			}

			for (int i = 0; i < _particleRenderers.Count; i++) {
				var renderer = _particleRenderers[i];
				// Null renderers, and renderers added after the depths were first recorded, are
				// skipped.
				if (renderer == null) {
					continue;
				}

				if (!_initialParticlesDepths.TryGetValue(renderer, out int originalOrder)) {
					continue;
				}

				// An original order of 2 at popup depth 100 becomes 102.
				renderer.sortingOrder = originalOrder + popupDepth;
			}
		}

		public override void CloseSelf() {
			if (_animationIsPlaying) {
				return;
			}
			base.CloseSelf();
		}
	}
}
