/*
 * Shows the bonuses a warrior has gained during a battle as a row of slots, and reports back when
 * each bonus animation is done. The panel turns on when the battle starts and off when it ends.
 * Disabling it cancels any delayed jobs it still has pending. At init, each starting bonus is
 * animated into a slot. A Bonus-type attack first opens a choice popup, and the player's pick is
 * raised through OnAttackHit. The hit that follows plays a sound and animates the chosen bonus,
 * and a delayed job then raises OnAttackFinished. Melee, Spell and Wait attacks and defenses
 * refresh the slots and remove any bonus that has run out.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Questland
{
    /// <summary>
    /// Acts as both a listener, through the Handle methods, and an action view, through its events.
    /// The events carry the same WarriorEventArgs back to whoever subscribed.
    /// </summary>
    public class
    QLBattleGuiBonusesBehaviour : QLBattleGuiBehaviour,
    IWarriorListenerView, IWarriorActionView
    {
        [SerializeField]
        private BattleBonusSlotBehaviour _slotTemplate;

        [SerializeField]
        private Transform _visibleSlots;

        [SerializeField]
        private QLBattleBonusChoiceBehaviour _bonusChoice;

        [SerializeField]
        private float _bossPopupShowDelay = 0.1f;

        [SerializeField]
        private BonusInfo[] _icons;

        [SerializeField]
        private AudioSource _bonusChosenSound;

        [SerializeField]
        private float _bossShowDelay = 0.5f;

        [SerializeField]
        private float _bossUpdateDelay = 0.5f;

        #region IWarriorActionView
        /// <summary>
        /// The events start with empty handlers, so they can be invoked safely before anyone
        /// subscribes. Clear puts these empty handlers back.
        /// </summary>
        public event EventHandler<WarriorEventArgs> OnAttackHit = (sender, args) => { };
        public event EventHandler<WarriorEventArgs> OnAttackFinished = (sender, args) => { };
        public event EventHandler<WarriorEventArgs> OnDefenseFinished = (sender, args) => { };
        #endregion IWarriorActionView

        /// <summary>
        /// Holds at most one slot per effect type, because AnimateBonus reuses a slot whose Bonus
        /// matches. List order is the order slots were created, while the screen order is the
        /// reverse, since each new slot is moved to the front.
        /// </summary>
        private readonly List<BattleBonusSlotBehaviour>
        _slots = new List<BattleBonusSlotBehaviour>();

        /// <summary>
        /// Holds the args of the most recent Bonus hit, which OnAttackFinished passes on.
        /// Animations started from HandleInit reuse whatever value is stored here, which is null
        /// before the first Bonus hit.
        /// </summary>
        private WarriorEventArgs
        _args;

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[]
            {
                GameEventType.BattleStarted,
                GameEventType.BattleEnded,
            });
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleStarted:
                    gameObject.ChangeActive(true);
                    break;
                case GameEventType.BattleEnded:
                    gameObject.ChangeActive(false);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        protected override void OnDisable()
        {
            // Removes every delayed job created with this object as its creator, meaning the
            // choice popup and the after-animation jobs. Any animation still pending at that
            // moment never raises OnAttackFinished.
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            base.OnDisable();
        }

        private void Start()
        {
            // Starts loading every icon early, so GetIcon has a sprite by the time slots are
            // shown.
            for (int i = 0; i < _icons.Length; i++)
                _icons[i].Preload();
        }

        public void Clear()
        {
            // Replaces the events with fresh empty handlers, which drops every subscriber at once.
            OnAttackHit = (sender, args) => { };
            OnAttackFinished = (sender, args) => { };
            OnDefenseFinished = (sender, args) => { };
        }

        public void HandleInit(object sender, WarriorEventArgs e)
        {
            IWarriorModel
            warrior = e.Warrior;
            if (warrior == null)
                return;

            List<IPassiveEffectModel>
            bonuses = warrior.InitialStats.Bonuses;
            if (bonuses == null)
                return;
            // Each starting bonus schedules its own job, so OnAttackFinished fires once per bonus
            // here.
            for (int i = 0; i < bonuses.Count; i++)
                AnimateBonus(bonuses[i]);
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Attack == null)
            {
                Log.Message(MessageType.Warning, "handling null attack");
                return;
            }
            // Only Bonus attacks open the choice popup. All other attack types are ignored.
            if (e.Attack.Type != AttackType.Bonus)
                return;

            // The popup waits _bossPopupShowDelay seconds on a time-scaled job, so a time scale of
            // zero holds it back. Because the job is created with this as creator, OnDisable can
            // cancel it.
            Job
            show = Job.CreateDelayedSec(_bossPopupShowDelay, () =>
            {
                // The player's choice is not handled here. Selecting a bonus only raises
                // OnAttackHit with the original args.
                _bonusChoice.Show(new QLBattleBonusChoiceBehaviour.Config
                {
                    Attack = e.Attack,
                    Warrior = e.Warrior,
                    OnSelect = () => { OnAttackHit?.Invoke(this, e); },
                    BonusIcons = GetAttackBonusInfos(e.Attack)
                });
            }, this);
            show.Type = Job.ExecuteType.TimeScaledUpdate;
            GameMaster.Jobs.AddJob(show);
        }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Attack == null || e.Warrior == null)
            {
                Log.Message(MessageType.Warning, "handling null attack");
                return;
            }
            // This runs before the Bonus check, but UpdateVisibleBonuses returns at once for a
            // Bonus attack. So for a Bonus attack it changes nothing, and slots are refreshed only
            // for the other types.
            UpdateVisibleBonuses(e.Attack);
            if (e.Attack.Type != AttackType.Bonus)
                return;

            Audio.PlaySound(_bonusChosenSound);

            // Stores the args so the OnAttackFinished raised after this animation reports this
            // hit.
            _args = e;
            AnimateBonus(e.Attack.GetSelectedBonus());
        }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Attack == null || e.Warrior == null)
            {
                Log.Message(MessageType.Warning, "handling null attack");
                return;
            }
            UpdateVisibleBonuses(e.Attack);
        }

        /// <summary>
        /// Every path through AnimateBonus ends here, so each call to AnimateBonus raises
        /// OnAttackFinished exactly once. A negative delay is clamped to 0. The onExecute action
        /// runs before the event is raised.
        /// </summary>
        private void AfterBonusAnimation(float delay = 0.0f, Action onExecute = null)
        {
            Job
            update = Job.CreateDelayedSec(Mathf.Max(0.0f, delay), () =>
            {
                onExecute?.Invoke();
                OnAttackFinished?.Invoke(this, _args);
            }, this);
            update.Type = Job.ExecuteType.TimeScaledUpdate;
            GameMaster.Jobs.AddJob(update);
        }

        private void AnimateBonus(IPassiveEffectModel bonus)
        {
            // A null bonus still schedules the finished event, without delay, so a listener
            // waiting for it is not left hanging.
            if (bonus == null)
            {
                Log.Message(MessageType.Debug, "cannot animte, null bonus");
                AfterBonusAnimation();
                return;
            }

            for (int i = 0; i < _slots.Count; i++)
            {
                BattleBonusSlotBehaviour
                slot = _slots[i];
                // Slots are matched by effect type. If a second bonus arrives with an effect that
                // is already shown, its slot is updated after _bossUpdateDelay instead of a
                // duplicate being added.
                if (slot.Bonus == bonus.Stats.Effect)
                {
                    AfterBonusAnimation(_bossUpdateDelay, () =>
                    {
                        slot.UpdateBonus(bonus);
                    });
                    return;
                }
            }

            BattleBonusSlotBehaviour
            bonusSlot = Instantiate(_slotTemplate, _visibleSlots, false);
            if (bonusSlot == null)
            {
                AfterBonusAnimation();
                return;
            }

            // Moving the new slot to first sibling puts the newest bonus first in the layout.
            bonusSlot.transform.SetAsFirstSibling();
            _slots.Add(bonusSlot);

            AfterBonusAnimation(_bossShowDelay,
            delegate
            {
                // ShowBonus is deferred by _bossShowDelay. The info it receives is null when no
                // icon entry matches the effect type.
                bonusSlot.ShowBonus(bonus, GetBonusInfo(bonus.Stats.Effect));
            });
        }

        /// <summary>
        /// Returns the first entry whose Type matches, or null with a warning if none does.
        /// </summary>
        private BonusInfo GetBonusInfo(PassiveEffectType type)
        {
            for (int i = 0; i < _icons.Length; i++)
            {
                BonusInfo bonusInfo = _icons[i];
                if (bonusInfo.Type == type)
                    return bonusInfo;
            }
            Log.Message(MessageType.Warning, "missing bonus icon bundle: ", type);
            return null;
        }

        /// <summary>
        /// Maps each effect type among the attack's bonuses to its icon info. Types with no icon
        /// entry are left out, and a repeated type simply overwrites its entry with the same info.
        /// A null attack returns null instead of an empty map.
        /// </summary>
        private Dictionary<PassiveEffectType, BonusInfo> GetAttackBonusInfos(IAttackModel attack)
        {
            if (attack == null)
                return null;

            Dictionary<PassiveEffectType, BonusInfo>
            infos = new Dictionary<PassiveEffectType, BonusInfo>();
            foreach(IPassiveEffectModel bonus in attack.Bonuses)
            {
                PassiveEffectType
                type = bonus.Stats.Effect;
                BonusInfo
                bonusInfo = GetBonusInfo(type);
                if (bonusInfo != null)
                    infos[type] = bonusInfo;
            }
            return infos;
        }

        private void UpdateVisibleBonuses(IAttackModel attack)
        {
            // Because && binds tighter than ||, this returns when the attack is null or its type
            // is none of Melee, Spell or Wait.
            if (attack == null ||
                attack.Type != AttackType.Melee &&
                attack.Type != AttackType.Spell &&
                attack.Type != AttackType.Wait)
            {
                return;
            }

            // Walks backwards so RemoveAt does not skip anything. For example, with 3 slots,
            // removing index 2 leaves indices 0 and 1 still to visit.
            for (int i = _slots.Count - 1; i >= 0; i--)
            {
                BattleBonusSlotBehaviour
                slot = _slots[i];
                // A slot whose UpdateData returns false is destroyed and dropped from the list.
                if (!slot.UpdateData())
                {
                    Log.Message(MessageType.Debug, "deactivating bonus: ", slot.Bonus);
                    Object.Destroy(slot.gameObject);
                    _slots.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Icon settings for one effect type, set in the inspector. GetBonusInfo looks them up by
        /// Type.
        /// </summary>
        [Serializable]
        public class
        BonusInfo
        {
            public PassiveEffectType
            Type;
            public string
            IconAsset;
            public Color
            Shadow;

            /// <summary>
            /// Not saved with the asset. It is filled at runtime by the load callback in Preload.
            /// </summary>
            [NonSerialized]
            [HideInInspector]
            public GameObject
            IconTemplate;
            private Sprite
            _iconSprite;

            public void
            Preload()
            {
                Log.Message(MessageType.Debug, "preloading bonus icon: " + Type);
                ResourceLoader.LoadFromMixedGraphics(
                IconAsset, IconAsset,
                delegate(GameObject template)
                {
                    IconTemplate = template;
                    if (IconTemplate == null)
                        return;

                    SpriteRenderer sprite = IconTemplate.GetComponent<SpriteRenderer>();
                    _iconSprite = sprite != null ? sprite.sprite : null;
                }, false, false);
            }

            public Sprite
            GetIcon()
            {
                return _iconSprite;
            }
        }
    }
}
