/*
 * Shows the path art to each battle location that is open at the last played difficulty, and
 * reveals the dotted trail to a newly unlocked location one dot per event.
 * UnlockNewMapLocationStart stores the target type from the event parameter. Each
 * UnlockNewMapLocationShowNextDot activates the next hidden dot, and once none are left it raises
 * UnlockNewMapLocationLastDot on the next frame, which BattleMapLocationBehaviour listens for.
 * UnlockNewMapLocationFinished resets the target to Unknown, after which ShowNextDot does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	public class BattleMapPathsBehaviour : ExtendedMonoBehaviour
	{
		[System.Serializable]
		public struct Path
		{
			public BattleLocationType LocationType;
			public GameObject PathObject;
			public List<GameObject> _dots;
		}

		public Path[] Paths;
		private BattleLocationType _battleLocationTypeToUnlock;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewBattleLocations, 
				GameEventType.UnlockNewMapLocationStart,
				GameEventType.UnlockNewMapLocationShowNextDot,
				GameEventType.UnlockNewMapLocationFinished);

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			GameEventType eventType = gameEvent.Type;

			switch (eventType)
			{
				case GameEventType.NewBattleLocations:
				{
					CheckFogOfWar();
					break;
				}
				case GameEventType.UnlockNewMapLocationStart:
				{
					_battleLocationTypeToUnlock = (BattleLocationType)gameEvent.Parameter;
					break;
				}
				case GameEventType.UnlockNewMapLocationShowNextDot:
				{
					ShowNextDot();
					break;
				}
				case GameEventType.UnlockNewMapLocationFinished:
				{
					_battleLocationTypeToUnlock = BattleLocationType.Unknown;
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			CheckFogOfWar();
		}
		
		private void ShowNextDot()
		{
			if (_battleLocationTypeToUnlock == BattleLocationType.Unknown) return;
			
			var pathDots = GetPath(_battleLocationTypeToUnlock);

			// With no path configured for the target, the sequence skips straight to the last-dot
			// event so the location reveal still runs.
			if ( !pathDots.HasValue )
			{
				GameMaster.Events.RiseNextFrame(GameEventType.UnlockNewMapLocationLastDot);
				return;
			}

			Path dots = pathDots.Value;
			
			// Dots are revealed in list order: with three hidden dots, calls one to three activate
			// dots 0, 1 and 2, and the fourth call raises the event.
			for (int i = 0; i < dots._dots.Count; i++)
			{
				if(dots._dots[i].activeSelf == false)
				{
					dots._dots[i].SetActive(true);
					return;
				}
			}
			
			GameMaster.Events.RiseNextFrame(GameEventType.UnlockNewMapLocationLastDot);
		}
		
		/// <summary>
		/// Path is a struct, so a nullable return signals no match; the first entry with the type
		/// wins.
		/// </summary>
		private Path? GetPath(BattleLocationType battleLocationType)
		{
			for (int i = 0; i < Paths.Length; i++)
			{
				if (Paths[i].LocationType == battleLocationType)
				{
					return Paths[i];
				}
			}

			return null;
		}

		private void HideDots(BattleLocationType battleLocationType)
		{
			for (int i = 0; i < Paths.Length; i++)
			{
				if (Paths[i].LocationType == battleLocationType)
				{
					for (int j = 0; j < Paths[i]._dots.Count; j++)
					{
						Paths[i]._dots[j].SetActive(false);
					}
					return;
				}
			}
		}

		private void CheckFogOfWar()
		{
			for (int i = 0; i < Paths.Length; i++)
			{
				bool unlocked = false;

				BattleLocation bl = GameMaster.World.BattleLocations.GetBattleLocationByType(Paths[i].LocationType);
				if (bl != null)
				{
					BattleDifficulty selectedDifficulty = GameplaySettings.LastPlayedDifficulty;
					unlocked = bl.Unlocked && bl.IsDifficultyUnlocked(selectedDifficulty);
				}

				// Hiding the dots of the location pending unlock lets ShowNextDot reveal them from
				// the start.
				if (GameMaster.World.BattleLocations._battleLocationTypeToUnlock == Paths[i].LocationType)
				{
					HideDots(Paths[i].LocationType);
				}

				Paths[i].PathObject.SetActive(unlocked);
			}
		}
	}
}
