/*
 * Dresses a hero model by loading gear and body-look prefabs through ResourceLoader and attaching
 * the children that match the hero's race, gender and class under placeholder transforms found in
 * its own hierarchy. Each outstanding load is recorded in _waitingForParts. Every completion runs
 * CheckAllUpdated, which schedules an animation refresh, reruns a deferred look update and fires
 * the stored on-finished callback once nothing is waiting. For the local hero, game events trigger
 * gear reloads, recoloring and visibility changes for non-avatar parts and the helmet. The
 * off-hand animation type comes from the off-hand slot and the shield parents, and is pushed into
 * the animator's idle state machine by a self-repeating delayed job.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Behaviour class to mark the body objects in the hierarchy.
	/// </summary>
	public class BodyBehaviour : ExtendedMonoBehaviour
	{
		#region SerializeFields

		/// <summary>
		/// Arm parents
		/// </summary>
		[SerializeField] private Transform[] _shieldParents;

		/// <summary>
		/// Helm parts
		/// </summary>
		[SerializeField] private GameObject[] _helmParts;

		/// <summary>
		/// Objects that should be hidden in the defined screens
		/// </summary>
		[SerializeField] private GameObject[] _nonAvatarParts;

		/// <summary>
		/// Camera which hero will reflect in its eyes
		/// </summary>
		[SerializeField] private Camera _camera;

		#endregion

		#region public Fields

		/// <summary>
		/// Camera which hero will reflect in its eyes
		/// </summary>
		public Camera Camera { get { return _camera; } }

		/// <summary>
		/// Race of the current hero.
		/// </summary>
		public HeroCharacteristics.Race Race { get; private set; }

		/// <summary>
		/// Class of the current hero.
		/// </summary>
		public HeroCharacteristics.FightingClass FightingClass { get; private set; }

		/// <summary>
		/// Gender of the current hero.
		/// </summary>
		public HeroCharacteristics.Gender Gender { get; private set; }

		/// <summary>
		/// Profile ID of hero
		/// </summary>
		public long ProfileID;

		/// <summary>
		/// While true, ExecuteOnUpdateFinished and CheckAllUpdated hold the pending callback even
		/// when nothing is waiting; it runs on a later CheckAllUpdated after the flag is cleared.
		/// </summary>
		public bool IsWaitingForPartsBlocked { get; set; }

		/// <summary>
		/// True for the local hero's ID and for any ID of zero or below, so a body whose ProfileID
		/// was never set follows the local hero's gear, stats and events.
		/// </summary>
		public bool UserMainHero { get { return ProfileID == GameMaster.Hero.ID || ProfileID <= 0; } }

		#endregion

		#region Protected Fields

		/// <summary>
		/// Body parts transforms.
		/// </summary>
		protected Dictionary<string, Transform> BodyParts;

		/// <summary>
		/// Character skin color in 32bit format, null if the hero holds the default color.
		/// </summary>
		protected Color? SkinColor;

		/// <summary>
		/// Character hair color in 32bit format, null if the hero holds the default color.
		/// </summary>
		protected Color? HairColor;

		/// <summary>
		/// This path should be prefixed to all of the child objects in the 3D body hierarchy.
		/// </summary>
		private const string ITEM_PREFIX = "_item_part_";

		/// <summary>
		/// Animator component attached.
		/// </summary>
		protected Animator Animator;

		/// <summary>
		/// Fetched lazily from the Animator by AssignHeroIdleStateMachine; it stays null while the
		/// animator is missing, disabled or inactive, and animation updates are skipped until then.
		/// </summary>
		protected HeroIdleStateMachine HeroIdleStateMachine;
		
		#endregion

		#region Private Fields

		/// <summary>
		/// Tracked items transform to remove when UpdateDress is called.
		/// </summary>
		private readonly Dictionary<GearItem.EquipSlot, LoadingPart> _equippedItems = new Dictionary<GearItem.EquipSlot, LoadingPart>();

		/// <summary>
		/// Tracked look items transform to remove when UpdateLook is called.
		/// </summary>
		private readonly Dictionary<HeroBody.Element, LoadingPart> _lookItems = new Dictionary<HeroBody.Element, LoadingPart>();

		/// <summary>
		/// Forced items by other user.
		/// </summary>
		private List<GameObject> _forcedItems;

		/// <summary>
		/// Order values, which are set in Animator component for body parts.
		/// </summary>
		private readonly Dictionary<string, int> _order = new Dictionary<string, int>();

		/// <summary>
		/// Is UpdatingLook
		/// </summary>
		private bool _isUpdatingLook;

		/// <summary>
		/// Update look again, called when updating look is running
		/// </summary>
		private bool _updateLookAgain;

		/// <summary>
		/// Items which waiting for loading
		/// </summary>
		private readonly List<LoadingPart> _waitingForParts = new List<LoadingPart>();

		/// <summary>
		/// Materials of body parts
		/// </summary>
		protected List<Material> BodyMaterials;

		/// <summary>
		/// Cached off-hand animation type
		/// </summary>
		private HeroIdleStateMachine.OffHandAnimationType _offHandAnimationCache;

		/// <summary>
		/// Delayed equip action list
		/// </summary>
		private readonly List<Action> _bulkEquipActions = new List<Action>();

		/// <summary>
		/// On all items equipped callback
		/// </summary>
		private Action _onAllEquipped;

		#endregion

		/// <summary>
		/// When false, OnGameEvent ignores inventory, stats and screen events for this body, though
		/// the base class still receives them.
		/// </summary>
		public bool ListenToGameEvents = true;

		/// <summary>
		/// Static, so it is shared by every body; when true, UpdateItems does nothing on the
		/// BarberShop screen or while GameMaster.Switcher is null.
		/// </summary>
		public static bool CheckScreen = true;

		/// <summary>
		/// One load request. Gear requests set Slot and look requests set BodyElement, with the
		/// other left Unknown. GameObjects stays null until the instantiated parts are attached.
		/// </summary>
		private class LoadingPart
		{
			public GearItem.EquipSlot Slot;
			public HeroBody.Element BodyElement = HeroBody.Element.Unknown;
			public int ID;
			public GearItem.ItemQuality Quality;
			public List<GameObject> GameObjects;
		}

		/// <summary>
		/// Mesh object names that GetBodyMaterial leaves out of BodyMaterials, so SetSkinColor does
		/// not tint them; the filter is applied to MeshRenderers only, not to skinned meshes.
		/// </summary>
		private static readonly HashSet<string> _nonColoredBodyPartElements = new HashSet<string>()
		{
			"sprites/head/upper_teeth_01",
			"sprites/head/bottom_teeth_01",

			"sprites/warrior/L_pants",
			"sprites/warrior/R_pants",
			"sprites/warrior/shadow",
			"sprites/warrior/belt",

			"sprites/warrior/c_bra",
			"sprites/warrior/l_bra",
			"sprites/warrior/r_bra",

			"sprites/warrior/belt"
		};

		#region Setters

		/// <summary>
		/// These values pick the prefab child in EquipItem, which overwrites them from
		/// GameMaster.Hero stats for the local hero once the hero's UpdateTimestamp is positive.
		/// </summary>
		public void SetHeroCharacteristics(HeroCharacteristics.Race race, HeroCharacteristics.FightingClass fightingClass, HeroCharacteristics.Gender gender)
		{
			Race = race;
			FightingClass = fightingClass;
			Gender = gender;
		}

		/// <summary>
		/// Builds a look request with Slot left Unknown. force bypasses the same-ID skip in
		/// UpdateLook, and passing false for equipdImmediately queues the attach until
		/// EquipDelayedItems.
		/// </summary>
		public void SetLookElement(HeroBody.Element type, int index, bool equipdImmediately = true, bool force = false)
		{
			LoadingPart loadingPart = new LoadingPart
			{
				BodyElement = type,
				ID = index
			};

			UpdateLook(loadingPart, equipdImmediately, force);
		}

		#endregion
		
		#region Unity-callbacks

		/// <summary>
		/// Unity event function, the engine calls this method.
		/// </summary>
		protected override void Awake()
		{
			// Every later animation call checks Animator for null and does nothing when it is
			// missing.
			Animator = GetComponent<Animator>();
			ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.HeroStatsChanged, GameEventType.ScreenChanged, GameEventType.PopupOpened, GameEventType.PopupClosed);
			base.Awake();
			GetBodyMaterial();
		}

		protected override void OnDisable()
		{
			// Removes every delayed job created by this component, which ends the
			// TryUpdateHeroAnimation loop and any pending one-frame animation refresh; OnEnable
			// starts the loop again.
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			base.OnDisable();
		}

		protected virtual void Start()
		{
			UpdateHeroAnimation();
		}
		
		/// <summary>
		/// Reading Renderer.material gives each renderer its own material instance. Collecting
		/// these lets SetSkinColor tint the body without touching shared assets.
		/// </summary>
		private void GetBodyMaterial()
		{
			BodyMaterials = new List<Material>();
			MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>(true);
			foreach (MeshRenderer mesh in meshes)
			{
				// Placeholders only anchor attached items, and names in the exclusion set keep
				// their own color.
				if (mesh.gameObject.name.Contains("placeholder") || _nonColoredBodyPartElements.Contains(mesh.gameObject.name)) continue;
				BodyMaterials.Add(mesh.material);
				mesh.material = BodyMaterials[BodyMaterials.Count - 1];
			}

			SkinnedMeshRenderer[] skinnedMeshes = GetComponentsInChildren<SkinnedMeshRenderer>(true);
			foreach (SkinnedMeshRenderer mesh in skinnedMeshes)
			{
				if (mesh.gameObject.name.Contains("placeholder")) continue;
				BodyMaterials.Add(mesh.material);
				mesh.material = BodyMaterials[BodyMaterials.Count - 1];
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			// Only the local hero's body reacts, so bodies showing other profiles do not follow
			// the local hero's inventory or stats.
			if (ListenToGameEvents && UserMainHero)
			{
				switch (gameEvent.Type)
				{
					case GameEventType.HeroInventoryChanged:
						UpdateItems();
						break;
					case GameEventType.HeroStatsChanged:
						// Stats changes can carry new body or hair colors, so both are reapplied
						// from the hero's body data.
						SetSkinColor(GameMaster.Hero.Body.GetBodyColor());
						SetHairColor(GameMaster.Hero.Body.GetHairColor());
						break;
					case GameEventType.PopupOpened:
					case GameEventType.PopupClosed:
					case GameEventType.ScreenChanged:
						ChangeBodyPartsVisibility();
						break;
				}
			}

			// The base handler runs for every event, whether or not the switch above acted on it.
			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			ChangeBodyPartsVisibility();

			TryUpdateHeroAnimation();

			base.OnEnable();
		}

		/// <summary>
		/// Runs the update now and then schedules itself again every
		/// SecondsBetweenUpdateHeroAnimation seconds with this as creator. The loop only ends when
		/// OnDisable removes jobs by creator.
		/// </summary>
		private void TryUpdateHeroAnimation()
		{
			UpdateHeroAnimation();

			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(GameMaster.Flags.SecondsBetweenUpdateHeroAnimation, TryUpdateHeroAnimation, this));
		}

		#endregion

		#region Visual

		/// <summary>
		/// The getter is true if any non-null helm part is active. The setter toggles every part
		/// and also saves the choice in GameplaySettings.
		/// </summary>
		public bool ShowHelm
		{
			get
			{
				if (_helmParts == null)
				{
					return false;
				}
				for (int i = 0; i < _helmParts.Length; i++)
				{
					if (_helmParts[i] != null && _helmParts[i].activeSelf)
						return true;
				}

				return false;
			}

			set
			{
				for (int i = 0; i < _helmParts.Length; i++)
				{
					if (_helmParts[i] != null)
					{
						_helmParts[i].ChangeActive(value);
					}
				}

				GameplaySettings.ShowHeroHelm.Set(value);
			}
		}

		/// <summary>
		/// Toggles the helm without saving, so screens that force the helm on do not overwrite the
		/// player's saved preference.
		/// </summary>
		public void EnableDisableHelmWithoutChangingSettings(bool enable)
		{
			if (_helmParts == null)
			{
				return;
			}

			for (int i = 0; i < _helmParts.Length; i++)
			{
				if (_helmParts[i] != null)
				{
					_helmParts[i].ChangeActive(enable);
				}
			}
		}

		private void ChangeBodyPartsVisibility()
		{
			var screen = GameMaster.Switcher.CurrentScreen;
			var popup = PopupManager.Instance.CurrentPopupType();
			// With AnimatingHeroAvatar on, a Battle screen and no LevelUp or HeroProfile popup
			// gives hideAvatar true, and the non-avatar parts are hidden. On MainHero the parts
			// stay shown. With the setting off, they are never hidden.
			bool hideAvatar = GameplaySettings.AnimatingHeroAvatar.Get() && screen != SceneSwitcher.GameplayScreen.MainHero && screen != SceneSwitcher.GameplayScreen.HeroProfile && popup != PopupType.LevelUp && popup != PopupType.HeroProfile && screen != SceneSwitcher.GameplayScreen.PvpVictoryScreen;

			for (int i = 0; i < _nonAvatarParts.Length; i++)
			{
				_nonAvatarParts[i].ChangeActive(!hideAvatar);
			}

			// show/hide helmet
			if (_helmParts == null)
			{
				return;
			}

			// The helm is forced on in the listed battle screens and in HeroProfile and hidden on
			// every other screen, except MainHero, which uses the saved setting.
			var forceShowHelm = screen == SceneSwitcher.GameplayScreen.Battle
				|| screen == SceneSwitcher.GameplayScreen.BossBattle
				|| screen == SceneSwitcher.GameplayScreen.SurvivalBattle
				|| screen == SceneSwitcher.GameplayScreen.DailyDungeonBattle
				|| screen == SceneSwitcher.GameplayScreen.DailyDemonBattle
				|| screen == SceneSwitcher.GameplayScreen.PowerTrialBattle
				|| screen == SceneSwitcher.GameplayScreen.HeroProfile
				|| screen == SceneSwitcher.GameplayScreen.ArenaBattle
				|| screen == SceneSwitcher.GameplayScreen.EventBossBattle
				|| screen == SceneSwitcher.GameplayScreen.BossChallengeBattle;

			if (screen == SceneSwitcher.GameplayScreen.MainHero)
			{
				forceShowHelm = GameplaySettings.ShowHeroHelm.Get();
			}

			EnableDisableHelmWithoutChangingSettings(forceShowHelm);
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Finds the transforms of the body parts that are placeholders
		/// and puts them in the BodyParts, dictionary by their parent names.
		/// </summary>
		/// <param name="t">The transform that is just there to get searched through.</param>
		protected virtual void FindBodyParts(Transform t)
		{
			// Depth-first scan of the whole subtree. Each placeholder is keyed by its lowercased
			// parent name, and a later duplicate overwrites an earlier one. The placeholder's
			// MeshRenderer sorting order is stored under the same key for SetSpriteOrder.
			if (t == null)
			{
				return;
			}

			foreach (Transform child in t)
			{
				if (child == null)
				{
					continue;
				}

				if (child.name.Contains("placeholder"))
				{
					string parent = child.transform.parent.name.ToLower();
					BodyParts[parent] = child;
					MeshRenderer mr = child.GetComponent<MeshRenderer>();
					if (mr != null)
					{
						_order[parent] = mr.sortingOrder;
					}
					else Log.Message(MessageType.Warning, "no mesh renderer for body part: " + parent);
				}
				FindBodyParts(child);
			}
		}

		/// <summary>
		/// Builds BodyParts once. Later calls return early, so placeholders added to the hierarchy
		/// after the first scan are not found.
		/// </summary>
		private void CheckBodyParts()
		{
			if (BodyParts != null || transform == null)
			{
				return;
			}

			BodyParts = new Dictionary<string, Transform>();
			FindBodyParts(transform);
		}

		/// <summary>
		/// Hangs a new body part on the hierarchy.
		/// </summary>
		/// <param name="itemTransform">The item selected to put on.</param>
		/// <param name="quality">Rarity</param>
		/// <returns>Returns the transform just instantiated and attached.</returns>
		private List<GameObject> EquipItem(GameObject itemTransform, GearItem.ItemQuality quality)
		{
			// Unity's overloaded null check on this also catches a destroyed component, whose
			// callbacks may still arrive after destruction.
			if (this == null || this.Destroyed() || itemTransform == null)
			{
				return null;
			}

			CheckBodyParts();

			GameObject obj = Instantiate(itemTransform, Vector3.zero, Quaternion.identity);
			if (obj == null)
			{
				return null;
			}

			Transform clone = obj.transform;
			if (clone == null)
			{
				return null;
			}

			clone.SetLayer(gameObject.layer);

			// Only once the hero's UpdateTimestamp is positive are the local hero's stats copied
			// over the values from SetHeroCharacteristics.
			if (UserMainHero && GameMaster.Hero.UpdateTimestamp > 0)
			{
				Race = GameMaster.Hero.Stats.Race;
				FightingClass = GameMaster.Hero.Stats.FightingClass;
				Gender = GameMaster.Hero.Stats.Gender;
			}

			// For race R, gender G and class C the key is "R_G_C", matched case-insensitively
			// against the clone's direct children.
			string equipmentType = Race + "_" + Gender + "_" + FightingClass;

			Transform categoryTransform = null;
			for (int i = 0; i < clone.childCount; i++)
			{
				Transform categ = clone.GetChild(i);
				if (categ == null)
				{
					continue;
				}

				if (categ.name.Equals(equipmentType, StringComparison.OrdinalIgnoreCase))
				{
					categoryTransform = categ;
					break;
				}
			}

			// this is allowed and also affects if an item is not supposed to be equipped by a player due to missing data
			// so for example: wand is not for warriors, so warrior wont equip the wand even if the item is realy equipped
			if (categoryTransform == null)
			{
				Destroy(clone.gameObject);
				return null;
			}

			// Each slot child of the matching category is queued. With HeroReversedSlots set and a
			// placeholder named "<slot>-reversed" present, a copy is made directly under that
			// placeholder and renamed, so the loop below finds it by the same key rule.
			List<Transform> parts = new List<Transform>();
			foreach (Transform slot in categoryTransform)
			{
				parts.Add(slot);
				if (GameMaster.Flags.HeroReversedSlots)
				{
					string reverseName = slot.gameObject.name + "-reversed";
					if (BodyParts != null && BodyParts.ContainsKey(reverseName.ToLower()))
					{
						var cloneItem = Instantiate(slot, BodyParts[reverseName.ToLower()]);
						cloneItem.gameObject.name = reverseName;
						parts.Add(cloneItem.transform);
					}
				}
			}

			List<GameObject> behaviours = new List<GameObject>();

			// attach the slot under the correct parent in the hierarchy
			foreach (Transform it in parts)
			{
				if (it == null || it.gameObject == null || it.parent == null || BodyParts == null)
				{
					continue;
				}

				// Look items and forced items pass Unknown, so the quality indicator never filters
				// them out.
				if (quality != GearItem.ItemQuality.Unknown)
				{
					var qualityIndicator = it.gameObject.GetComponent<ItemQualityIndicator>();
					if (qualityIndicator != null && !qualityIndicator.ShowForQuality(quality))
					{
						// this quality should have not this kind of visual indicator
						continue;
					}
				}

				// A slot child attaches only if its lowercased name equals the lowercased parent
				// name of some placeholder.
				string key = it.gameObject.name.ToLower();
				if (BodyParts.ContainsKey(key))
				{
					Vector3 originalPosition = it.localPosition;
					Vector3 originalScale = it.localScale;
					Quaternion originalRotation = it.localRotation;

					// Reversed copies are mirrored by negating the z Euler angle of their prefab
					// rotation.
					if (GameMaster.Flags.HeroReversedSlots && key.Contains("-reversed"))
					{
						var eulerAngles = originalRotation.eulerAngles;
						eulerAngles.z *= -1f;
						originalRotation = Quaternion.Euler(eulerAngles);
					}

					// Assigning parent keeps world values, so the scale is restored and the
					// position is rebuilt from the placeholder plus the prefab's local offset. The
					// rotation is composed onto the placeholder's rotation.
					it.parent = BodyParts[key];
					it.localScale = originalScale;

					it.position = it.parent.position;
					it.localPosition += originalPosition;
					it.rotation = it.parent.rotation * originalRotation;

					// This must run before the rename below, because SetSpriteOrder looks up
					// _order by the unprefixed lowercased name.
					SetSpriteOrder(it.gameObject);

					it.gameObject.name = ITEM_PREFIX + it.gameObject.name;

					foreach (Transform v in it)
					{
						if (v == null)
						{
							continue;
						}

						// Children whose names contain "mask" are reset to an identity local
						// transform so they line up exactly with their part.
						if (v.name.IndexOf("mask", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							v.localScale = Vector3.one;
							v.localRotation = Quaternion.identity;
							v.localPosition = Vector3.zero;
						}
					}

					behaviours.Add(it.gameObject);
				}
				else
				{
					Log.Message(MessageType.Debug, "!!! missing body part: " + it.gameObject.name + "!!!");
				}
			}

			// Attached parts survive because they were moved under placeholders; the clone root
			// and any unmatched children are destroyed.
			Destroy(clone.gameObject);
			return behaviours;
		}

		/// <summary>
		/// Sets the body item order from Animator component parameters.
		/// </summary>
		/// <param name="part">The item which order will be set.</param>
		protected virtual void SetSpriteOrder(GameObject part)
		{
			// Expects _order to hold the part's lowercased name. FindBodyParts records it only for
			// placeholders with a MeshRenderer, and the dictionary indexer throws
			// KeyNotFoundException otherwise.
			SpriteRenderer spriteRenderer = part.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				spriteRenderer.sortingOrder = _order[part.name.ToLower()];
			}
			else
			{
				Log.Message(MessageType.Warning, "no sprite renderer int part: " + part.name);
			}

			// Newly attached parts take the stored skin and hair colors, so they match colors set
			// before the load finished.
			ColoredItemBehaviour footColor = part.GetComponent<ColoredItemBehaviour>();
			if (footColor != null && SkinColor != null)
			{
				footColor.UpdateColor(SkinColor.Value);
			}

			ColoredHairBehaviour hairColor = part.GetComponent<ColoredHairBehaviour>();
			if (hairColor != null && HairColor != null)
			{
				hairColor.UpdateColor(HairColor.Value);
			}
		}

		/// <summary>
		/// Equips a normal equipment item to the hero.
		/// </summary>
		/// <param name="part">Part</param>
		/// <param name="itemTransform">Item to equip.</param>
		private void EquipNormalItem(LoadingPart part, GameObject itemTransform)
		{
			// The slot's old objects are destroyed first. The entry is stored even when EquipItem
			// returns null, so the slot counts as holding this ID and UpdateItems does not request
			// it again.
			if (part == null)
			{
				return;
			}

			RemoveItem(part.Slot);

			part.GameObjects = EquipItem(itemTransform, part.Quality);

			_equippedItems[part.Slot] = part;
		}
		#endregion

		#region Dress
		private void RemoveItem(GearItem.EquipSlot slot)
		{
			LoadingPart loadingPart;
			if (!_equippedItems.TryGetValue(slot, out loadingPart) || loadingPart == null || loadingPart.GameObjects == null)
			{
				return;
			}

			for (var i = 0; i < loadingPart.GameObjects.Count; ++i)
			{
				var itemGameObject = loadingPart.GameObjects[i];
				Destroy(itemGameObject);
			}

			_equippedItems.Remove(slot);
		}

		public static void SetFakeItemCreateion(CreateFakeItemObject createDelegate)
		{
		}

		public static void SetFakeBodyElementCreation(CreateFakeLookItemObject onCreateFakeLookItemObject)
		{
		}

		/// <summary>
		/// The local hero's gear comes from GameMaster.Hero, and other profiles come from the
		/// world's profile item cache.
		/// </summary>
		private Dictionary<GearItem.EquipSlot, GearItem> GetEquippedItems()
		{
			if (UserMainHero || ProfileID == GameMaster.Hero.ID )
			{
				return GameMaster.Hero.Gear.GetAllEquippedItems();
			}

			return GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(ProfileID);
		}

		public void RemoveAllItems()
		{
			// The keys are copied because RemoveItem removes entries from _equippedItems while
			// this loop runs.
			var slots = new List<GearItem.EquipSlot>(_equippedItems.Keys);
			for (var i = 0; i < slots.Count; ++i)
			{
				RemoveItem(slots[i]);
			}
			// Refreshes the animation because shield parents may now be empty.
			UpdateHeroAnimation();
		}

		/// <summary>
		/// Reads the hierarchy, not item data, so a shield counts only once its parts are attached
		/// under a shield parent.
		/// </summary>
		private bool HasShield()
		{
			if (_shieldParents == null)
			{
				return false;
			}
			for (int i = 0; i < _shieldParents.Length; ++i)
			{
				if (_shieldParents[i] != null && _shieldParents[i].childCount > 0)
				{
					return true;
				}
			}
			return false;
		}

		public void UpdateHeroAnimation()
		{
			if (HeroIdleStateMachine == null)
			{
				AssignHeroIdleStateMachine();
				
				if (HeroIdleStateMachine == null)
				{
					return;
				}
			}

			UpdateHeroAnimationInner();
		}

		private void UpdateHeroAnimationInner()
		{
			UpdateHeroAnimationType();
			// ChooseAnimation is called only when the off-hand type differs from the one last
			// applied.
			if (_offHandAnimationCache != HeroIdleStateMachine.OffHandAnimation)
			{
				UpdateAnimationAndCachedState();
			}
		}

		private void UpdateHeroAnimationType()
		{
			GearItem leftItem = null;
			// A null profile item dictionary leaves leftItem null, which gives NoOffHand.
			if (!UserMainHero && ProfileID != GameMaster.Hero.ID)
			{
				Dictionary<GearItem.EquipSlot, GearItem> dictionary = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(ProfileID);
				if (dictionary != null)
				{
					dictionary.TryGetValue(GearItem.EquipSlot.OffHand, out leftItem);
				}
			}
			else
			{
				leftItem = GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.OffHand);
			}

			if (leftItem == null)
			{
				HeroIdleStateMachine.OffHandAnimation = HeroIdleStateMachine.OffHandAnimationType.NoOffHand;
			}
			else
			{
				// An off-hand item with nothing attached under the shield parents gives Weapon;
				// the delayed and periodic refreshes re-evaluate after parts are attached.
				HeroIdleStateMachine.OffHandAnimation = HasShield() ? HeroIdleStateMachine.OffHandAnimationType.Shield : HeroIdleStateMachine.OffHandAnimationType.Weapon;
			}
		}

		private void UpdateAnimationAndCachedState()
		{
			_offHandAnimationCache = HeroIdleStateMachine.OffHandAnimation;
			if (Animator != null && Animator.gameObject.activeInHierarchy)
			{
				HeroIdleStateMachine.ChooseAnimation(Animator);
			}
		}

		/// <summary>
		/// Rebind resets the animator's state, then the off-hand animation is chosen again.
		/// </summary>
		public void ResetHeroAnimation()
		{
			if (Animator != null)
			{
				Animator.Rebind();
				UpdateHeroAnimation();
				
				Log.Message(MessageType.Debug, "AV: Hero animator restarted.");
			}
		}

		private void AssignHeroIdleStateMachine()
		{
			if (Animator != null && Animator.enabled && Animator.gameObject.activeInHierarchy)
			{
				HeroIdleStateMachine = Animator.GetBehaviour<HeroIdleStateMachine>();
				if (HeroIdleStateMachine == null)
				{
					Log.Message(MessageType.Warning, "Hero animator doesn't have hero idle state machine");
				}
			}
		}

		/// <summary>
		/// Updates the armor item on the hero dress.
		/// </summary>
		public void UpdateItems()
		{
			if (GameMaster.Hero == null)
			{
				return;
			}
			if (CheckScreen)
			{
				if (GameMaster.Switcher == null || GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BarberShop)
				{
					return;
				}
			}
			Dictionary<GearItem.EquipSlot, GearItem> allItems = GetEquippedItems();
			// Walks every slot value. Empty slots are cleared, and slots already holding the same
			// ID are skipped. Any other slot gets a load request, and its callback equips only if
			// the slot still holds that ID when the prefab arrives.
			var enumValues = Enum.GetValues(typeof(GearItem.EquipSlot));
			for (var index = 0; index < enumValues.Length; index++)
			{
				var item = (GearItem.EquipSlot) enumValues.GetValue(index);
				GearItem gearItem;
				if (!allItems.TryGetValue(item, out gearItem) || gearItem == null)
				{
					RemoveItem(item);
					continue;
				}
				LoadingPart inUse;
				if (_equippedItems.TryGetValue(item, out inUse) && inUse != null && inUse.ID == gearItem.ID)
				{
					continue;
				}

				var loadingPart = new LoadingPart
				{
					ID = (int) gearItem.ID,
					Slot = item,
					Quality = gearItem.Quality,
				};

				// False when an identical request is already waiting, so no second load is issued
				// for it.
				if (!AddUpdatingPart(loadingPart))
				{
					continue;
				}

				ResourceLoader.GetItemPrefab(gearItem, (GameObject itemObject, Action onFinished) =>
				{
					// Equip (only while the slot still holds this item), then leave the waiting
					// list, then check completion; reversing the last two would run the finished
					// callback while this part still counts as waiting.
					GearItem currentItem;
					if (GetEquippedItems().TryGetValue(loadingPart.Slot, out currentItem) && currentItem != null && (int) currentItem.ID == loadingPart.ID)
					{
						EquipNormalItem(loadingPart, itemObject);
					}
					RemoveWaitingLookPart(loadingPart);
					CheckAllUpdated();
					if (onFinished != null)
						onFinished();
				});
			}
		}

		/// <summary>
		/// A waiting entry matches on the same ID plus the same known Slot or the same known
		/// BodyElement. For example, gear ID 5 does not match a look request with ID 5, because
		/// that request's Slot is Unknown.
		/// </summary>
		private int GetWaitingPartIndex(LoadingPart part)
		{
			if (part == null)
			{
				return -1;
			}
			for (int i = 0, count = _waitingForParts.Count; i < count; ++i)
			{
				LoadingPart current = _waitingForParts[i];
				if (current.ID == part.ID)
				{
					if ((part.Slot != GearItem.EquipSlot.Unknown && part.Slot == current.Slot) || (part.BodyElement != HeroBody.Element.Unknown && part.BodyElement == current.BodyElement))
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Rejects requests that have neither a slot nor an element. For a duplicate it runs
		/// CheckAllUpdated before returning false.
		/// </summary>
		private bool AddUpdatingPart(LoadingPart part)
		{
			if (part.Slot == GearItem.EquipSlot.Unknown && part.BodyElement == HeroBody.Element.Unknown)
			{
				return false;
			}

			if (GetWaitingPartIndex(part) >= 0)
			{
				CheckAllUpdated();
				return false;
			}

			_waitingForParts.Add(part);
			return true;
		}

		private void RemoveWaitingLookPart(LoadingPart loadingPart)
		{
			int waitingIndex = GetWaitingPartIndex(loadingPart);
			if (waitingIndex < 0)
			{
				return;
			}
			_waitingForParts.RemoveAt(waitingIndex);
		}

		public void ForceUpdateItems()
		{
			UpdateItems();
		}

		/// <summary>
		/// Destroys the previous forced set and attaches the new one. Returns true if any part was
		/// attached. Forced parts are not tracked per slot, so UpdateItems and RemoveAllItems leave
		/// them in place.
		/// </summary>
		public bool ForceItems(IEnumerable<GameObject> items)
		{
			if (_forcedItems == null)
			{
				_forcedItems = new List<GameObject>();
			}

			for (int i = 0; i < _forcedItems.Count; ++i)
			{
				Destroy(_forcedItems[i]);
			}
			_forcedItems.Clear();

			if (items != null)
			{
				foreach (GameObject item in items)
				{
					List<GameObject> allParts = EquipItem(item, GearItem.ItemQuality.Unknown);
					if (allParts != null)
					{
						_forcedItems.AddRange(allParts);
					}
				}
			}

			return _forcedItems.Count > 0;
		}
		#endregion

		#region Look
		private void RemoveLookItems()
		{
			if (_lookItems.Count == 0)
			{
				return;
			}

			// The keys are copied because RemoveLookItem removes entries during the loop.
			List<HeroBody.Element> elements = new List<HeroBody.Element>(_lookItems.Keys);
			for (int i = 0; i < elements.Count; ++i)
			{
				RemoveLookItem(elements[i]);
			}
			_lookItems.Clear();
		}

		/// <summary>
		/// Parts are deactivated before Destroy because destruction is deferred to the end of the
		/// frame, which would let the old part render beside its replacement.
		/// </summary>
		private void RemoveLookItem(HeroBody.Element elementType)
		{
			LoadingPart bodyPart;
			if (!_lookItems.TryGetValue(elementType, out bodyPart))
			{
				return;
			}

			for (int i = 0; i < bodyPart.GameObjects.Count; ++i)
			{
				bodyPart.GameObjects[i].SetActive(false);
				Destroy(bodyPart.GameObjects[i]);
			}
			_lookItems.Remove(elementType);
		}

		/// <summary>
		/// Re-entrancy guard: a call made while an update is running only sets _updateLookAgain,
		/// and CheckAllUpdated then runs the update once more.
		/// </summary>
		public void ForceUpdateLook()
		{
			if (GameMaster.IsAppClosing())
			{
				return;
			}

			if (_isUpdatingLook)
			{
				_updateLookAgain = true;
				return;
			}

			_isUpdatingLook = true;
			RemoveLookItems();

			// Other profiles read their element indices from the cached profile; the local hero
			// and unset IDs use GameMaster.Hero.Body.
			if (!UserMainHero && ProfileID > 0)
			{
				HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(ProfileID);
				if (profile == null)
				{
					// Returns with _isUpdatingLook cleared so later look updates can run.
					_isUpdatingLook = false;
					return;
				}
				Array elements = Enum.GetValues(typeof(HeroBody.Element));
				for (var index = 0; index < elements.Length; index++)
				{
					var element = (HeroBody.Element) elements.GetValue(index);
				    int value = profile.GetElementIndex(element);
					// force is true, so every element is requested again even if its index is
					// unchanged.
					SetLookElement(element, value, true, true);
				}
			}
			else
			{
				Array elements = Enum.GetValues(typeof(HeroBody.Element));
				for (var index = 0; index < elements.Length; index++)
				{
					var element = (HeroBody.Element) elements.GetValue(index);
					int value = GameMaster.Hero.Body.GetElementIndex(element);
					SetLookElement(element, value, true, true);
				}
			}
		}

		/// <summary>
		/// Updates the body look for the current hero.
		/// </summary>
		/// <param name="loadingPart">Part</param>
		/// <param name="equipImmediately">Equip now or wait for batch equip</param>
		private void UpdateLook(LoadingPart loadingPart, bool equipImmediately = true, bool force = false)
		{
			if (loadingPart == null)
			{
				CheckAllUpdated();
				return;
			}
			// Check if the requested element type and the requested index are the same as the current ones
			LoadingPart inUse;
			// Skips only an unforced request whose nonzero ID equals the one already shown for
			// that element; ID 0 is always reloaded.
			if (_lookItems.TryGetValue(loadingPart.BodyElement, out inUse) && !force && inUse != null && loadingPart.ID != 0 && inUse.ID == loadingPart.ID && inUse.BodyElement == loadingPart.BodyElement)
			{
				return;
			}

			if (!AddUpdatingPart(loadingPart))
			{
				CheckAllUpdated();
				return;
			}

			// Returns early if the component was destroyed before the element finished loading.
			ResourceLoader.LoadBodyElement(loadingPart.BodyElement, loadingPart.ID, template => {
				if (this == null || this.Destroyed())
				{
					return;
				}

				Action equipAction = () => { EquipLookItem(loadingPart, template); };
				if (equipImmediately)
				{
					equipAction();
				}
				else
				{
					_bulkEquipActions.Add(equipAction);
				}

				// The part leaves the waiting list even when its attach was deferred, so
				// on-finished callbacks can run before EquipDelayedItems attaches it.
				RemoveWaitingLookPart(loadingPart);
				CheckAllUpdated();
			});
		}

		/// <summary>
		/// Runs the deferred attaches in the order their loads completed, then clears the queue.
		/// </summary>
		public void EquipDelayedItems()
		{
			foreach (Action delayedEquipAction in _bulkEquipActions)
			{
				delayedEquipAction();
			}
			_bulkEquipActions.Clear();
		}

		/// <summary>
		/// The old element is removed before the null check, so a null template leaves that element
		/// empty.
		/// </summary>
		private void EquipLookItem(LoadingPart loadingPart, GameObject itemTemplate)
		{
			if (loadingPart == null)
			{
				return;
			}

			RemoveLookItem(loadingPart.BodyElement);

			if (itemTemplate == null)
			{
				return;
			}

			List<GameObject> allParts = EquipItem(itemTemplate, GearItem.ItemQuality.Unknown);
			if (allParts != null)
			{
				loadingPart.GameObjects = allParts;
				_lookItems[loadingPart.BodyElement] = loadingPart;

				SetColors(loadingPart.GameObjects);
			}
		}

		/// <summary>
		/// Compares RGBA channels truncated to 0–255 integers. 0.5 and 0.501 both give 127 and
		/// count as equal, while 0.502 gives 128 and differs.
		/// </summary>
		protected bool SameColors(Color colorA, Color colorB)
		{
			for (int i = 0; i < 4; i++)
			{
				if ((int)(colorA[i] * 255) != (int)(colorB[i] * 255))
				{
					return false;
				}
			}

			return true;
		}

		private void SetColors(List<GameObject> objects)
		{
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject part = objects[i];

				if (SkinColor != null)
				{
					ColoredItemBehaviour footColor = part.GetComponent<ColoredItemBehaviour>();
					if (footColor != null)
					{
						footColor.UpdateColor(SkinColor.Value);
					}
				}

				if (HairColor != null)
				{
					ColoredHairBehaviour hairColor = part.GetComponent<ColoredHairBehaviour>();
					if (hairColor != null)
					{
						hairColor.UpdateColor(HairColor.Value);
					}
				}
			}
		}

		/// <summary>
		/// Tints every collected body material and every skin-colored look part. Gear parts pick up
		/// the color only when they are attached, through SetSpriteOrder.
		/// </summary>
		public virtual void SetSkinColor(Color color)
		{
			SkinColor = color;
			if (BodyMaterials != null)
			{
				for (int i = 0; i < BodyMaterials.Count; i++)
				{
					BodyMaterials[i].color = color;
				}
			}
			foreach (var bodyPart in _lookItems.Each())
			{
				var loadedPart = bodyPart.Value;
				foreach (var go in loadedPart.GameObjects.Each())
				{
					var colorItem = go.GetComponent<ColoredItemBehaviour>();
					if (colorItem != null)
					{
						if (SkinColor != null)
						{
							colorItem.UpdateColor(SkinColor.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only look parts are recolored here; body materials are not changed.
		/// </summary>
		public virtual void SetHairColor(Color color)
		{
			HairColor = color;

			foreach (var bodyPart in _lookItems.Each())
			{
				var loadedPart = bodyPart.Value;
				foreach (var go in loadedPart.GameObjects.Each())
				{
					if (go == null)
					{
						continue;
					}

					var colorItem = go.GetComponent<ColoredHairBehaviour>();
					if (colorItem == null)
					{
						continue;
					}
					if (HairColor != null)
					{
						colorItem.UpdateColor(HairColor.Value);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Runs the callback at once if nothing is waiting and not blocked. Otherwise it replaces
		/// any stored callback, which is then lost.
		/// </summary>
		public void ExecuteOnUpdateFinished(Action onFinished)
		{
			if (_waitingForParts.Count == 0 && !IsWaitingForPartsBlocked)
			{
				_onAllEquipped = null;
				if (onFinished != null)
				{
					onFinished();
				}
				return;
			}
			_onAllEquipped = onFinished;
			CheckAllUpdated();
		}

		/// <summary>
		/// Chains onto a stored callback so both run, older first. The combined action is then run
		/// now or stored, depending on whether anything is still waiting.
		/// </summary>
		public void PushExecuteOnUpdateFinished(Action onFinished)
		{
			if (_onAllEquipped != null)
			{
				Action oldAction = _onAllEquipped;
				_onAllEquipped = () =>
				{
					oldAction();
					onFinished();
				};
			}
			else
			{
				_onAllEquipped = onFinished;
			}
			ExecuteOnUpdateFinished(_onAllEquipped);
		}

		private void CheckAllUpdated()
		{
			if (_waitingForParts.Count == 0)
			{
				// The one-frame delay lets destroyed parts disappear and new ones settle before
				// HasShield reads the shield parents.
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, UpdateHeroAnimation, this));
			}

			// Every call clears the update flag, including calls from duplicate requests and from
			// completed gear loads, and a queued look update then runs at once.
			_isUpdatingLook = false;
			if (_updateLookAgain)
			{
				_updateLookAgain = false;
				ForceUpdateLook();
				GLog.Info("Force update look again is called one more time!");
			}

			if (IsWaitingForPartsBlocked || _waitingForParts.Count != 0 || _onAllEquipped == null)
			{
				return;
			}

			// The callback is cleared before it runs, so a callback that registers a new one keeps
			// it and is not itself run twice.
			Action onFinished = _onAllEquipped;
			_onAllEquipped = null;
			onFinished();
		}
	}
}
