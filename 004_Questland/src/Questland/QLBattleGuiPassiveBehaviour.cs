/*
 * Shows a row of passive effect icons for one warrior, each with its remaining turn count. Icons
 * are created on demand from a template and are found again by passive ID or by effect type,
 * depending on the TestDots setting. They are kept in a list that only grows. Activation shows an
 * icon when the warrior reports a positive duration. Deactivation hides it once the duration is
 * zero or below, then recomputes the horizontal layout. Every warrior event refreshes the numbers
 * on all listed icons from the warrior's current durations.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLBattleGuiPassiveBehaviour : MonoBehaviour, IWarriorListenerView, IPassiveEffectView
	{
		[SerializeField]
		private GameObject _template;

		/// <summary>
		/// Durations at or above this count as persistent and show no number.
		/// </summary>
		private const int MIN_PERSISTENT_TURNS_COUNT = 1000;

		private PassiveEventArgs _args;

		private HorizontalLayoutGroup _passivesLayout;

		/// <summary>
		/// Icons are never removed from this list, so a hidden icon is found and shown again when
		/// its passive reactivates.
		/// </summary>
		private readonly List<QLPassiveIconBehaviour> _activeIcons = new List<QLPassiveIconBehaviour>();

		private void Awake()
		{
			_passivesLayout = GetComponent<HorizontalLayoutGroup>();
		}

		private void OnDisable()
		{
			// Cancels tweens and delayed jobs registered with this object as creator.
			TweensManager.RemoveAllAnimationsByCreator(this);
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
		}

		public void HandleInit(object sender, WarriorEventArgs e)
		{
			UpdateIcons(e.Warrior);
		}

		public void HandleAttack(object sender, WarriorEventArgs e)
		{
			UpdateIcons(e.Warrior);
		}

		public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
		{
			UpdateIcons(e.Warrior);
		}

		public void HandleDefense(object sender, WarriorEventArgs e)
		{
			UpdateIcons(e.Warrior);
		}

		public void Clear()
		{
		}

		public void HandlePassiveActivated(object sender, PassiveEventArgs args)
		{
			_args = args;
			PassiveEffect.InitialStats stats = _args.Passive.Stats;
			// With TestDots on, durations are looked up per passive ID; otherwise they are looked
			// up per effect type, so passives sharing a type share one icon.
			int duration = (GameplaySettings.TestDots.Get() ? args.Warrior.GetPassiveDuration(stats.ID) : args.Warrior.GetPassiveDuration(stats.Effect));
			if (duration > 0)
			{
				QLPassiveIconBehaviour icon = GetIcon(stats.Effect, stats.ID, stats.Buff);
				if (!(icon == null))
				{
					icon.Show();
					UpdateIcons(_args.Warrior);
				}
			}
		}

		public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
		{
			_args = args;
			PassiveEffect.InitialStats stats = _args.Passive.Stats;
			// The icon hides only when no duration remains for that key. With type keys, another
			// live passive of the same type keeps it visible.
			if ((GameplaySettings.TestDots.Get() ? args.Warrior.GetPassiveDuration(stats.ID) : args.Warrior.GetPassiveDuration(stats.Effect)) <= 0)
			{
				QLPassiveIconBehaviour icon = GetIcon(stats.Effect, stats.ID, stats.Buff);
				if (!(icon == null))
				{
					// FixLayout is passed as the hide callback, so the row is recomputed when Hide
					// calls it back.
					icon.Hide(FixLayout);
				}
			}
		}

		private void FixLayout()
		{
			if (!(_passivesLayout == null))
			{
				_passivesLayout.CalculateLayoutInputHorizontal();
				_passivesLayout.SetLayoutHorizontal();
			}
		}

		private QLPassiveIconBehaviour GetIcon(PassiveEffectType type, int passiveID, Tornelia.Questland.Battle2.BattleSimulator.BuffEffect effectName)
		{
			// The search key follows TestDots, in the same way as the duration lookups, so icons
			// match the keys their durations are read with.
			for (int i = 0; i < _activeIcons.Count; i++)
			{
				if (GameplaySettings.TestDots.Get())
				{
					if (_activeIcons[i].PassiveID == passiveID)
					{
						return _activeIcons[i];
					}
				}
				else if (_activeIcons[i].Effect == type)
				{
					return _activeIcons[i];
				}
			}
			if (_template == null)
			{
				// The warning is logged only while this object still exists.
				if (this != null && !this.Destroyed())
				{
					Log.Message(MessageType.Warning, "cannot instantiate passive icon, null _template");
				}
				return null;
			}
			GameObject iconObject = Object.Instantiate(_template, base.transform);
			if (iconObject == null)
			{
				Log.Message(MessageType.Warning, "cannot instantiate passive icon: " + type);
				return null;
			}
			QLPassiveIconBehaviour icon = iconObject.GetComponent<QLPassiveIconBehaviour>();
			if (icon == null)
			{
				Log.Message(MessageType.Warning, "missing script in passive icon");
				Object.Destroy(iconObject);
				return null;
			}
			_activeIcons.Add(icon);
			icon.Setup(type, passiveID, effectName);
			return icon;
		}

		private void UpdateIcons(IWarriorModel warrior)
		{
			for (int i = 0; i < _activeIcons.Count; i++)
			{
				QLPassiveIconBehaviour icon = _activeIcons[i];
				int duration = (GameplaySettings.TestDots.Get() ? warrior.GetPassiveDuration(icon.PassiveID) : warrior.GetPassiveDuration(icon.Effect));
				// Example: a duration of 3 shows "3". Durations of 0 or below, or of 1000 and
				// above, show empty text.
				icon.UpdateTurns((duration >= MIN_PERSISTENT_TURNS_COUNT || duration <= 0) ? string.Empty : duration.ToString());
			}
		}
	}
}
