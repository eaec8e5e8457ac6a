/*
 * Drives one passive-effect icon in the battle UI: it stores the effect and passive ID, asks for
 * its sprite through the global event bus and swaps in the sprite when the matching reply arrives.
 * Show and Hide play animator triggers, and OnAnimationFinished deactivates the object and runs
 * the callback saved by Hide. Pressing the icon opens a tooltip for the passive looked up in the
 * current battle, and releasing it hides the tooltip.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Questland.Battle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Tornelia.Questland.Battle2.BattleSimulator;

namespace Questland
{

	public class QLPassiveIconBehaviour: ExtendedMonoBehaviour, IPointerUpHandler, IPointerDownHandler
	{
        [SerializeField]
        private Image _icon = null;
        [SerializeField]
        private TextMeshProUGUI _turns = null;
		[SerializeField]
		private Animator _animator = null;
		[SerializeField]
		private TextMeshProUGUI _debugType = null;

		private const string TAG_SHOW = "show";
        private const string TAG_HIDE = "hide";
        private System.Action _onDeactivation;

		public PassiveEffectType Effect { get; private set; }
		public int PassiveID { get; private set; }

		public void Setup(PassiveEffectType effect, int passiveID, BuffEffect buf) {
			Effect = effect;
			PassiveID = passiveID;

			// The debug label is filled only when the TestDots setting is on and the label is
			// assigned.
			if (GameplaySettings.TestDots.Get())
				if (_debugType != null)
					_debugType.text = buf.ToString();
		}

		protected override void Awake() {
			ListenToEvents(GameEventType.PassiveIconSprite);
			base.Awake();
		}

		private void Start() {
			// The request carries Effect, so Setup has to run before Start or the default effect
			// value is requested.
			GameMaster.Events.Rise(GameEventType.RequestPassiveIcon, Effect);
		}

        protected override void OnGameEvent(GameEvent gameEvent) {

            switch (gameEvent.Type)
            {
				case GameEventType.PassiveIconSprite:
					var param = gameEvent.Parameter as PassiveEfectSpriteParam;
					// Replies reach every listening icon, so each keeps only the sprite for its
					// own effect.
					if (param != null && param.Effect == Effect)
					{
						_icon.sprite = param.Sprite;
					}

					break;
            }

            base.OnGameEvent(gameEvent);
        }

        public void Show()
        {
            gameObject.Activate();
            // Rebind resets the animator state before the show trigger is set.
            _animator.Rebind();
            _animator.SetTrigger(TAG_SHOW);
        }

        public void Hide(System.Action onDeactivation)
        {
            _onDeactivation = onDeactivation;
            _animator.SetTrigger(TAG_HIDE);
        }

        public void SetIcon(Sprite sprite)
        {
            _icon.sprite = sprite;
        }

        public void OnAnimationFinished()
        {
            gameObject.Deactivate();
            if (_onDeactivation != null)
            {
                // The callback is cleared before it is called, so a Hide issued from inside it
                // keeps its new callback and a later finish does not rerun the old one.
                var call = _onDeactivation;
                _onDeactivation = null;
                call();
            }
        }

        public void UpdateTurns(string turns)
        {
            _turns.text = turns;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PopupManager.Instance.HidePopup(PopupType.PassiveToolTip);
        }

        public void OnPointerDown(PointerEventData eventData)
        {

            // A press while the tooltip is already open is ignored, and any release hides it.
            if (PopupManager.Instance.IsPopupVisible(PopupType.PassiveToolTip))
                return;

            // Nothing is shown when the passive ID is not in the current battle.
            var passiveModel = GameMaster.World.CurrentBattleInfo.GetPassiveEffect(PassiveID);
            if (passiveModel == null)
                return;

            PopupManager.Instance.ShowPopup(PopupType.PassiveToolTip, new QLPassiveToolTipPopupBehaviour.Config()
            {
                Icon = _icon.sprite,
                Passive = passiveModel,
                TouchScreenPosition = eventData.position
            });
        }
    }
}
