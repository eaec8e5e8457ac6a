/*
 * Shows one currency or item amount in a slot. The amount can be capped by a limit read from
 * config, drawn with either an item icon or a custom sprite, and paired with a countdown for one
 * timer type. SetTemplateId is the entry point: it checks the template, stores the custom sprite,
 * builds the item icon (skipped when a sprite is given), refreshes the amount, and then picks
 * which graphic is visible. Inventory and currency events refresh the amount. A freeze event
 * suspends refreshes until the matching unfreeze, which catches up once. Update drives the timer
 * only when the serialized flag is set.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class CurrencySlotBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private Image _customGraphicTarget;
        [SerializeField] private QLCurrencyCounter _currencyCounter;
        [SerializeField] private RectTransform _itemIconParent;
        [SerializeField] private bool _isListeningTimer;
        [SerializeField] private TimerType _timerTypeToListen;
        /// <summary>
        /// Path segments into config data. The integer found at that path is shown as the cap after
        /// the amount.
        /// </summary>
        [SerializeField] private string[] _pathToTheLimitFromConfig;
        [SerializeField] private TextMeshProUGUI _timer;

        private uint _templateId;
        private QLItemIcon _itemIcon;
        private Sprite _customGraphic;
        /// <summary>
        /// The last displayed second count, so the timer text is rebuilt only when it changes.
        /// </summary>
        private int _lastTimerSeconds;
        /// <summary>
        /// Cleared between StatsUpdateFreeze and StatsUpdateUnfreeze. It starts true, so refreshes
        /// run until a freeze arrives.
        /// </summary>
        private bool _updateStats = true;

        public void SetTemplateId(uint templateId, Sprite customGraphic)
        {
            if (GameMaster.World.ItemTemplates.GetTemplate(templateId) == null)
            {
                GLog.Warning("Couldn't find template id for battle event currency");
                // An unknown template hides the whole slot and leaves the stored template id,
                // sprite and icon as they were.
                gameObject.Deactivate();
                return;
            }

            // Must be stored before SetIcon runs, because SetIcon reads it to decide whether an
            // item icon is needed at all.
            _customGraphic = customGraphic;
            _templateId = templateId;
            SetIcon(_templateId);
            Refresh();
            SetupCorrectGraphic();
        }

        private void SetupCorrectGraphic()
        {
            if (_customGraphic != null)
            {
                _customGraphicTarget.sprite = _customGraphic;
                _itemIconParent.gameObject.Deactivate();
                _customGraphicTarget.gameObject.Activate();
            }
            else
            {
                _customGraphicTarget.gameObject.Deactivate();
                _itemIconParent.gameObject.Activate();
            }
        }

        private void SetIcon(uint templateId)
        {
            if (_customGraphic != null)
            {
                return;
            }
            
            // The icon is created once under its parent and reused on later calls.
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateIcon(_itemIconParent);
            }

            if (_itemIcon == null)
            {
                GLog.Error($"{nameof(_itemIcon)} After creating it is null");
                return;
            }
            // An item is built from the template only to feed the icon. The flags strip
            // enhancement, price, selection, amount, frame, new marker and stats, and the icon is
            // sized to the parent's width.
            var item = GearItem.CreateItem(templateId);
            var config = new QLItemIcon.Config
            {
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount |
                                   QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats,
                IconSize = (int) _itemIconParent.rect.width,
                Item = item
            };
            _itemIcon.Set(config);
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.StatsUpdateFreeze, GameEventType.StatsUpdateUnfreeze, GameEventType.HeroInventoryChanged, GameEventType.HeroCurrencyChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.StatsUpdateFreeze:
                    _updateStats = false;
                    break;
                case GameEventType.StatsUpdateUnfreeze:
                    _updateStats = true;
                    Refresh();
                    break;
                case GameEventType.HeroCurrencyChanged:
                case GameEventType.HeroInventoryChanged:
                    Refresh();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void Refresh()
        {
            if (!_updateStats)
            {
                return;
            }
            var amount = GameMaster.World.Items.ItemAmount(_templateId);

            // The string segments are copied into an object array because that is the form passed
            // to DataEntity.InterEntity.
            var packed = new object[_pathToTheLimitFromConfig.Length];
            for (int i = 0, cnt = packed.Length; i < cnt; i++)
            {
                packed[i] = _pathToTheLimitFromConfig[i];
            }
            var entity = new DataEntity.InterEntity(false, packed);

            // If the path does not resolve, the limit stays 0, which means no cap is shown.
            var limit = 0;
            if (entity.IsValid)
            {
                limit = entity.Value<int>();
            }

            // A limit of 0 shows the plain amount. A limit of 50 gives the format "{0}/50", so an
            // amount of 12 reads "12/50"; the doubled braces keep a literal {0} in the
            // interpolated string.
            _currencyCounter.Format = limit == 0 ? "{0}" : $"{{0}}/{limit}";
            _currencyCounter.CurrencyUpdate(amount);
        }

        private void Update()
        {
            if(!_isListeningTimer)
            {
                return;
            }
            UpdateTimer();
        }

        private void UpdateTimer()
        {
            // A missing timer and one at zero or below both clear the text. Comparing first avoids
            // assigning TextMeshPro text every frame.
            if (!Timer.HasTimer(_timerTypeToListen))
            {
                if (_timer.text != string.Empty)
                {
                    _timer.text = string.Empty;
                }
                return;
            }

            var currentTimerSeconds = Timer.GetSecondsLeft(_timerTypeToListen);
            if (currentTimerSeconds <= 0)
            {
                if (_timer.text != string.Empty)
                {
                    _timer.text = string.Empty;
                }
                return;
            }
            // Within the same second nothing is reassigned.
            if (currentTimerSeconds == _lastTimerSeconds)
            {
                return;
            }
            _lastTimerSeconds = currentTimerSeconds;
            _timer.text = StringFormatter.Stopper(currentTimerSeconds);
        }
    }
}
