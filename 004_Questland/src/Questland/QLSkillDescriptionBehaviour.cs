/*
 * Shows the name, description, action point cost and cooldown of the attack picked in the GUI. It
 * listens for GUI_AttackSelected events and passes the event's spell to UpdateDescription, where
 * null means the basic attack. Enabling the object resets the view to the basic attack. HandleInit
 * stores the warrior whose attack stat fills the basic attack text; the other listener callbacks
 * do nothing.
 */
using UnityEngine;
using TMPro;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLSkillDescriptionBehaviour : ExtendedMonoBehaviour, IWarriorListenerView
	{
		[SerializeField]
		private TextMeshProUGUI _attackName = default(TextMeshProUGUI);

		[SerializeField]
		private TextMeshProUGUI _attackDescription = default(TextMeshProUGUI);

        [SerializeField]
        private TextMeshProUGUI _skillAPCostValue = default(TextMeshProUGUI);

        [SerializeField]
        private TextMeshProUGUI _skillCooldownValue = default(TextMeshProUGUI);

        [SerializeField]
        private GameObject[] _skillAPObjects = default(GameObject[]);

        [SerializeField]
        private GameObject[] _skillCooldownObjects = default(GameObject[]);

        private IWarriorModel _warrior;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.GUI_AttackSelected);
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            UpdateDescription(null);
        }

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch(gameEvent.Type)
			{
				case GameEventType.GUI_AttackSelected:
                    var param = gameEvent.Parameter as GUIAttackSelectedEventParam;
                    // If the parameter is missing or of another type, the spell is null and the
                    // basic attack is shown.
                    UpdateDescription(param?.Spell);
					break;
			}

			base.OnGameEvent(gameEvent);
		}

        private void UpdateDescription(ISpellModel spell)
        {
            // Skips the update when the component or its object has already been destroyed.
            if (this == null ||
                this.gameObject.Destroyed())
            {
                return;
            }

            //skill AP
			for (int count = 0, length = _skillAPObjects.Length; count < length; ++count)
			{
				GameObject obj = _skillAPObjects[count];
				if (obj == null ||
                    obj.Destroyed())
				{
					continue;
				}

				// AP and cooldown indicators are shown only for a real spell and hidden for the
				// basic attack.
				obj.gameObject.ChangeActive(spell != null);
			}

			//skill cooldown
			for (int count = 0, length = _skillCooldownObjects.Length; count < length; ++count)
			{
				GameObject obj = _skillCooldownObjects[count];
				if (obj == null ||
					obj.Destroyed())
				{
					continue;
				}

				obj.gameObject.ChangeActive(spell != null);
			}

            _skillAPCostValue.gameObject.ChangeActive(spell != null);
            _skillCooldownValue.gameObject.ChangeActive(spell != null);

            // basic attack
            if (spell == null)
            {
                _attackName.text = Lexicon.GetByTextTag("T_BASIC_ATTACK");
                // Shows "0" until HandleInit has supplied a warrior.
                _attackDescription.text = Lexicon.GetByTextTag("I_BASIC_ATTACK_INFO", _warrior != null ? StringFormatter.StatNumber(_warrior.InitialStats.Attack, false) : "0", 1);
            }
            //if no click, don't reset to default text again
            else if (spell.Stats == null)
            {
                // The toggles above have already turned the AP and cooldown objects on, but the
                // texts keep their previous values.
                return;
            }
            //spell
            else
            {
                string name = spell.Stats.Name;
                string descrption = spell.Stats.Description;

                _attackName.text = string.IsNullOrEmpty(name) ? 
					string.Empty : name;
				_attackDescription.text = string.IsNullOrEmpty(descrption) ? 
					string.Empty : descrption;

                // AP cost and cooldown are written only for spells; for the basic attack their
                // objects are just hidden.
                _skillAPCostValue.text = spell.Stats.ActionPointsRequired.ToString();
                _skillCooldownValue.text = spell.Stats.CooldownRequired.ToString();
            }
		}

        #region IWarriorListenerView implementation

        public void Clear()
		{
        }

		/// <summary>
		/// A null argument keeps the previously stored warrior.
		/// </summary>
		public void HandleInit(object sender, WarriorEventArgs e)
		{
            if (e != null)
            {
                _warrior = e.Warrior;
            }
		}

		public void HandleAttack(object sender, WarriorEventArgs e)
		{
		}

		public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
		{
		}

		public void HandleDefense(object sender, WarriorEventArgs e)
		{
		}

        #endregion
    }
}
