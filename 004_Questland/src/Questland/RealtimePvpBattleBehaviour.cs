/*
 * Runs the realtime PvP battle screen on top of the arena battle behaviour. While enabled, it
 * polls battle status about once a second, sending a status request only while the battle is
 * started, unfinished and not exiting. After each poll it shows the opponent-turn marker whenever
 * the team read from the rt_pvp battle data differs from the player's team. New attack events are
 * handed to the battle flow. Finishing the battle stops polling, plays a win or lose sound and,
 * one second later, opens the matching arena results screen.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
	public class RealtimePvpBattleBehaviour : QLArenaBattleBehaviour
	{
		[SerializeField] private GameObject _opponentTurn;
		private DataEntity.InterEntity _currentTeam;
		private uint _statusJob;


		protected override void CustomAwake()
		{
			base.CustomAwake();
			ListenToEvents(GameEventType.NewRealtimePvpAttacks);
		}

		protected override void CustomOnEnable()
		{
			base.CustomOnEnable();
			// IsMyTurn compares this value with the player's MyTeamID.
			_currentTeam = new DataEntity.InterEntity(false, "data", "rt_pvp", "server_data", "battle_sim", "team");
			CheckBattleStatus();
		}

		protected override void CustomOnDisable()
		{
			// The lobby panel opens the battle screen directly only while this shared battle info
			// is non-null.
			GameMaster.World.CurrentBattleInfo = null;
			base.CustomOnDisable();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.NewRealtimePvpAttacks:
					Flow.PerformAttackIfAny();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected override List<string> GetGenericUIAssets() {
			List<string> list = base.GetGenericUIAssets();
			list.Add("UUIBattleGUI_RealtimePvpCancel");
			return list;
		}

		protected override void OnBattleExpired()
		{
			GameMaster.Switcher.ShowPvpLobby();
		}


		protected override void HandleBattleFinished(BattleResultType result)
		{
			// Guards against a second call. The first call cancels the pending status poll, so no
			// further request follows the result.
			if (BattleFinished)
			{
				GLog.Warning($"HandleBattleFinished is called two times returning");
				return;
			}

			GameMaster.Jobs.RemoveDelayedJob(ref _statusJob);
			BattleFinished = true;
			Timer.RemoveTimer(TimerType.BattleFight);
			GameMaster.Events.Rise(GameEventType.BattleEnded);

			string winLoseAudio = result == BattleResultType.Win ? "arena_fight_won" : "arena_fight_lost";
			Audio.PlaySound(winLoseAudio);
			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1d, () =>
			{
				SceneSwitcher.GameplayScreen toScreen = result == BattleResultType.Win ? SceneSwitcher.GameplayScreen.ArenaBattleResultsWin : SceneSwitcher.GameplayScreen.ArenaBattleResultsLose;
				GameMaster.Switcher.ShowScreen(toScreen);
			}, this));
		}

		private void CheckBattleStatus()
		{
			// Ends the polling chain once the behaviour is destroyed, since the delayed job may
			// still fire after that.
			if (this == null || Tornelia.Stone.Extensions.UnityObjectExtensions.Destroyed(this))
			{
				return;
			}
			
			CheckTurnStatus();
			
			if (BattleStarted && !BattleFinished && !IsExiting)
			{
				// The next poll is scheduled only when the response arrives, so this chain has at
				// most one request in flight.
				GameMaster.Network.SendRequest(new RealtimePvpStatusRequest(), request =>
				{
					_statusJob = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1d, CheckBattleStatus, this));
					CheckTurnStatus();
				});
			}
			else
			{
				// Outside an active battle, the loop keeps ticking and updating the turn marker
				// without sending requests.
				_statusJob = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1d, CheckBattleStatus, this));
			}
		}

		private void CheckTurnStatus()
		{
			_opponentTurn.ChangeActive(!IsMyTurn());
		}

		protected override bool IsMyTurn()
		{
			return _currentTeam.Value<int>() == Flow.BattleInfo().Config.MyTeamID;
		}
	}
}
