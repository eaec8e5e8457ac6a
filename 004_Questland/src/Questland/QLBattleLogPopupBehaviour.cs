/*
 * Builds the basic battle log by re-running the current battle offline when the popup is shown.
 * Each attack hit from the replay goes through AttackListener to BattleLogLogic, which places its
 * entries under the layout group. Passive events are not logged; PassiveListener only raises
 * OnEffectFinished with the same args. Global battle logging is turned off for the replay and
 * restored afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland;
using System;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;

namespace Questland
{
	public class QLBattleLogPopupBehaviour : GenericPopupBehaviour
	{
		[SerializeField] private LayoutGroup _logsGroup;
		[SerializeField] private GameObject _slotTemplate;

		[SerializeField] private GameObject _roundTemplate;

		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private Transform _parentForCulledObjects;

		private BattleLogLogic _logLogic;

		public override TweenBase Show(object parameter)
		{
			Setup();
			return base.Show(parameter);
		}

		private void Setup()
		{
			var battleInfo = GameMaster.World.CurrentBattleInfo;
			if (battleInfo == null)
			{
				Log.Message(MessageType.Warning, "Last battle info is null");
				return;
			}

			bool logEnabled = BattleFlow.LogEnabled;
			BattleFlow.LogEnabled = false;

			// The battle info is reset before a new flow is built on it for the replay.
			battleInfo.Reset();
			var battleFlow = new BattleFlow(battleInfo);

			var attackListener = new AttackListener(battleInfo, (innerBattleInfo, attack) => ShowLog(innerBattleInfo, attack));
			var actionController = new AttackListenerController(battleFlow, attackListener);

			var passiveListener = new PassiveListener();
			var passivesController = new PassiveNotificationController(battleFlow, passiveListener);

			// The log logic must be created before Replay, since ShowLog forwards every hit to
			// _logLogic.
			_logLogic = new BattleLogLogic(battleInfo, _roundTemplate, _slotTemplate, _logsGroup.transform);

			battleFlow.Replay();
			// After Replay returns, both controllers are cleared so the replay flow stops feeding
			// these listeners.
			actionController.Clear();
			passivesController.Clear();

			BattleFlow.LogEnabled = logEnabled;
		}

		private class AttackListener : IAttackView
		{
			private readonly BattleInfo _battleInfo;
			private readonly Action<BattleInfo, IAttackModel> _attackDelegate;

			public AttackListener(BattleInfo battleInfo, Action<BattleInfo, IAttackModel> attackDelegate)
			{
				_battleInfo = battleInfo;
				_attackDelegate = attackDelegate;
			}

			public void Clear()
			{
			}

			public void HandleAttackPerforming(object sender, AttackEventArgs e)
			{
			}

			public void HandleAttackHit(object sender, AttackEventArgs e)
			{
				if (e == null || _attackDelegate == null)
				{
					return;
				}

				_attackDelegate(_battleInfo, e.Attack);
			}
		}

		private class PassiveListener : IPassivesNotificationView
		{
			public PassiveListener()
			{
			}

			public void Clear()
			{
				// Unlike the detailed log's listener, Clear sets the event to null, which removes
				// all subscribers.
				OnEffectFinished = null;
			}

			public event EventHandler<PassiveEventArgs> OnEffectFinished;
			/// <summary>
			/// Activation and deactivation are handled alike: each only passes the args on to
			/// OnEffectFinished.
			/// </summary>
			public void HandlePassiveActivated(object sender, PassiveEventArgs args)
			{
				if (OnEffectFinished != null)
				{
					OnEffectFinished(this, args);
				}
			}

			public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
			{
				if (OnEffectFinished != null)
				{
					OnEffectFinished(this, args);
				}
			}
		}

		private void ShowLog(BattleInfo battleInfo, IAttackModel attack)
		{
			_logLogic.ShowLog(battleInfo, attack);
		}

		public void OnClickHide()
		{
			PopupManager.Instance.HidePopup(PopupType);
		}
	}
}
