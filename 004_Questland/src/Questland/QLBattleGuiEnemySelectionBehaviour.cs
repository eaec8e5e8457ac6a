/*
 * Selection marker and tap target for one enemy warrior. Tapping raises BattleEnemySelected with
 * this warrior's ID; each instance receives that event, stores the selected ID, and shows its
 * marker only if it holds the chosen warrior. The defense handler, and in TestDots also the hit
 * handler, hide the marker when the warrior dies and, if the selected enemy died, select the first
 * living enemy of the current wave. TestDots replaces the plain marker with a pet arrow image that
 * is dimmed or restored when enemies are highlighted, and enables a hold popup. Each frame the
 * object follows the warrior's HP bar anchor while its tap area is active.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBattleGuiEnemySelectionBehaviour : ExtendedMonoBehaviour, IWarriorListenerView
    {
        [SerializeField] private RectTransform _marker;
        [SerializeField] private GameObject _tapArea;
        [SerializeField] private GameObject _petArrowObj;

        /// <summary>
        /// Last ID received from BattleEnemySelected; 0 until the first selection.
        /// </summary>
        private int _selectedWarriorId;
        private IWarriorModel _warrior;
        private Camera _camera;
        private bool _wasDead;
        /// <summary>
        /// Fetched from _petArrowObj in OnEnable, and only in TestDots.
        /// </summary>
        private Image _petArrowImage;

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.BattlePlayerDecisionStart,
                GameEventType.NewBattleEnemyCamera,
                GameEventType.BattlePlayerDecisionEnd,
                GameEventType.GUI_AttackSelected,
                GameEventType.BattleEnded,
                GameEventType.BattleEnemySelected,
                GameEventType.ShowWarriorInfo,
                GameEventType.BattleMoveToNextEnemy,
                GameEventType.ShowSelectedEnemies,
                GameEventType.UndarkenEnemies
            );

            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (GameplaySettings.TestDots.Get() && _petArrowImage == null)
            {
                _petArrowImage = _petArrowObj.GetComponent<Image>();
            }
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattlePlayerDecisionStart:
                    break;
                case GameEventType.BattlePlayerDecisionEnd:
                    break;
                case GameEventType.NewBattleEnemyCamera:
                    _camera = gameEvent.Parameter as Camera;
                    break;
                case GameEventType.GUI_AttackSelected:
                    break;
                case GameEventType.BattleEnded:
                    Hide();
                    break;
                case GameEventType.BattleEnemySelected:
                    int i = (int) gameEvent.Parameter;

                    // Stored in every instance, not just the matching one, so CheckSelectedWarrior
                    // can tell whether its own warrior was the selected one.
                    _selectedWarriorId = i;

                    if (_warrior != null && _warrior.InitialStats.ID == i)
                    {
                        Show();
                    }
                    else
                    {
                        Hide();
                    }

                    break;
                case GameEventType.ShowWarriorInfo:
                    int id = (int) gameEvent.Parameter;
                    if (_tapArea != null && _warrior != null && _warrior.InitialStats.ID == id)
                    {
                        // Turns on tapping, and with it the per-frame following in UpdatePosition.
                        _tapArea.Activate();
                    }

                    break;
                case GameEventType.BattleMoveToNextEnemy:
                    int wave = (int) gameEvent.Parameter;

                    // The warrior's wave index is compared with the wave now being fought; views
                    // for earlier waves are deactivated.
                    int index = GameMaster.World.CurrentBattleInfo.GetWaveForWarrior(_warrior.InitialStats.ID);

                    if (index < wave)
                    {
                        gameObject.Deactivate();
                    }

                    break;
                case GameEventType.ShowSelectedEnemies:

                    if (_warrior == null)
                    {
                        break;
                    }

                    SelectedEnemiesParam p = gameEvent.Parameter as SelectedEnemiesParam;

                    // Highlighted enemies keep a white arrow; all others are dimmed to half gray
                    // with full alpha.
                    if (p != null && p.EnemyIDs != null && p.EnemyIDs.Contains(_warrior.InitialStats.ID))
                    {
                        _petArrowImage.color = Color.white;
                    }
                    else
                    {
                        _petArrowImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }

                    break;
                case GameEventType.UndarkenEnemies:
                    _petArrowImage.color = Color.white;
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void Show()
        {
            bool testMode = GameplaySettings.TestDots.Get();

            if (testMode && _petArrowObj != null)
            {
                _petArrowObj.Activate();
            }

            // The plain marker is used only outside TestDots.
            _marker.gameObject.ChangeActive(!testMode);

            // Moves to the warrior at once instead of waiting for the next Update.
            UpdatePosition();
        }

        private void Hide()
        {
            if (GameplaySettings.TestDots.Get() && _petArrowObj != null)
            {
                _petArrowObj.Deactivate();
            }

            _marker.gameObject.Deactivate();
        }

        public void Tapped()
        {
            // Raises the selection with ID 0 if no warrior has been set yet.
            GameMaster.Events.Rise(GameEventType.BattleEnemySelected, _warrior != null ? _warrior.InitialStats.ID : 0);
        }

        public void OnHold()
        {
            if (!GameplaySettings.TestDots.Get())
            {
                return;
            }

            // Holding opens the enemy description popup for this warrior, only in TestDots.
            PopupManager.Instance.ShowPopup(PopupType.BattleEnemyDescription, _warrior);
        }

        protected void Update()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // Following stops while the tap area is inactive, and also without a warrior, camera
            // or custom data.
            if (_warrior == null || !_tapArea.activeSelf || _camera == null)
            {
                return;
            }

            WarriorCustomData customData = _warrior.CustomData as WarriorCustomData;
            if (customData == null)
            {
                return;
            }

            transform.position = QLUIUtils.WorldToCanvas(_camera, customData.HPBarPosition());
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Stores the warrior used for ID checks and positioning; unlike the enemy panel, nothing
        /// is drawn here.
        /// </summary>
        public void HandleInit(object sender, WarriorEventArgs e)
        {
            _warrior = e.Warrior;
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
        }

        /// <summary>
        /// Outside TestDots death is checked only on defense.
        /// </summary>
        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            if (GameplaySettings.TestDots.Get())
            {
                CheckSelectedWarrior(e);
            }
        }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            CheckSelectedWarrior(e);
        }

        /// <summary>
        /// Hides the marker on death and remembers it; in TestDots a warrior alive again after
        /// death is shown again.
        /// </summary>
        private void CheckSelectedWarrior(WarriorEventArgs e)
        {
            if (!e.Warrior.IsAlive)
            {
                _wasDead = true;

                Hide();
            }
            else if (GameplaySettings.TestDots.Get() && e.Warrior.IsAlive && _wasDead)
            {
                _wasDead = false;

                Show();
            }

            BattleInfo battleInfo = e.Flow.BattleInfo();
            // Defenders of the battle's current wave, used to pick a new target.
            IWarriorModel[] enemies = battleInfo.GetDefendersInWave(battleInfo.Wave);

            if (enemies == null)
            {
                return;
            }

            // Continues only when the warrior that died is the selected one.
            if (_selectedWarriorId != e.Warrior.InitialStats.ID || e.Warrior.IsAlive)
            {
                return;
            }

            // Picks the first living enemy in wave order and raises the selection, which each view
            // handles; if none is alive, the selection stays on the dead warrior.
            for (int i = 0; i < enemies.Length; i++)
            {
                var enemy = enemies[i];
                if (enemy != null && enemy.IsAlive)
                {
                    GameMaster.Events.Rise(GameEventType.BattleEnemySelected, enemy.InitialStats.ID);
                    return;
                }
            }
        }
    }
}
