/*
 * Runs an arena PvP battle on top of the shared battle behaviour. It creates the battle flow,
 * fetches the first defender's hero profile and body asynchronously, and only then starts the
 * battle. When the presentation screen's animation ends, the enemy body is positioned, given
 * replacement shaders and faded in. LoadEnemies attaches controllers to that body, so without it
 * no enemy controllers are created. On finish the result is reported to the server according to
 * the battle mode, except in replays and recreated battles, and the victory or defeat screen is
 * shown a second later.
 */
using System;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;
using Tornelia.Stone;

namespace Questland
{
	public class QLArenaBattleBehaviour : QLBattleBehaviour
	{
		/// <summary>
		/// Local position and uniform scale passed to AssignMonsterObject for the enemy hero body
		/// in ReplaceEnemyShaders.
		/// </summary>
		private static readonly Vector3 EnemyHeroPosition = new Vector3(0.013f, 0f, -0.735f);
		private static readonly Vector3 EnemyHeroScale = new Vector3(.41f, .41f, .41f);
		
		[SerializeField] private GameObject _heroEnemyTemplate;
		
		[SerializeField] private Shader _shaderStencilMask;
		[SerializeField] private Shader _shaderDrawInMask;
		[SerializeField] private Shader _shaderDefaultWithFog;

		/// <summary>
		/// Set by CreateEnemyHero's body callback; stays null if the profile lookup returns
		/// nothing, and then the fade-in and LoadEnemies skip the body.
		/// </summary>
		HeroBodyBehaviour _enemBody;
		

		protected override void OnEnable()
		{
			ListenToEvents(new [] {
				GameEventType.WarriorsWaveEncountered,
			});
			base.OnEnable();
		}
		
