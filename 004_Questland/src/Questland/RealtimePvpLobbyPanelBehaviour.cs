/*
 * Drives the realtime PvP matchmaking lobby from the rt_pvp data node. Enabling the panel first
 * cancels any pending search, then shows a status based on the awaits value. Join and cancel each
 * disable the buttons and send a request whose response leads back to UpdateStatus. While waiting
 * for an opponent, a one-second delayed status request keeps the loop going. A positive battle_id
 * stops polling and either opens the arena battle screen or asks for status again until battle
 * info exists.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
	public class RealtimePvpLobbyPanelBehaviour : GenericPanel
	{
		[SerializeField] private TextMeshProUGUI _status;
		[SerializeField] private QLButtonLoader _buttonJoin;
		[SerializeField] private QLButtonLoader _buttonCancel;
		private uint _scheduleJob;
		private DataEntity.InterEntity _rtPvp;
		private DataEntity.InterEntity _awaits;

		private void UpdateStatus()
		{
			// 0 enables join, and 1 enables cancel and schedules the next poll; any other value
			// only changes the text.
			switch (_awaits.Value<int>())
			{
				case 0:
					_status.text = "tap search, to find opponent";
					_buttonJoin.IsEnabled = true;
					break;
				case 1:
					_status.text = "waiting for opponent...";
					_buttonCancel.IsEnabled = true;
					ScheduleUpdate();
					break;
				default:
					_status.text = "...";
					break;
			}

			// Checked after the switch, so a battle ID overrides the awaits text and its button
			// state.
			int battleID = _rtPvp.Value<int>("battle_id");
			if (battleID > 0)
			{
				_status.text = "joining battle";
				DeactivateButtons();
				StartBattle();
			}
		}

		private void StartBattle()
		{
			DeactivateButtons();
			GameMaster.Jobs.RemoveDelayedJob(ref _scheduleJob);

			if (GameMaster.World.CurrentBattleInfo != null)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ArenaBattle);
			}
			else
			{
				// With no battle info yet, this asks for status again, which returns here through
				// UpdateStatus.
				GetPvpStatus();
			}
		}

		private void DeactivateButtons()
		{
			_buttonCancel.IsEnabled = false;
			_buttonJoin.IsEnabled = false;
		}

		private void ScheduleUpdate()
		{
			// Removing the old job first keeps at most one pending poll.
			GameMaster.Jobs.RemoveDelayedJob(ref _scheduleJob);
			_scheduleJob = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1d, GetPvpStatus, this));
		}


		protected override void CustomOnEnable()  {
			base.CustomOnEnable();
			
			_rtPvp = new DataEntity.InterEntity(false, "data", "rt_pvp");
			_awaits = new DataEntity.InterEntity(_rtPvp, false, "awaits");
			// Cancels on every enable. Because the rt_pvp node is removed first, the UpdateStatus
			// call right after reads the cleared node rather than old values.
			ActionCancel();//ignore all
			UpdateStatus();
		}

		protected override void CustomOnDisable()
		{
			GameMaster.Jobs.RemoveDelayedJob(ref _scheduleJob);
			base.CustomOnDisable();
		}


		public void ActionJoin()
		{
			DeactivateButtons();
			GameMaster.Network.SendRequest(new RealtimePvpJoinRequest(), request =>
			{
				string joinResult = _rtPvp.Value<string>(true, "join_result");
				AlertManager.Instance.ShowUntranslatedAlert(joinResult);
				UpdateStatus();
			});	
		}

		public void ActionCancel()
		{
			DeactivateButtons();
			_rtPvp.Remove();
			GameMaster.Network.SendRequest(new RealtimePvpCancelRequest(), request => { GetPvpStatus(); });
		}

		private void GetPvpStatus()
		{
			GameMaster.Network.SendRequest(new RealtimePvpStatusRequest(), request => { UpdateStatus(); });
		}
	}
}
