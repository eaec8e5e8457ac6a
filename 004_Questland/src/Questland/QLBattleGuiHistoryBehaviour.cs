/*
 * Shows the battle history panel. It is built on either the new or the old log logic, chosen in
 * Awake by a gameplay setting. Awake activates the matching container and points the scroll rect
 * at it. Start creates the matching logic object, which later attack-hit and passive callbacks
 * feed. ToggleLog switches between a collapsed height and an expanded height, shows or hides the
 * log content and broadcasts BattleLogShowed. The panel is deactivated when the battle ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using System;
using TMPro;

namespace Questland
{
    public class QLBattleGuiHistoryBehaviour : QLBattleGuiBehaviour, IAttackView, IPassivesNotificationView
    {
        [SerializeField] LayoutGroup _logsGroup;
        [SerializeField] GameObject _slotTemplate;
        [SerializeField] GameObject _roundTemplate;
        [SerializeField] RectTransform _scrollRect;
        [SerializeField] GameObject _showLogInfo;
        [SerializeField] GameObject _hideLogInfo;
        [SerializeField] TextMeshProUGUI _showLogText;
        [SerializeField] TextMeshProUGUI _hideLogText;
        /// <summary>
        /// Collapsed height. _hightArena replaces it in PvP battles, and _hightShowed replaces both
        /// while the log is expanded.
        /// </summary>
        [SerializeField] int _hightHidden = 30;
        [SerializeField] int _hightArena = 35;
        [SerializeField] int _hightShowed = 180;
        [SerializeField] int _arenaYPosition = -35;

        [SerializeField] RectTransform _logsCotainerNew;
        [SerializeField] GameObject _progressTemplate;
        [SerializeField] GameObject _heroCompareTemplate;
        [SerializeField] GameObject _waveTemplate;
        [SerializeField] GameObject _attackTemplate;
        [SerializeField] GameObject _turnTemplateNew;

        bool _showed = false;
        bool _useNewLog;
        BattleLogLogic _logLogic;
        BattleLogNewLogic _logNewLogic;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.BattleEnded);
            base.Awake();

            _showLogText.text = Lexicon.GetByTextTag("B_BATTLE_SHOW_LOG");
            _hideLogText.text = Lexicon.GetByTextTag("B_BATTLE_HIDE_LOG");

            // The inactive container stays hidden for the whole lifetime of this component. The
            // new-log choice is read again below into _useNewLog, which every later branch checks.
            bool useNewLog = GameplaySettings.IsNewBattleLogEnabled.Get();
            _logsCotainerNew.gameObject.SetActive(useNewLog);
            _logsGroup.gameObject.SetActive(!useNewLog);

            ScrollRect scrollRect = _scrollRect.GetComponent<ScrollRect>();
            // The scroll rect scrolls whichever container is in use, so the content and the
            // visible container stay paired.
            scrollRect.content = useNewLog ? _logsCotainerNew : _logsGroup.GetComponent<RectTransform>();
            _useNewLog = GameplaySettings.IsNewBattleLogEnabled.Get();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Every enable starts with the log collapsed.
            _showed = false;
            UpdateVisibility();

            var battleInfo = GameMaster.World.CurrentBattleInfo;
            // PvP and boss battles move the panel to _arenaYPosition. Only PvP changes the
            // collapsed height in UpdateVisibility.
            if (battleInfo != null && (battleInfo.IsPvP() || battleInfo.IsBoss()))
            {
                this.GetComponent<RectTransform>().localPosition = new Vector2(0, _arenaYPosition);
            }
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleEnded:
                    gameObject.Deactivate();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        public void ToggleLog()
        {
            _showed = !_showed;
            UpdateVisibility();
        }

        void Start()
        {
            // Only the logic that matches _useNewLog is created. The other field stays null, and
            // every handler branches on the same flag.
            if (_useNewLog)
            {
                InitializeNewLog();
                return;
            }
            InitializeOldLog();
        }

        void InitializeNewLog()
        {
            _logNewLogic = new BattleLogNewLogic(GameMaster.World.CurrentBattleInfo, null, _progressTemplate, _heroCompareTemplate, _waveTemplate, _turnTemplateNew, _attackTemplate, _logsCotainerNew);
        }

        void InitializeOldLog()
        {
            _logLogic = new BattleLogLogic(GameMaster.World.CurrentBattleInfo, _roundTemplate, _slotTemplate, _logsGroup.transform);
        }

        void UpdateVisibility()
        {
            var battleInfo = GameMaster.World.CurrentBattleInfo;
            // For example, collapsed in PvP gives 35 and collapsed elsewhere gives 30. Expanded
            // always gives 180, because _showed is checked last.
            int size = _hightHidden;
            if (battleInfo != null && battleInfo.IsPvP())
            {
                size = _hightArena;
            }
            if (_showed)
            {
                size = _hightShowed;
            }
            _scrollRect.sizeDelta = new Vector2(_scrollRect.sizeDelta.x, size);
            _hideLogInfo.ChangeActive(_showed);
            _showLogInfo.ChangeActive(!_showed);

            // Broadcasts the new expanded state as a bool on every visibility update, including
            // the reset in OnEnable.
            GameMaster.Events.Rise(GameEventType.BattleLogShowed, _showed);

            // The log content is only active while expanded. The collapsed panel shows just the
            // show-log info.
            if (_useNewLog)
            {
                _logsCotainerNew.gameObject.ChangeActive(_showed);
            }
            else
            {
                _logsGroup.gameObject.ChangeActive(_showed);
            }
            
        }

        #region IAttackView 
        public void HandleAttackPerforming(object sender, AttackEventArgs e)
        {

        }

        public void HandleAttackHit(object sender, AttackEventArgs e)
        {
            // Unity's overloaded == makes this == null true for a destroyed component, so late
            // callbacks return before touching the log objects.
            if (this == null || this.Destroyed() || sender == null || e == null)
                return;

            if (_useNewLog)
            {
                // The new log queues the entry and then spawns it at once. The old log shows the
                // entry in a single call.
                _logNewLogic.AddLog(e.Flow.BattleInfo(), e.Attack);
                _logNewLogic.SpawnImmediate();
                return;
            }
            _logLogic.ShowLog(e.Flow.BattleInfo(), e.Attack);
        }
        #endregion

        #region IPassivesNotificationView
        public void Clear()
        {
            // Replaces all subscribers with a no-op handler, so the event is never null after
            // Clear.
            OnEffectFinished = delegate { };
        }

        public event EventHandler<PassiveEventArgs> OnEffectFinished;

        public void HandlePassiveActivated(object sender, PassiveEventArgs e)
        {
            if (e == null)
                return;

            // Passive activations and deactivations are logged only by the new log. The old log
            // ignores them.
            if (_useNewLog)
            {
                _logNewLogic.UpdatePassives(e.Flow.BattleInfo(), e.Warrior, e.Passive, true);
                _logNewLogic.SpawnImmediate();
            }
        }

        public void HandlePassiveDeactivated(object sender, PassiveEventArgs e)
        {
            if (e == null)
                return;

            if (_useNewLog)
            {
                _logNewLogic.UpdatePassives(e.Flow.BattleInfo(), e.Warrior, e.Passive, false);
                _logNewLogic.SpawnImmediate();
            }
        }
        #endregion
    }
}
