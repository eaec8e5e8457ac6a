/*
 * Keeps one hero body object as a child of this component, loading its template asynchronously by
 * race, gender and fighting class, then applying skin and hair colors. Colors and characteristics
 * come from Profile when one is set, and otherwise from GameMaster.Hero. Creation is lazy: reading
 * CurrentBody, or Update while Recreate is set, calls CreateHeroBody, which does nothing until the
 * game state and hero data are ready. Later changes such as a profile switch, forced items or a
 * color refresh go through the body's BodyBehaviour, and most of them accept a callback that runs
 * once the rebuild or item update completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DragonBones;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class HeroBodyBehaviour : ExtendedMonoBehaviour
	{
		/// <summary>
		/// Kept per instance, so starting a load here makes only this instance's still-pending load
		/// give up.
		/// </summary>
		private int _recreateRequestID = 0;

		[SerializeField]
		private HeroTextureRenderer _heroTextureRenderer;
		[SerializeField]
		protected GameObject HeroBody;
		/// <summary>
		/// Filled on the first Fade, including inactive children, and reused after that; renderers
		/// added later are not picked up.
		/// </summary>
		private Renderer[] _renderers;
		private int _randomHairColorIndex;
		private int _randomBodyColorIndex;

		/// <summary>
		/// While true, every Update retries CreateHeroBody; it is cleared only once
		/// CreateHeroBody's readiness checks pass.
		/// </summary>
		public bool Recreate = true;

		private Camera _camera;
		/// <summary>
		/// One-shot refresh request consumed by Update; it stays set until a body with a
		/// BodyBehaviour exists.
		/// </summary>
		public bool ForceUpdate;

		/// <summary>
		/// When null, colors and characteristics are read from GameMaster.Hero; SetBodyProfile
		/// stores null here for the player's own profile.
		/// </summary>
		public HeroProfile Profile { get; set;}

		/// <summary>
		/// Reading or writing goes through CurrentBody, so it can start body creation. With no body
		/// yet, the getter returns Vector3.zero and the setter has no effect.
		/// </summary>
		public Vector3 LocalScale
		{
			get
			{
				var body = CurrentBody;

				if (body == null)
					return Vector3.zero;

				return body.transform.localScale;
			}
			set
			{
				var body = CurrentBody;

				if (body == null)
					return;

				body.transform.localScale = value;
			}
		}

		public Vector3 LocalPosition
		{
			get
			{
				var body = CurrentBody;

				if (body == null)
					return Vector3.zero;

				return body.transform.localPosition;
			}
			set
			{
				var body = CurrentBody;

				if (body == null)
					return;

				body.transform.localPosition = value;
			}
		}

		/// <summary>
		/// The child camera is looked up lazily and cached; with no camera the getter returns 0 and
		/// the setter is ignored.
		/// </summary>
		public float CameraSize
		{
			get
			{
				if (_camera == null)
				{
					_camera = GetComponentInChildren<Camera>();
				}
				return _camera != null ? _camera.orthographicSize : 0f;
			}
			set
			{
				if (_camera == null)
				{
					_camera = GetComponentInChildren<Camera>();
				}
				if (_camera != null)
				{
					_camera.orthographicSize = value;
				}
			}
		}

		private bool _isMainBody;

		private BodyBehaviour _bodyBehaviour;

		/// <summary>
		/// Set once CreateHeroBody gets past its readiness checks and never cleared here, so later
		/// bodies come only from explicit recreate calls.
		/// </summary>
		private bool _hasBeenCreated;

		/// <summary>
		/// The first read attempts creation, but the template loads asynchronously, so this can
		/// still return null right after that first call.
		/// </summary>
		public GameObject CurrentBody
		{
			get
			{
				if (!_hasBeenCreated)
				{
					CreateHeroBody(null);
				}

				return HeroBody;
			}
		}

		/// <summary>
		/// Cached component; ChangeGender and RecreateHeroBody set the cache to null so it is read
		/// again from the new body.
		/// </summary>
		public BodyBehaviour CurrentBodyBehaviour
		{
			get
			{
				if (_bodyBehaviour == null && CurrentBody != null)
				{
					_bodyBehaviour = CurrentBody.GetComponent<BodyBehaviour>();
				}

				return _bodyBehaviour;
			}
		}

		/// <summary>
		/// Destroys the current body and builds a default human warrior of the given gender;
		/// profile-specific looks have to be applied again in onBodyCreated, as SetBodyProfile
		/// does.
		/// </summary>
		public void ChangeGender(HeroCharacteristics.Gender gender, Action onBodyCreated)
		{
			if (HeroBody != null)
			{
				Destroy(HeroBody.gameObject);
				this._bodyBehaviour = null;
			}
			HeroBody = null;
			RecreateDefaultBody(gender, onBodyCreated);
		}

		protected void Update()
		{
			if (Recreate)
			{
				CreateHeroBody(null);
			}

			if (!ForceUpdate)
			{
				return;
			}

			BodyBehaviour bodyBehaviour = CurrentBody != null ? CurrentBody.GetComponent<BodyBehaviour>() : null;

			if (bodyBehaviour == null)
			{
				return;
			}

			// Cleared only after a BodyBehaviour is found, so the refresh is retried every frame
			// until the body has loaded.
			ForceUpdate = false;
			// Same empty forced-item list that ResetItemsToCurrentOnes passes, followed by an item
			// update.
			bodyBehaviour.ForceItems(new List<GameObject>());
			bodyBehaviour.UpdateItems();
			if (Profile != null)
			{
				var hairColor = Questland.HeroBody.GetHairColor(Profile.Data.HairColor);
				bodyBehaviour.SetHairColor(hairColor);

				var bodyColor = Questland.HeroBody.GetBodyColor(Profile.Data.BodyColor);
				bodyBehaviour.SetSkinColor(bodyColor);
			}
			else
			{
				bodyBehaviour.SetHairColor(GameMaster.Hero.Body.GetHairColor());
				bodyBehaviour.SetSkinColor(GameMaster.Hero.Body.GetBodyColor());
			}

			bodyBehaviour.ForceUpdateLook();
		}

		public void CreateHeroBody(Action onBodyCreated)
		{
			// Returns until the game master exists, the world is set and the hero's
			// UpdateTimestamp is positive; Recreate stays true, so Update keeps retrying.
			if (!GameMaster.IsInstanceCreated() || GameMaster.World == null || GameMaster.Hero == null ||
				GameMaster.Hero.UpdateTimestamp <= 0)
			{
				return;
			}

			// Both flags are set before the asynchronous load starts, so neither CurrentBody nor
			// Update starts a second load while this one is pending.
			_hasBeenCreated = true;
			Recreate = false;

			var hairColor = Profile == null
				? GameMaster.Hero.Body.GetHairColor()
				: Questland.HeroBody.GetHairColor(Profile.Data.HairColor);
			var bodyColor = Profile == null
				? GameMaster.Hero.Body.GetBodyColor()
				: Questland.HeroBody.GetBodyColor(Profile.Data.BodyColor);

			var gender = Profile == null ? GameMaster.Hero.Stats.Gender : Profile.Gender;

			var fightingClass = Profile == null ? GameMaster.Hero.Stats.FightingClass : Profile.Data.FightingClass;

			var race = Profile == null ? GameMaster.Hero.Stats.Race : Profile.Data.Race;

			RecreateHeroBody(race, gender, fightingClass, bodyColor, hairColor, false, onBodyCreated);
		}

		/// <summary>
		/// Fixed human warrior look with fixed skin and hair color indices.
		/// </summary>
		public void RecreateDefaultBody(HeroCharacteristics.Gender gender, Action onBodyCreated = null)
		{
			RecreateHeroBody(HeroCharacteristics.Race.Human, gender, HeroCharacteristics.FightingClass.Warrior,
				Questland.HeroBody.GetBodyColor(12), Questland.HeroBody.GetHairColor(12), false, onBodyCreated);
		}

		/// <summary>
		/// An Unknown fighting class or a closing app makes this return without invoking
		/// onBodyCreated.
		/// </summary>
		public void RecreateHeroBody(HeroCharacteristics.Race race, HeroCharacteristics.Gender gender,
			HeroCharacteristics.FightingClass fightingClass, Color skinColor, Color hairColor, bool force, Action onBodyCreated)
		{
			if (fightingClass == HeroCharacteristics.FightingClass.Unknown || GameMaster.IsAppClosing())
				return;
			if (HeroBody != null)
			{
				BodyBehaviour currentBodyBehaviour = HeroBody.GetComponent<BodyBehaviour>();
				// If only the colors differ and force is false, the existing body is recolored in
				// place and onBodyCreated runs synchronously, with no load.
				if (currentBodyBehaviour.Race == race && currentBodyBehaviour.Gender == gender && currentBodyBehaviour.FightingClass == fightingClass
				    && !force)
				{
					currentBodyBehaviour.SetSkinColor(skinColor);
					currentBodyBehaviour.SetHairColor(hairColor);
					currentBodyBehaviour.ForceUpdateLook();
					if (onBodyCreated != null)
					{
						onBodyCreated();
					}
					return;
				}
	
				// Deactivated first because Unity's Destroy takes effect at the end of the frame,
				// so the old body stops showing at once.
				HeroBody.SetActive(false);
				Destroy(HeroBody);
			}

			_bodyBehaviour = null;
			HeroBody = null;

			// Each call increments the counter and captures its own ID. For example, two quick
			// calls get IDs 1 and 2; when load 1 completes, it sees 1 != 2 and returns without
			// building a body or calling its onBodyCreated.
			int requestID = ++_recreateRequestID;
			ResourceLoader.LoadHeroBody(race, gender, fightingClass, template =>
			{
				//there is new request -> cancel the old one
				if (requestID != _recreateRequestID)
				{
					GLog.Info(String.Format("Two concurrent LoadHeroBody request are running"));

					return;
				}

				//object was destoyed meantime
				if (this == null || this.Destroyed())
				{
					return;
				}
				
				OnHeroTemplateLoaded(template, race, gender, fightingClass, skinColor, hairColor);

				if (onBodyCreated != null)
				{
					onBodyCreated();
				}
			});
		}

		/// <summary>
		/// On a null template or a failed instantiation it logs and leaves HeroBody null; the
		/// caller still invokes onBodyCreated afterwards.
		/// </summary>
		private void OnHeroTemplateLoaded(GameObject template, HeroCharacteristics.Race race, HeroCharacteristics.Gender gender,
			HeroCharacteristics.FightingClass fightingClass, Color skinColor, Color hairColor)
		{
			if (template == null)
			{
				Log.Message(MessageType.Error, "cannot find hero body template: " + race + " " + gender + " " + fightingClass);

				return;
			}

			HeroBody = Instantiate(template, Vector3.zero, Quaternion.identity);

			if (HeroBody == null)
			{
				Log.Message(MessageType.Error, "cannot create hero body");

				return;
			}

			// Parenting first and then copying the template's local position and scale keeps the
			// template's offset relative to this object rather than the world origin.
			HeroBody.transform.parent = transform;
			HeroBody.transform.localPosition = template.transform.localPosition;
			HeroBody.transform.localScale = template.transform.localScale;

			BodyBehaviour currentBodyBehaviour = HeroBody.GetComponent<BodyBehaviour>();
			currentBodyBehaviour.SetHeroCharacteristics(race, fightingClass, gender);
			currentBodyBehaviour.SetSkinColor(skinColor);
			currentBodyBehaviour.SetHairColor(hairColor);

			HeroBody.SetActive(true);
		}

		public void ResetHeroAnimation()
		{
			if (HeroBody == null)
			{
				return;
			}

			BodyBehaviour currentBodyBehaviour = HeroBody.GetComponent<BodyBehaviour>();
			if (currentBodyBehaviour != null)
			{
				currentBodyBehaviour.ResetHeroAnimation();
			}
		}
		
		/// <summary>
		/// Tries this object's own HeroTextureRenderer first, then the shared Hero texture from
		/// RenderTextureGenerator, and logs a warning and returns null when neither is available.
		/// </summary>
		public RenderTexture GetHeroTexture2D()
		{
			if (_heroTextureRenderer != null)
			{
				return _heroTextureRenderer.GetRenderTexture();
			}

			RenderTexture render = RenderTextureGenerator.GetRenderTexture(RenderTextureGenerator.TextureType.Hero);
			if (render != null)
			{
				return render;
			}
			
			Log.Message(MessageType.Warning,"Hero Body don't have _heroTextureRenderer if u want to obtain user hero body use RenderTextureGetter instead!");
			return null;
		}
		
		/// <summary>
		/// Tweens the alpha of every cached renderer's material from from to to over time; each
		/// step skips renderers that are gone and does nothing once this object is destroyed.
		/// </summary>
		public void Fade(float @from, float to, float time)
		{
			if (_renderers == null)
				_renderers = GetComponentsInChildren<Renderer>(true);

			new Tornelia.Stone.Tween.TweenFloatCallback((f) =>
			 {
				 for (int i = 0; i < _renderers.Length; i++)
				 {
					 var renderer = _renderers[i];
					 if (this == null || this.Destroyed() || renderer == null || renderer.material == null) continue;
					 var color = renderer.material.color;
					 color.a = f;
					 renderer.material.color = color;
				 }
			 }, from, to){ Time = time}.Play();
		}

		public void SetBodyProfile(HeroProfile profile, Action onFinish = null)
		{
			// With no body yet, onFinish runs at once and nothing changes.
			if (GameMaster.IsAppClosing()) return;
			if (CurrentBodyBehaviour == null)
			{
				if (onFinish != null)
				{
					onFinish();
				}
				return;
			}
			// The player's own profile is stored as null so later refreshes read live data from
			// GameMaster.Hero.
			Profile = (profile.ID == GameMaster.Hero.ID) ? null : profile;

			// A different gender needs a different template, so the body is rebuilt first and the
			// profile is applied in the creation callback.
			if (CurrentBodyBehaviour.Gender != profile.Gender)
			{
				ChangeGender(profile.Gender, () => UpdateCurrentBody(profile, onFinish));
			}
			else
			{
				UpdateCurrentBody(profile, onFinish);
			}
		}

		/// <summary>
		/// Expects a body that already has the profile's gender; onFinish is handed to
		/// BodyBehaviour to run after its item update.
		/// </summary>
		private void UpdateCurrentBody(HeroProfile profile, Action onFinish)
		{
			CurrentBodyBehaviour.ProfileID = profile.ID;
			CurrentBodyBehaviour.RemoveAllItems();
			CurrentBodyBehaviour.SetSkinColor(Questland.HeroBody.GetBodyColor(profile.Data.BodyColor));
			CurrentBodyBehaviour.SetHairColor(Questland.HeroBody.GetHairColor(profile.Data.HairColor));
			CurrentBodyBehaviour.ForceUpdateLook();
			CurrentBodyBehaviour.ForceItems(new List<GameObject>());
			CurrentBodyBehaviour.UpdateItems();
			CurrentBodyBehaviour.ExecuteOnUpdateFinished(onFinish);
		}

		public void ResetLook(Action onFinish = null)
		{
			SetBodyProfile(GameMaster.Hero.Profile, onFinish);
		}

		/// <summary>
		/// Clears the current items before forcing the given list; with no body, onFinish runs
		/// immediately.
		/// </summary>
		public void SetForcedItems(Action onFinish, List<GameObject> forcedItemsList)
		{
			if (CurrentBodyBehaviour == null)
			{
				if (onFinish != null)
				{
					onFinish();
				}
				return;
			}

			CurrentBodyBehaviour.RemoveAllItems();
			CurrentBodyBehaviour.ForceItems(forcedItemsList);
			CurrentBodyBehaviour.UpdateItems();
			CurrentBodyBehaviour.ExecuteOnUpdateFinished(onFinish);
		}

		public void ResetItemsToCurrentOnes(Action onFinish = null)
		{
			if (CurrentBodyBehaviour == null)
			{
				if (onFinish != null)
				{
					onFinish();
				}
				return;
			}
			SetForcedItems(onFinish, new List<GameObject>());
		}

		/// <summary>
		/// Always applies the player's hero colors, whatever Profile holds.
		/// </summary>
		public void SetDefaultHeroLook()
		{
			if (CurrentBodyBehaviour == null){ return;}
			RefreshColors();
			CurrentBodyBehaviour.ForceUpdateLook();
		}

		public void RefreshColors()
		{
			if (CurrentBodyBehaviour == null){ return;}
			CurrentBodyBehaviour.SetHairColor(GameMaster.Hero.Body.GetHairColor());
			CurrentBodyBehaviour.SetSkinColor(GameMaster.Hero.Body.GetBodyColor());
		}
	}
} //namespace Questland
