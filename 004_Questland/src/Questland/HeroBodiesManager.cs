/*
 * Manages the hero bodies used to render avatars: one main body for the player's hero, plus extra
 * bodies built on demand for other heroes. The manager survives scene loads and is reached through
 * the static Instance, so Awake must run before any static member is used. Initialize must run
 * before bodies are spawned or positioned. Extra bodies are cached per hero id and each is placed
 * at its own x offset. Callers get them through GetBody, which waits for loading and a look
 * refresh before calling back.
 */
namespace Questland
{
	using System;
	using System.Collections.Generic;
	using Tornelia.Stone.Extensions;
	using UnityEngine;

	public class HeroBodiesManager : ExtendedMonoBehaviour
	{
		/// <summary>
		/// Step between the x offsets given to extra bodies; see GetFreePosition.
		/// </summary>
		private const int HERO_BODIES_MARGIN = 30;

		public static HeroBodiesManager Instance { get; private set; }
		public static HeroBodyBehaviour MainHeroBody { get; private set; }

		[SerializeField]
		private HeroBodyBehaviour _heroBodyPrefab;
		[SerializeField]
		private GameObject _heroBodyRendererPrefab;
		[SerializeField]
		private GameObject _heroesAvatarPrefab;

		/// <summary>
		/// Maps each hero id to the x offset its body occupies; it is static and is cleared
		/// together with the cached bodies.
		/// </summary>
		private static readonly Dictionary<uint, int> UsedHeroBodyPositions = new Dictionary<uint, int>();

		private HeroBodyBehaviour _mainHeroBodyBehaviour;
		private GameObject _mainHeroBodyObject;
		
		private readonly Dictionary<uint, HeroBodyBehaviour> _spawnedHeroBodies = new Dictionary<uint, HeroBodyBehaviour>();
		/// <summary>
		/// Callbacks for bodies still inside CreateHeroBody; later requests for the same hero are
		/// chained onto the entry, and all of them run when loading ends.
		/// </summary>
		private readonly Dictionary<HeroBodyBehaviour, Action<HeroBodyBehaviour>> _loadingHeroBodies = new Dictionary<HeroBodyBehaviour, Action<HeroBodyBehaviour>>();

		private bool _isInitialized;

		private HeroRenderGetter _renderGetter;
		
		protected override void Awake()
		{
			Instance = this;
			DontDestroyOnLoad(this.gameObject);
			base.Awake();
		}

		public void Initialize()
		{
			if (_isInitialized)
			{
				return;
			}

			Instantiate(_heroesAvatarPrefab);

			// The flag is set before the main body is checked, so Initialize runs its steps at
			// most once, even when the body has no HeroBodyBehaviour.
			_isInitialized = true;
			_mainHeroBodyObject = Instantiate(_heroBodyRendererPrefab);
			_mainHeroBodyObject.transform.SetParent(this.gameObject.transform, false);
			_mainHeroBodyBehaviour = _mainHeroBodyObject.GetComponent<HeroBodyBehaviour>();
			
			if (_mainHeroBodyBehaviour == null)
			{
				Log.Message(MessageType.Error, "Main body behaviour is null!");
				return;
			}

			MainHeroBody = _mainHeroBodyBehaviour;

			_renderGetter = gameObject.AddComponent<HeroRenderGetter>();
			_renderGetter.Initialize(_mainHeroBodyObject.GetComponentInChildren<Camera>());
		}

		public void EnableHeroBody(bool enable = true)
		{
			if (_mainHeroBodyBehaviour == null)
			{
				return;
			}

			// While the animating-avatar setting is on, the body is always activated and enable is
			// ignored.
			if (GameplaySettings.AnimatingHeroAvatar.Get())
			{
				_mainHeroBodyBehaviour.gameObject.Activate();
			}
			else
			{
				_mainHeroBodyBehaviour.gameObject.ChangeActive(enable);
			}
		}

		public HeroBodyBehaviour SpawnHeroBody()
		{
			var spawnedBody = Instantiate(_heroBodyRendererPrefab);
			spawnedBody.transform.SetParent(this.gameObject.transform, false);
			spawnedBody.SetActive(true);
			var heroBodyBehaviour = spawnedBody.GetComponent<HeroBodyBehaviour>();

			// Needs _renderGetter from Initialize; the getter is re-initialized with the camera of
			// the new body.
			_renderGetter.Initialize(spawnedBody.GetComponentInChildren<Camera>());
			return heroBodyBehaviour;
		}
		