		protected override void OnDisable()
		{
			// Clears the hero bodies fetched for this battle and stops the crowd sound started
			// when a warriors wave is encountered.
			HeroBodiesManager.ClearAll();
			HeroBodiesManager.Instance.RefreshMainHeroBody(null);
			Audio.StopSound("arena_fight_crowd_loop");
			
			base.OnDisable();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.WarriorsWaveEncountered:
				{
					Audio.PlayArenaMusic();
					Audio.PlaySound("arena_fight_crowd_loop", 0, true);
				}
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// When the battle time runs out, it returns straight to the arena screen and does not call
		/// the base handler.
		/// </summary>
		protected override void OnBattleExpired()
		{
			GameMaster.Switcher.ShowArena();
		}

		protected override BattleLocation GetBattleLocation()
		{
			var result = BattleLocation.Create<BattleLocation>(new BattleLocationData
			{
				Type = BattleLocationType.Arena,
				Name = "Arena",
				GraphicsID = GameMaster.World.Config.PvpArenaGraphicsID
			});
			return result;
		}

		protected override void RequestBattle()
		{
			// StartBattle runs only from CreateEnemyHero's callback, so the enemy body is already
			// fetched (or known to be missing) when the battle starts.
			CreateBattleFlow();
			CreateEnemyHero(() =>
			{
				StartBattle();
			});
		}

		protected override void LoadDownloader()
		{
			var loaded = ResourceLoader.LoadTemplateItem(DownloadScreenTemplate, DownloadContainer);
			if (loaded == null)
				return;

			Downloader = loaded.GetComponent<BattleDownloadBehaviour>();
			var additionalBehaviour = loaded.GetComponent<PvpBattlePresentationAndDownloadBehaviour>();
			// Once the presentation animation ends, the enemy body is placed, its shaders are
			// swapped and its fade runs from 0 to 1 over 0.25.
			additionalBehaviour.OnAnimationFinish = () =>
			{
				if (_enemBody != null)
				{
					ReplaceEnemyShaders();
					_enemBody.Fade(0f, 1f, 0.25f);
				}
			};
		}

		void CreateEnemyHero(Action onFinish)
		{
			if (onFinish == null)
			{
				Log.Message(MessageType.Warning, "no onFinish action for creating enemy hero");
				return;
			}
			var warriors = GameMaster.World.CurrentBattleInfo.GetAllDefenders();
			// Uses the first defender's ID, or 0 when there are no defenders; the Mathf.Abs below
			// means an ID of -42 looks up profile 42.
			var enemyID = (warriors != null && warriors.Count > 0)
				? warriors[0].InitialStats.ID
				: 0;

			GameMaster.World.HeroProfiles.Get(Mathf.Abs(enemyID), profile =>
			{
				// The profile lookup completes later; if this behaviour was destroyed meanwhile,
				// neither the body nor onFinish is touched.
				if (this == null || this.Destroyed())
					return;

				if (profile == null)
				{
					Log.Message(MessageType.Warning, "profile for id : ", enemyID, " is null");
					// A missing profile still calls onFinish, so the battle starts without an
					// enemy body.
					onFinish();
					return;
				}

				HeroBodiesManager.Instance.GetBody(profile, body =>
				{
						if (this == null || this.Destroyed())
							return;
							
						_enemBody = body;
						onFinish();
				});
			});
		}

		protected override void LoadEnemies()
		{
			if (GameMaster.World.CurrentBattleInfo == null)
				return;

			var enemy = GameMaster.World.CurrentBattleInfo.GetAllDefenders()[0];
			if (enemy == null)
				return;

			var obj = CreateMonsterObject(_heroEnemyTemplate, enemy);
			if (obj == null)
				return;

			var visualizer = obj.GetComponent(typeof(EnemyHeroBehaviour)) as EnemyHeroBehaviour;
			// Controllers are attached to the fetched hero body, not to the created template
			// object.
			if (visualizer == null || _enemBody == null)
				return;

			CreateControllers(_enemBody.gameObject, enemy.InitialStats.ID); 

			// Raises the far distance on the last monster position's DistanceEnabler to 100.
			var distanceEnabler = BattleAnimation._monsterPositions[BattleAnimation._monsterPositions.Length - 1].GetComponent<DistanceEnabler>();
			if (distanceEnabler != null)
				distanceEnabler.FarDistance = 100.0f;
		}

		protected override void HandleBattleFinished(BattleResultType result)
		{
			// A repeated call is ignored, so the end request, sounds and screen switch happen once
			// per battle.
			if (BattleFinished)
			{
				GLog.Warning("HandleBattleFinished is called two times returning");
				return;
			}
			BattleFinished = true;
			Timer.RemoveTimer(TimerType.BattleFight);
			GameMaster.Events.Rise(GameEventType.BattleEnded);

			string sound = result == BattleResultType.Win ? "arena_fight_won" : "arena_fight_lost";
			Audio.PlaySound(sound);

			// Send PvpFightEndRequest
			if (!IsReplay && !IsRecreatingBattle)
			{
				// Unranked and league battles each send their own end request with the player's
				// battle log; winstreak sends nothing here.
				switch (BattleFlow.BattleInfo().Config.Mode)
				{
					case BattleModeType.Unranked:
						GameMaster.Network.SendRequest<PvpUnrankedFightEndRequest>(
							new PvpUnrankedFightEndRequest(BattlePlayerLog.Get(BattleFlow.BattleInfo()), result));
						break;
					case BattleModeType.League:
						GameMaster.Network.SendRequest<PvpLeagueFightEndRequest>(
							new PvpLeagueFightEndRequest(BattlePlayerLog.Get(BattleFlow.BattleInfo()), result));
						break;
					case BattleModeType.Winstreak:
						//wins streak battle send battle results request after arena battle finish
						break;
				}
			}
			
			// wait 1s, so battle replay will definitely be created, before show the results screen
			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1.0, () =>
			{
				GameMaster.Switcher.ShowScreen(result == BattleResultType.Win
					? SceneSwitcher.GameplayScreen.PvpVictoryScreen
					: SceneSwitcher.GameplayScreen.PvpDefeatScreen);
			}, this));
		}
		
		void ReplaceEnemyShaders()
		{
			// Positions the enemy body with the fixed arena offsets before its materials are
			// changed.
			var enemy = GameMaster.World.CurrentBattleInfo.GetAllDefenders()[0];
			
			AssignMonsterObject(_enemBody.transform, EnemyHeroPosition, EnemyHeroScale, enemy);
			
			if (_shaderDefaultWithFog == null)
				GLog.Info("Shader with fog is null!");

			// Includes inactive children, so hidden parts also get the swapped shaders; each
			// renderer's material property gives that renderer its own material instance.
			var renderers = _enemBody.GetComponentsInChildren<Renderer>(true);
			foreach (var rend in renderers)
			{
				if (rend.material == null)
					continue;

				var shader = rend.material.shader;
				// Maps the stencil mask shader to _shaderStencilMask, the masked colour-blending
				// shader to _shaderDrawInMask and plain Sprites/Default to _shaderDefaultWithFog;
				// other shaders are left as they are.
				if (shader.name == "Questland/Sprites/StencilZMask")
				{
					rend.material.shader = _shaderStencilMask;
				}
				else
				{
					if (shader.name == "Questland/Sprites/DefaultWithColorBlendingMaskedStencil")
					{
						rend.material.shader = _shaderDrawInMask;
					}
					if (shader.name == "Sprites/Default")
					{
						rend.material.shader = _shaderDefaultWithFog;
					}
				}
			}

			ResourceLoader.RefreshShaders(_enemBody.transform);
		}
	}
}
