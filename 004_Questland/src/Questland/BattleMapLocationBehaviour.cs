/*
 * Tints a map location sprite to show whether its battle location is open at the last played
 * difficulty, and plays a reveal when that location is being unlocked. CheckFogOfWar sets the tint
 * on enable and on NewBattleLocations. While the world reports this location as the one to unlock,
 * it keeps the location locked and arms the reveal. On UnlockNewMapLocationLastDot an armed
 * location places a locked-tinted copy of itself as a child, switches itself to unlocked and fades
 * in over one second, then destroys the copy. UnlockNewMapLocationFinished disarms the reveal and
 * checks the state again.
 */
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class BattleMapLocationBehaviour : ExtendedMonoBehaviour
	{
		public BattleLocationType _battleLocationType;

		private SpriteRenderer _spriteRenderer;
		/// <summary>
		/// Armed by CheckFogOfWar; while it is set, OnEnable leaves the tint alone so the reveal
		/// state survives re-enabling.
		/// </summary>
		private bool _unlockedAnimation;
		private GameObject _copyForFade;
		private TweenBase _fadeAnimation;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewBattleLocations, GameEventType.UnlockNewMapLocationLastDot, GameEventType.UnlockNewMapLocationFinished);
			_spriteRenderer = GetComponent<SpriteRenderer>();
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
				case GameEventType.UnlockNewMapLocationLastDot:
				{
					if(_unlockedAnimation)
					{
						// The copy keeps the locked tint underneath while the original fades in
						// from transparent, so the sprite appears to change from locked to
						// unlocked; parenting makes the copy follow the original.
						_copyForFade = GameObject.Instantiate(gameObject);

						if (_copyForFade != null)
						{
							_copyForFade.GetComponent<SpriteRenderer>().sortingOrder = 49;
							_copyForFade.GetComponent<BattleMapLocationBehaviour>().SetUnlocked(false);
							_copyForFade.gameObject.transform.SetParent(gameObject.transform);
							_copyForFade.gameObject.transform.position = transform.position;
							_copyForFade.gameObject.transform.localScale = transform.localScale;
						}

						SetUnlocked(true);
						SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();

						if (renderer != null)
						{
							_fadeAnimation = new TweenSpriteAlpha(renderer, 0f, 1f) { Time = 1f, Creator = this,
								OnFinish = () =>
								{
									Destroy(_copyForFade);
								}
							};

							_fadeAnimation.Play();
						}
					}
					break;
				}
				case GameEventType.UnlockNewMapLocationFinished:
				{
					_unlockedAnimation = false;
					CheckFogOfWar();
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (_unlockedAnimation == false)
			{
				CheckFogOfWar();
			}
		}

		private static Color UNLOCKED_COLOR = new Color(1.0f, 1.0f, 1.0f, 1.0f); // #FFFFFF
		private static Color LOCLED_COLOR = new Color(1.0f, 0.8901961f, 0.68235296f, 0.7607843f); // #FFE3AE

        public void SetUnlocked(bool unlocked)
		{
            if (_spriteRenderer != null) {
                _spriteRenderer.color = unlocked ? UNLOCKED_COLOR : LOCLED_COLOR;
			}
		}

		private void CheckFogOfWar()
		{
			bool unlocked = false;

			BattleLocation bl = GameMaster.World.BattleLocations.GetBattleLocationByType(_battleLocationType);
			if (bl != null)
			{
				BattleDifficulty selectedDifficulty = GameplaySettings.LastPlayedDifficulty;
				unlocked = bl.Unlocked && bl.IsDifficultyUnlocked(selectedDifficulty);
			}

			// A pending unlock overrides the real state, so the location stays locked-looking
			// until the reveal runs.
			if(GameMaster.World.BattleLocations._battleLocationTypeToUnlock == _battleLocationType)
			{
				unlocked = false;
				_unlockedAnimation = true;
			}

			SetUnlocked(unlocked);
		}
	}
}