		public static void RefreshMainTextureAvater()
		{
			// Until the main body and its current body exist, the refresh is retried two frames
			// later, and this repeats until they appear.
			if (MainHeroBody == null || MainHeroBody.CurrentBodyBehaviour == null)
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, RefreshMainTextureAvater));
				return;
			}

			MainHeroBody.CurrentBodyBehaviour.ForceUpdateLook();
			MainHeroBody.CurrentBodyBehaviour.UpdateItems();
			// The texture refresh is queued to run after the look and item update finishes.
			MainHeroBody.CurrentBodyBehaviour.ExecuteOnUpdateFinished(HeroRenderGetter.ForceRefreshTexutre);
		}

		public static void ResetAvatarAnimation()
		{
			if (MainHeroBody == null || MainHeroBody.CurrentBodyBehaviour == null)
			{
				return;
			}

			MainHeroBody.CurrentBodyBehaviour.ResetHeroAnimation();
		}

		public static void ClearAll()
		{
			// Null or destroyed bodies are skipped, but afterwards every cache entry and every
			// used position is dropped.
			foreach (var heroBodyPair in Instance._spawnedHeroBodies.Each())
			{
				var bodyBehaviour = heroBodyPair.Value;
				if (bodyBehaviour == null || bodyBehaviour.Destroyed())
				{
					continue;
				}

				Destroy(bodyBehaviour.gameObject);
			}

			UsedHeroBodyPositions.Clear();
			Instance._spawnedHeroBodies.Clear();
		}

		public static void Clear(uint heroId)
		{
			// The object, position and cache entry are removed only when a live body is found for
			// this id.
			if (!Instance._spawnedHeroBodies.TryGetValue(heroId, out var bodyBehaviour) ||
			    bodyBehaviour == null || bodyBehaviour.Destroyed())
			{
				return;
			}
			Destroy(bodyBehaviour.gameObject);
			UsedHeroBodyPositions.Remove(heroId);
			Instance._spawnedHeroBodies.Remove(heroId);
		}
		
		private static void GetBodyBehaviour(HeroProfile hero, Action<HeroBodyBehaviour> onLoaded)
		{
			if (onLoaded == null)
			{
				return;
			}

			if (hero == null)
			{
				onLoaded(null);
				return;
			}

			var heroId = (uint)hero.ID;

			// A cached body is handed back at once, or once its CreateHeroBody call has
			// finished if it is still loading.
			if(Instance._spawnedHeroBodies.TryGetValue(heroId, out var body))
			{
				if (body != null && Instance._loadingHeroBodies.ContainsKey(body))
				{
					Instance._loadingHeroBodies[body] += onLoaded;
					return;
				}

				onLoaded(body);
				return;
			}

			body = Instantiate(Instance._heroBodyPrefab);

			if (body == null)
			{
				Log.Message(MessageType.Warning, "Spawned bodo behaviour is null");
				onLoaded(null);
				return;
			}

			body.transform.SetParent(Instance.transform);
			// The position is reserved before loading, so a request for another hero made while
			// this one loads gets a different offset.
			body.transform.localPosition = GetFreePosition(heroId);
			body.transform.localRotation = Quaternion.identity;

			// The body is cached and marked as loading before CreateHeroBody starts, so requests
			// made in the meantime find it and wait.
			Instance._spawnedHeroBodies[heroId] = body;
			body.Profile = hero;
			Instance._loadingHeroBodies[body] = onLoaded;

			body.CreateHeroBody(() =>
			{
				var currentBodyObject = body.CurrentBody;
				var bodyBehaviour = currentBodyObject != null ? currentBodyObject.GetComponent<BodyBehaviour>() : null;
				if (currentBodyObject == null)
				{
					Log.Message(MessageType.Warning, "Spawned additional body don't have body");
				}
				else if (bodyBehaviour == null)
				{
					Log.Message(MessageType.Warning, "Spawned additional body don't have body behaviour");
				}
				else
				{
					bodyBehaviour.ProfileID = hero.ID;
				}

				// The pending entry holds the original callback plus any chained ones. It is
				// removed before invoking, so the body then counts as loaded. If the entry is
				// missing, only the original onLoaded runs.
				if (Instance._loadingHeroBodies.TryGetValue(body, out var waiting))
				{
					Instance._loadingHeroBodies.Remove(body);
				}
				else
				{
					waiting = onLoaded;
				}

				waiting(body);
			});
		}

		/// <summary>
		/// Returns the lowest multiple of 30 not yet in use: with 30 and 60 taken it gives 90, and
		/// with only 60 taken it gives 30. Only x is replaced, and y and z come from the main body,
		/// so MainHeroBody must be set.
		/// </summary>
		private static Vector3 GetFreePosition(uint heroId)
		{
			var position = MainHeroBody.transform.localPosition;
			var i = HERO_BODIES_MARGIN;
			for (; UsedHeroBodyPositions.ContainsValue(i); i += HERO_BODIES_MARGIN) {}
			UsedHeroBodyPositions.Add(heroId, i);
			position.x = i;
			return position;
		}

		public void GetBody(HeroProfile hero, Action<HeroBodyBehaviour> onFinish)
		{ 
			if (onFinish == null)
			{
				Log.Message(MessageType.Warning, "onFinish was not provided");
				return;
			}

			if (hero == null)
			{
				onFinish(null);
				return;
			}

			// A negative hero id gets null without touching the cache.
			if (hero.ID < 0)
			{
				onFinish(null);
				return;
			}

			GetBodyBehaviour(hero, (body) =>
			{
				// If the manager was destroyed before loading finished, the callback returns
				// without calling onFinish.
				if (this == null || this.Destroyed())
				{
					return;
				}

				if (body == null)
				{
					Log.Message(MessageType.Warning, "Can't retrieve body from bodies manager");
					onFinish(null);
					return;
				}

				var currentBodyObject = body.CurrentBody;
				if (currentBodyObject == null)
				{
					Log.Message(MessageType.Warning, "Can't retrieve current body from bodies manager");
					onFinish(null);
					return;
				}

				var spineBodyBehaviour = currentBodyObject.GetComponent<SpineBodyBehaviour>();
				if (spineBodyBehaviour == null)
				{
					Log.Message(MessageType.Warning, "Can't retrieve SpineBodyBehaviour from spawned body");
					// Without a SpineBodyBehaviour the body is returned as it is, with no color or
					// item refresh.
					onFinish(body);
					return;
				}

				spineBodyBehaviour.OnSet(() =>
				{
					spineBodyBehaviour.ProfileID = hero.ID;

					spineBodyBehaviour.SetSkinColor(HeroBody.GetBodyColor(hero.Data.BodyColor));
					spineBodyBehaviour.SetHairColor(HeroBody.GetHairColor(hero.Data.HairColor));

					spineBodyBehaviour.ForceUpdateLook();
					// Forces an empty item list and then updates items; onFinish fires only after
					// that update has finished.
					spineBodyBehaviour.ForceItems(new List<GameObject>());
					spineBodyBehaviour.UpdateItems();
					spineBodyBehaviour.ExecuteOnUpdateFinished(() =>
					{
						onFinish(body);
					});
				});
			});
		}

		public void RefreshMainHeroBody(Action onFinish = null)
		{
			if (MainHeroBody == null || MainHeroBody.CurrentBodyBehaviour == null)
			{
				if (onFinish != null)
				{
					onFinish();
				}

				return;
			}

			// The main body's current behaviour gets ProfileID 0, while extra bodies carry their
			// hero's ID.
			MainHeroBody.CurrentBodyBehaviour.ProfileID = 0;
			var body = MainHeroBody.CurrentBodyBehaviour;

			body.ForceUpdateLook();
			body.UpdateItems();
			// Colors are applied only after the first look and item update finishes, and then the
			// look is updated a second time; onFinish fires when that second update ends. Without
			// a main body, onFinish runs at once instead.
			body.ExecuteOnUpdateFinished(() =>
			{
				body.SetHairColor(GameMaster.Hero.Body.GetHairColor());
				body.SetSkinColor(GameMaster.Hero.Body.GetBodyColor());
				body.ForceUpdateLook();
				body.ExecuteOnUpdateFinished(onFinish);
			});
		}
	}
}
