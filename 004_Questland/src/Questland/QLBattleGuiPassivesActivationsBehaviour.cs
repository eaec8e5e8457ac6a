/*
 * Plays feedback when a passive effect activates: a pooled notification with the effect's icon,
 * and particle objects attached to the warrior. The _infos table maps effect types to asset names.
 * On Start, only the types carried by some warrior in the current battle are preloaded, and
 * RequestPassiveIcon events are answered from the same table. Spawned particles are tracked per
 * warrior and passive ID. They are destroyed when the passive deactivates or when an attack hit
 * leaves a participant dead. After each activation or deactivation OnEffectFinished is raised,
 * delayed by _activateAnimDuration seconds when an animation was shown.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLBattleGuiPassivesActivationsBehaviour : QLBattleGuiBehaviour, IPassivesNotificationView, IAttackView
	{
		[Serializable]
		public class PassiveInfo
		{
			public PassiveEffectType Type;

			public string ParticlesAsset;

			public string IconAsset;

			[NonSerialized]
			[HideInInspector]
			public GameObject ParticleTemplate;

			[NonSerialized]
			[HideInInspector]
			public GameObject IconTemplate;

			private Sprite _iconSprite;

			private QLPassiveEffectResourceBehaviour _particles;

			public bool SpawnEnemyTemplateOnHPBar
			{
				get
				{
					// This stays false until the particles asset has loaded and carries a
					// QLPassiveEffectResourceBehaviour.
					if (!(_particles != null))
					{
						return false;
					}
					return _particles.SpawnEnemyTemplateOnHPBar;
				}
			}

			public void Preload()
			{
				Log.Message(MessageType.Debug, "preloading passive effect: " + Type);
				ResourceLoader.LoadFromMixedGraphics(ParticlesAsset, ParticlesAsset, delegate(GameObject template)
				{
					ParticleTemplate = template;
					if (!(ParticleTemplate == null))
					{
						_particles = ParticleTemplate.GetComponent<QLPassiveEffectResourceBehaviour>();
					}
				}, false, false);
				ResourceLoader.LoadFromMixedGraphics(IconAsset, IconAsset, delegate(GameObject template)
				{
					IconTemplate = template;
					if (!(IconTemplate == null))
					{
						SpriteRenderer iconRenderer = IconTemplate.GetComponent<SpriteRenderer>();
						_iconSprite = ((iconRenderer != null) ? iconRenderer.sprite : null);
					}
				}, false, false);
			}

			public Sprite GetIcon()
			{
				return _iconSprite;
			}

			public GameObject GetParticles(bool ourHero)
			{
				if (!(_particles != null))
				{
					return null;
				}
				// Player warriors get the hero template; all others get the enemy template.
				return ourHero ? _particles.HeroTemplate : _particles.EnemyTemplate;
			}
		}

		/// <summary>
		/// Groups the particle objects spawned for one warrior ID and passive ID pair, so they can
		/// be destroyed together.
		/// </summary>
		private class ParticlesCreated
		{
			public int WarriorID;

			public int PassiveID;

			public readonly List<GameObject> CreatedObjects = new List<GameObject>();
		}

		[SerializeField]
		private GameObject _template;

		[SerializeField]
		private PassiveInfo[] _infos;

		private PassiveEventArgs _args;

		private Dictionary<PassiveEffectType, GameObject> _preloaded;

		/// <summary>
		/// Pool of finished notification objects. They are deactivated and reused before any new
		/// one is instantiated.
		/// </summary>
		private readonly List<GameObject> _templates = new List<GameObject>();

		private readonly List<ParticlesCreated> _createdParticles = new List<ParticlesCreated>();

		[SerializeField]
		private float _activateAnimDuration = 1f;

		/// <summary>
		/// Raised with the last stored event args, so it reports the most recent activation or
		/// deactivation.
		/// </summary>
		public event EventHandler<PassiveEventArgs> OnEffectFinished;

		protected override void Awake()
		{
			ListenToEvents(new GameEventType[1] { GameEventType.RequestPassiveIcon });
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
			case GameEventType.RequestPassiveIcon:
			{
				PassiveEffectType type = (PassiveEffectType)gameEvent.Parameter;
				PassiveInfo passiveAnimInfo = GetPassiveAnimInfo(type);
				if (passiveAnimInfo != null)
				{
					GameMaster.Events.Rise(GameEventType.PassiveIconSprite, new PassiveEfectSpriteParam
					{
						Effect = type,
						Sprite = passiveAnimInfo.GetIcon()
					});
				}
				break;
			}
			}
			base.OnGameEvent(gameEvent);
		}

		protected override void OnDisable()
		{
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			base.OnDisable();
		}

		private void Start()
		{
			PreloadAllAssets();
		}

		/// <summary>
		/// Collects the distinct effect types of all warriors' passives, then preloads only the
		/// infos with a matching type. Infos whose type no warrior carries at Start are not loaded
		/// here.
		/// </summary>
		private void PreloadAllAssets()
		{
			List<IWarriorModel> allWarriors = GameMaster.World.CurrentBattleInfo.GetAllWarriors();
			HashSet<PassiveEffectType> hashSet = new HashSet<PassiveEffectType>();
			if (allWarriors != null)
			{
				for (int i = 0; i < allWarriors.Count; i++)
				{
					List<IPassiveEffectModel> allPassiveEffects = allWarriors[i].GetAllPassiveEffects();
					if (allPassiveEffects == null)
					{
						continue;
					}
					for (int j = 0; j < allPassiveEffects.Count; j++)
					{
						hashSet.Add(allPassiveEffects[j].Stats.Effect);
					}
				}
			}
			for (int k = 0; k < _infos.Length; k++)
			{
				PassiveInfo passiveInfo = _infos[k];
				if (hashSet.Contains(passiveInfo.Type))
				{
					_infos[k].Preload();
				}
			}
		}

		private bool ShowAnimation(IWarriorModel warrior, IPassiveEffectModel passive, bool particlesOnly)
		{
			if (warrior == null || passive == null)
			{
				return false;
			}
			PassiveInfo passiveAnimInfo = GetPassiveAnimInfo(passive.Stats.Effect);
			if (passiveAnimInfo == null)
			{
				// A stored server type of 0 logs a warning; any other value logs an error.
				Log.Message((GameplaySettings.StoredServerType.Get() != 0) ? MessageType.Error : MessageType.Warning, "missing passive effect activation info, type: " + passive.Stats.Effect);
				return false;
			}
			// With particlesOnly set, no notification is shown; particles are still spawned.
			if (!particlesOnly)
			{
				QLPassiveNotificationBehaviour notification = GetOrCreateFromTemplate();
				if (notification != null)
				{
					notification.Setup(passiveAnimInfo.GetIcon(), true, AnimationFinished);
				}
			}
			GameObject particles = passiveAnimInfo.GetParticles(warrior.IsPlayer);
			if (particles != null)
			{
				WarriorCustomData warriorCustomData = warrior.CustomData as WarriorCustomData;
				if (warriorCustomData != null)
				{
					// Particles are parented to the warrior's GameObject, so they move with it.
					GameObject particlesObject = UnityEngine.Object.Instantiate(particles, warriorCustomData.GameObject.transform);
					if (particlesObject == null)
					{
						return false;
					}
					AddCreatedParticles(warrior, passive, particlesObject);
					Transform particlesTransform = particlesObject.transform;
					// The HP bar option sets a world position. Otherwise a zero local position
					// puts the particles at the warrior's origin. Rotation and scale are reset in
					// both cases.
					if (passiveAnimInfo.SpawnEnemyTemplateOnHPBar)
					{
						particlesTransform.position = warriorCustomData.HPBarPosition();
					}
					else
					{
						particlesTransform.localPosition = Vector3.zero;
					}
					particlesTransform.localRotation = Quaternion.identity;
					particlesTransform.localScale = Vector3.one;
				}
			}
			// Returns true even when there was no particle template or custom data, so the caller
			// still waits the full delay.
			return true;
		}

		/// <summary>
		/// Finds the entry for this warrior ID and passive ID, creating one on first use, then
		/// appends the new object to it.
		/// </summary>
		private void AddCreatedParticles(IWarriorModel warrior, IPassiveEffectModel passive, GameObject particles)
		{
			if (warrior == null || passive == null || !(particles != null))
			{
				return;
			}
			ParticlesCreated particlesCreated = null;
			for (int i = 0; i < _createdParticles.Count; i++)
			{
				ParticlesCreated entry = _createdParticles[i];
				if (entry.WarriorID == warrior.InitialStats.ID && entry.PassiveID == passive.Stats.ID)
				{
					particlesCreated = entry;
					break;
				}
			}
			if (particlesCreated == null)
			{
				particlesCreated = new ParticlesCreated
				{
					WarriorID = warrior.InitialStats.ID,
					PassiveID = passive.Stats.ID
				};
				_createdParticles.Add(particlesCreated);
			}
			particlesCreated.CreatedObjects.Add(particles);
		}

		/// <summary>
		/// With passiveID null, any entry for the warrior matches. The objects of the first
		/// matching entry are destroyed and the entry is removed. The break right after RemoveAt
		/// keeps the index shift from affecting the loop.
		/// </summary>
		private void DeleteCreatedParticles(int warriorID, int? passiveID = null)
		{
			for (int i = 0; i < _createdParticles.Count; i++)
			{
				ParticlesCreated particlesCreated = _createdParticles[i];
				if (particlesCreated.WarriorID != warriorID || (passiveID.HasValue && particlesCreated.PassiveID != passiveID.Value))
				{
					continue;
				}
				for (int j = 0; j < particlesCreated.CreatedObjects.Count; j++)
				{
					UnityEngine.Object.Destroy(particlesCreated.CreatedObjects[j]);
				}
				_createdParticles.RemoveAt(i);
				break;
			}
		}

		private void EffectAnimationFinished()
		{
			if (this.OnEffectFinished != null)
			{
				this.OnEffectFinished(this, _args);
			}
		}

		private PassiveInfo GetPassiveAnimInfo(PassiveEffectType type)
		{
			for (int i = 0; i < _infos.Length; i++)
			{
				PassiveInfo passiveInfo = _infos[i];
				if (passiveInfo.Type == type)
				{
					return passiveInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// Takes the oldest pooled object first and instantiates from _template only when the pool
		/// is empty. An object without the notification component is destroyed and yields null.
		/// </summary>
		private QLPassiveNotificationBehaviour GetOrCreateFromTemplate()
		{
			GameObject notificationObject = null;
			if (_templates.Count > 0)
			{
				notificationObject = _templates[0];
				_templates.RemoveAt(0);
			}
			if (notificationObject == null)
			{
				notificationObject = UnityEngine.Object.Instantiate(_template, base.transform);
			}
			if (notificationObject == null)
			{
				return null;
			}
			QLPassiveNotificationBehaviour notification = notificationObject.GetComponent(typeof(QLPassiveNotificationBehaviour)) as QLPassiveNotificationBehaviour;
			if (notification == null)
			{
				UnityEngine.Object.Destroy(notificationObject);
				return null;
			}
			notification.gameObject.Activate();
			return notification;
		}

		/// <summary>
		/// Called by a notification when it finishes. The object goes back to the pool, inactive.
		/// </summary>
		public void AnimationFinished(GameObject sender)
		{
			_templates.Add(sender);
			sender.Deactivate();
		}

		public void Clear()
		{
			// Drops every subscriber to OnEffectFinished.
			this.OnEffectFinished = null;
		}

		public void HandlePassiveActivated(object sender, PassiveEventArgs args)
		{
			_args = args;
			// Enemy warriors get particles only; player warriors also get the notification.
			if (ShowAnimation(_args.Warrior, _args.Passive, !_args.Warrior.IsPlayer))
			{
				// The job is created with this object as creator, so RemoveDelayedJobByCreator in
				// OnDisable removes it before it fires.
				GameMaster.Jobs.AddJob(Job.CreateDelayedSec(_activateAnimDuration, EffectAnimationFinished, this));
			}
			else
			{
				// When nothing was shown, listeners are notified at once.
				EffectAnimationFinished();
			}
		}

		public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
		{
			_args = args;
			if (_args != null && _args.Warrior != null && _args.Passive != null)
			{
				DeleteCreatedParticles(args.Warrior.InitialStats.ID, args.Passive.Stats.ID);
			}
			// Listeners are notified even when the args lack a warrior or passive and no particles
			// were deleted.
			EffectAnimationFinished();
		}

		public void HandleAttackPerforming(object sender, AttackEventArgs e)
		{
		}

		public void HandleAttackHit(object sender, AttackEventArgs e)
		{
			if (e != null && e.Flow != null)
			{
				// Heal particles are handled before dead warriors' particles are cleared.
				HandlePassiveHeal(e.Attack, e.Flow.BattleInfo());
				HandleDead(e.Attack, e.Flow.BattleInfo());
			}
		}

		/// <summary>
		/// Reacts only to Wait attacks whose attacker heals for more than zero. It spawns
		/// particles, without a notification, for the attacker's first HealPct or HealVal passive.
		/// </summary>
		private void HandlePassiveHeal(IAttackModel attack, BattleInfo battleInfo)
		{
			if (attack != null)
			{
				if (attack.Type != AttackType.Wait || battleInfo == null)
				{
					return;
				}
				AttackerInfo attacker = attack.GetAttacker();
				if (attacker.Heal <= 0)
				{
					return;
				}
				IWarriorModel attacker2 = battleInfo.GetAttacker(attack);
				List<IPassiveEffectModel> allPassiveEffects = attacker2.GetAllPassiveEffects();
				if (allPassiveEffects != null)
				{
					for (int i = 0; i < allPassiveEffects.Count; i++)
					{
						IPassiveEffectModel passiveEffectModel = allPassiveEffects[i];
						if (passiveEffectModel.Stats.Effect == PassiveEffectType.HealPct || passiveEffectModel.Stats.Effect == PassiveEffectType.HealVal)
						{
							ShowAnimation(attacker2, passiveEffectModel, true);
							break;
						}
					}
				}
			}
		}

		private void HandleDead(IAttackModel attack, BattleInfo battleInfo)
		{
			if (attack == null)
			{
				return;
			}
			List<ParticipantInfo> allParticipants = attack.GetAllParticipants();
			if (allParticipants == null)
			{
				return;
			}
			// Every participant found dead has all of its tracked particles removed, whatever the
			// passive.
			for (int i = 0; i < allParticipants.Count; i++)
			{
				IWarriorModel warrior = battleInfo.GetWarrior(allParticipants[i].ID);
				if (warrior != null && !warrior.IsAlive)
				{
					DeleteCreatedParticles(warrior.InitialStats.ID);
				}
			}
		}
	}
}
