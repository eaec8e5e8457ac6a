/*
 * Displays the battle's turn counter as "turns/limit" and opens an info popup about hits per wave
 * when it is tapped. Start reads the turn limit from the current battle and writes the initial 0.
 * After that, HandleAttackPerforming updates the count from each attack's turn. A BattleEnded
 * event disables the info button.
 */
using Tornelia.Questland;
using Tornelia.Questland.MVC;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBattleGuiTurnsBehaviour : ExtendedMonoBehaviour, IAttackView, IView
    {
        [SerializeField]
        private TextMeshProUGUI _waveHits;

        [SerializeField]
        private Button _infoButton;

        /// <summary>
        /// Example: turn 3 of a 10-turn limit renders as "3/10".
        /// </summary>
        private const string TURNS_FORMAT = "{0}/{1}";

        private int _maxTurns;

        /// <summary>
        /// Set while the info popup is open, so repeated taps cannot stack popups.
        /// </summary>
        private bool _isPopupOpened;

        /// <summary>
        /// Starts at -1, so the first UpdateTurns(0) always differs from it and writes the text.
        /// </summary>
        private int _turns = -1;

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[1]
            {
                GameEventType.BattleEnded
            });
            base.Awake();
        }

        private void Start()
        {
            Tornelia.Questland.Battle.BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
            // Without battle info the limit is 0, which displays as "0/0".
            _maxTurns = ((battleInfo != null) ? battleInfo.Config.TurnsLimit : 0);
            UpdateTurns(0);
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleEnded:
                    _infoButton.interactable = false;
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void UpdateTurns(int turns)
        {
            // The label is only formatted when the turn actually changes.
            if (_turns != turns)
            {
                _turns = turns;
                _waveHits.text = string.Format(TURNS_FORMAT, _turns, _maxTurns);
            }
        }

        public void OnWaveHitsTap()
        {
            // Taps are ignored while any tutorial is running or while a popup is already showing.
            if (QLTutorialManager.Instance.IsAnyTutorialActive() || _isPopupOpened)
            {
                return;
            }
            QLInfoPopup.InfoPopupSetup setup = new QLInfoPopup.InfoPopupSetup
            {
                AlertInfo = new AlertInfo
                {
                    Title = Lexicon.Get(LexiconTags.T_BATTLE_HITS_PER_WAVE),
                    Message = Lexicon.Get(LexiconTags.I_BATTLE_HITS_PER_WAVE_MESSAGE),
                    Buttons = new string[1]
                    {
                        Lexicon.Get(LexiconTags.B_OK)
                    },
                    ButtonColors = new PaletteColors[1]
                }
            };
            _isPopupOpened = true;
            // The flag is cleared in the delegate passed to ShowPopup, which allows the next tap
            // to open the popup again.
            PopupManager.Instance.ShowPopup(PopupType.Info, setup, null, delegate
            {
                _isPopupOpened = false;
            });
        }

        public void Clear()
        {
        }

        public void HandleAttackPerforming(object sender, AttackEventArgs e)
        {
            // Null event arguments or a missing attack leave the counter unchanged.
            if (e != null && e.Attack != null)
            {
                UpdateTurns(e.Attack.Turn);
            }
        }

        public void HandleAttackHit(object sender, AttackEventArgs e)
        {
        }
    }
}
