/*
 * Plays the battle banner animations. A wave encounter fires the fight trigger and a sound, and
 * moving to the next enemy fires the win trigger. When the battle ends, this component's tweens
 * are removed and its object is deactivated. UpdateLocalization fills both banner labels from
 * localized text tags, but only when both labels are assigned.
 */
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;

namespace Questland
{
    public class QLBattleGuiFightInfoBehaviour : QLBattleGuiBehaviour
    {
        [SerializeField] Animator _fightAnimator;
        [SerializeField] Animator _winAnimator;
        [SerializeField] TextMeshProUGUI _youWinLabel;
        [SerializeField] TextMeshProUGUI _fightLabel;

        const string FIGHT_TRIGGER = "show";
        const string WIN_TRIGGER = "win";

        protected override void Awake()
        {
            ListenToEvents
            (
                GameEventType.BattleMoveToNextEnemy,
                GameEventType.BattleEnded,
                GameEventType.WarriorsWaveEncountered,
                GameEventType.LocalizationChanged
            );

            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            if (_youWinLabel != null && _fightLabel != null)
            {
                _youWinLabel.text = Lexicon.GetByTextTag("I_BATTLE_YOU_WIN");
                _fightLabel.text = Lexicon.GetByTextTag("I_BATTLE_FIGHT");
            }
            base.UpdateLocalization();
        }

        protected override void OnDisable()
        {
            // Removes the tweens and delayed jobs registered with this component as creator, so
            // none of them run against a disabled object.
            if (enabled)
            {
                TweensManager.RemoveAllAnimationsByCreator(this);
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            }
            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.WarriorsWaveEncountered:
                    _fightAnimator.SetTrigger(FIGHT_TRIGGER);
                    // Fired together with the fight trigger, so the sound matches the banner.
                    Audio.PlaySound("battle_text_fight", 0.33f, false, false, false, 0f);
                    break;

                case GameEventType.BattleEnded:
                    // Removes this creator's tweens before deactivating, so no tween keeps driving
                    // the hidden banner.
                    TweensManager.RemoveAllAnimationsByCreator(this);
                    gameObject.Deactivate();
                    break;

                case GameEventType.BattleMoveToNextEnemy:
                    _winAnimator.SetTrigger(WIN_TRIGGER);
                    break;
            }

            base.OnGameEvent(gameEvent);
        }
    }
}
