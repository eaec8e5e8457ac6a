/*
 * Pools battle GameObjects for reuse between battles, but only while GameMaster.Flags.CacheBattle
 * is on. Monsters are keyed by int graphics ID, HUD elements by string name and skills by int ID.
 * Alongside them it keeps one battle template and decoration pair. Add* registers a freshly
 * created object as in use. Get* hands out the first free entry after resetting its components, or
 * clones the list's first entry when all are taken. AfterBattle marks everything free and
 * deactivates it for the next battle, Clear destroys the whole cache, and Preload fills
 * TemporaryResources once until ClearTemporaryResources resets it.
 */
#region

using System;
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Tornelia.Stone;

#endregion

namespace Questland
{
	public class BattleCache
	{
		/// <summary>
		/// Monster pool keyed by graphics ID. The first object added for an ID stays at list[0] and
		/// is the source for every later clone.
		/// </summary>
		private readonly Dictionary<int, List<CachedObject>> _monsters = new Dictionary<int, List<CachedObject>>();

		/// <summary>
		/// HUD pool keyed by element name. Clear empties this map without calling Destroy on its
		/// objects, unlike the monster and skill maps.
		/// </summary>
		private readonly Dictionary<string, List<CachedObject>> _guiElements = new Dictionary<string, List<CachedObject>>();

		private readonly Dictionary<int, List<CachedObject>> _skills = new Dictionary<int, List<CachedObject>>();

		public readonly TemporaryResources TemporaryResources = new TemporaryResources();

		/// <summary>
		/// InUse is set when an entry is added or handed out by a Get* method. AfterBattle sets it
		/// back to false, which makes the entry eligible for reuse or for the Clean/ClearUnused
		/// methods.
		/// </summary>
		private class CachedObject
		{
			public GameObject GameObject;
			public bool InUse;
		}

		/// <summary>
		/// Kept as a pair: Clear drops both, and GetBattleObjects returns them only when the
		/// decoration's GraphicID matches the request.
		/// </summary>
		private GameObject _battleTemplate;
		private BattleDecorationBehaviour _decoration;

		public void SwitchedToScreen()
		{
			CallGuard.Invoke(Clear);
		}

		/// <summary>
		/// With caching off nothing is stored. An existing pair is cleared first, which destroys
		/// the old template along with every pooled monster and skill before the new pair is kept.
		/// </summary>
		public void AddBattleObjects(GameObject battleTemplate, BattleDecorationBehaviour decoration)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return;
			}

			if (_battleTemplate != null || _decoration != null)
			{
				CallGuard.Invoke(Clear);
			}
			Log("add new decoration and template");
			_battleTemplate = battleTemplate;
			_decoration = decoration;
		}

		/// <summary>
		/// Also resets TemporaryResources and the preload flag, so the next Preload loads again.
		/// Null entries and already destroyed objects are skipped rather than passed to Destroy.
		/// </summary>
		public void Clear()
		{
			Log("clear");
			ClearTemporaryResources();

			//purge monsters
			foreach (List<CachedObject> l in _monsters.Values)
			{
				for (int j = 0; j < l.Count; j++)
				{
					var cache = l[j];
					if (cache == null)
					{
						continue;
					}
					GameObject monster = cache.GameObject;
					if (monster == null)
					{
						continue;
					}
					Object.Destroy(monster);
				}
			}
			_monsters.Clear();

			//purge skills
			foreach (List<CachedObject> l in _skills.Values)
			{
				for (int j = 0; j < l.Count; j++)
				{
					CachedObject cache = l[j];
					if (cache == null)
					{
						continue;
					}
					GameObject skill = cache.GameObject;
					if (skill == null)
					{
						continue;
					}
					Object.Destroy(skill);
				}
			}
			_skills.Clear();

			//hud purge
			_guiElements.Clear();

			//deactivate base stuff
			if (_battleTemplate == null)
			{
				_decoration = null;
				return;
			}
			_battleTemplate.Deactivate();
			Object.Destroy(_battleTemplate);
			_battleTemplate = null;
			_decoration = null;
		}

		/// <summary>
		/// Both outputs are null unless caching is on, both objects are stored and the GraphicIDs
		/// agree. For example, a stored decoration with GraphicID 7 is returned for a request of 7,
		/// but a request of 8 yields two nulls.
		/// </summary>
		public void GetBattleObjects(int decorationGraphicID, out GameObject battleTemplate, out BattleDecorationBehaviour decoration)
		{
			if (!GameMaster.Flags.CacheBattle.Get() || 
			    _decoration == null || 
			    _battleTemplate == null || 
			    _decoration.GraphicID != decorationGraphicID)
			{
				battleTemplate = null;
				decoration = null;
				return;
			}
			Log("getting battle decoration and template");
			battleTemplate = _battleTemplate;
			decoration = _decoration;
		}

		/// <summary>
		/// Passing false, or having no template, falls through to a full Clear. Otherwise the
		/// template survives, deactivated, for the next battle.
		/// </summary>
		public void AfterBattle(bool cache)
		{
			if (!cache)
			{
				CallGuard.Invoke(Clear);
				return;
			}

			if (_battleTemplate == null)
			{
				CallGuard.Invoke(Clear);
				return;
			}

			//reset monsters
			if (GameMaster.Flags.CacheBattle.Get())
			{
				Log("un-parenting monsters");
				foreach (List<CachedObject> l in _monsters.Values)
				{
					for (int j = 0; j < l.Count; j++)
					{
						CachedObject cachedObject = l[j];
						cachedObject.InUse = false;
						cachedObject.GameObject.Deactivate();
						// Unparenting with worldPositionStays false takes the monster out of the
						// template's hierarchy. GetMonster later reparents it under the new
						// battle's parent.
						cachedObject.GameObject.transform.SetParent(null, false);
					}
				}
			}
			else
			{
				// With caching off, monsters are not pooled, so the ones under the template's
				// ForestBattleBehaviour are destroyed instead.
				var battleRoot = _battleTemplate.GetComponentInChildren<ForestBattleBehaviour>(true);
				if (battleRoot != null)
					battleRoot.DestroyAllMonsters();
			}

			//reset hud elements
			if (GameMaster.Flags.CacheBattle.Get())
			{
				Log("deactivate gui elements");
				foreach (List<CachedObject> l in _guiElements.Values)
				{
					for (int j = 0; j < l.Count; j++)
					{
						CachedObject cachedObject = l[j];
						cachedObject.InUse = false;
						cachedObject.GameObject.Deactivate();
					}
				}
			}

			//reset skills
			if (GameMaster.Flags.CacheBattle.Get())
			{
				Log("deactivating skills");
				foreach (List<CachedObject> l in _skills.Values)
				{
					for (int j = 0; j < l.Count; j++)
					{
						CachedObject cachedObject = l[j];
						cachedObject.InUse = false;
						cachedObject.GameObject.Deactivate();
						ResetComponents(cachedObject.GameObject);
					}
				}
			}
			_battleTemplate.Deactivate();
		}

		/// <summary>
		/// A null monster is ignored. The object is recorded as in use, since it was just created
		/// for the current battle.
		/// </summary>
		public void AddMonster(int graphicsID, GameObject monster)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return;
			}
			if (monster == null)
			{
				return;
			}
			List<CachedObject> list;
			if (!_monsters.TryGetValue(graphicsID, out list))
			{
				list = new List<CachedObject>();
				_monsters[graphicsID] = list;
			}
			Log("adding monster " + graphicsID);
			list.Add(new CachedObject
			{
				GameObject = monster,
				InUse = true
			});
		}

		/// <summary>
		/// Returns null when caching is off or the ID has never been added, so the caller gets
		/// nothing to clone from. A free entry is reparented, reset and given identity local
		/// rotation.
		/// </summary>
		public GameObject GetMonster(int graphicID, Transform parent)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return null;
			}
			List<CachedObject> list;
			if (!_monsters.TryGetValue(graphicID, out list) || list == null || list.Count == 0)
			{
				return null;
			}

			for (int i = 0; i < list.Count; i++)
			{
				var monsterEntry = list[i];
				if (!monsterEntry.InUse)
				{
					monsterEntry.InUse = true;
					var monsterGO = monsterEntry.GameObject;
					monsterGO.transform.SetParent(parent, false);
					ResetComponents(monsterGO);
					monsterGO.transform.localRotation = Quaternion.identity;
					return monsterGO;
				}
			}
			// All entries are taken, so a new copy is made. For example, with two entries both in
			// use, a clone of list[0] is created under parent and the list grows to three.
			CachedObject toClone = list[0];
			Log("instantiating monster " + graphicID);
			GameObject clone = Object.Instantiate(toClone.GameObject, parent, false);
			ResetComponents(clone);
			var entry = new CachedObject
			{
				GameObject = clone,
				InUse = true
			};
			list.Add(entry);
			return clone;
		}

		/// <summary>
		/// True when at least one entry exists for the ID. Unlike the other lookups, this one does
		/// not check the CacheBattle flag.
		/// </summary>
		public bool ContainsMonster(int graphicID)
		{
			List<CachedObject> list;
			if (!_monsters.TryGetValue(graphicID, out list) || list == null || list.Count == 0)
			{
				return false;
			}
			return list.Count > 0;
		}

		/// <summary>
		/// Walks each list backwards so RemoveAt does not shift entries that are still to be
		/// visited. Emptied lists stay in the map, so ContainsMonster then returns false for those
		/// IDs.
		/// </summary>
		public void ClearUnusedMonsters()
		{
			foreach (List<CachedObject> l in _monsters.Values)
			{
				for (int i = l.Count - 1; i >= 0; i--)
				{
					CachedObject cacheObject = l[i];
					if (cacheObject.InUse)
					{
						continue;
					}
					Object.Destroy(cacheObject.GameObject);
					l.RemoveAt(i);
				}
			}
		}

		public bool ContainsHudElement(string name)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return false;
			}
			List<CachedObject> list;
			if (!_guiElements.TryGetValue(name, out list) || list == null || list.Count == 0)
			{
				return false;
			}
			return list.Count > 0;
		}

		/// <summary>
		/// A reused entry keeps its current parent; parent is only applied to new clones. Both
		/// paths reset components and activate the object before returning it.
		/// </summary>
		public GameObject GetHudElement(string name, Transform parent)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return null;
			}
			List<CachedObject> list;
			if (!_guiElements.TryGetValue(name, out list) || list == null || list.Count == 0)
			{
				return null;
			}


			for (int i = 0; i < list.Count; i++)
			{
				var entry = list[i];
				if (!entry.InUse)
				{
					entry.InUse = true;
					ResetComponents(entry.GameObject);
					entry.GameObject.Activate();
					return entry.GameObject;
				}
			}
			CachedObject toClone = list[0];
			Log("instantiate gui element");
			GameObject clone = Object.Instantiate(toClone.GameObject, parent, false);
			CachedObject cacheObject = new CachedObject
			{
				GameObject = clone,
				InUse = true
			};
			ResetComponents(clone);
			cacheObject.GameObject.Activate();
			list.Add(cacheObject);
			return clone;
		}

		public void AddHudElement(string name, GameObject hud)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return;
			}
			List<CachedObject> list;
			if (!_guiElements.TryGetValue(name, out list))
			{
				list = new List<CachedObject>();
				_guiElements[name] = list;
			}
			Log("adding hud element " + name);
			list.Add(new CachedObject
			{
				GameObject = hud,
				InUse = true
			});
		}

		/// <summary>
		/// Same backward removal as ClearUnusedMonsters; the count only feeds the log line.
		/// </summary>
		public void CleanUnusedHud()
		{
			int cleanedGuiElements = 0;
			foreach (List<CachedObject> l in _guiElements.Values)
			{
				for (int i = l.Count - 1; i >= 0; i--)
				{
					CachedObject cache = l[i];
					if (cache.InUse)
					{
						continue;
					}
					Object.Destroy(cache.GameObject);
					l.RemoveAt(i);

					cleanedGuiElements++;
				}
			}
			if (cleanedGuiElements > 0)
			{
				Log("unused gui elements cleared: " + cleanedGuiElements);
			}
		}

		/// <summary>
		/// Silent in production builds.
		/// </summary>
		public static void Log(string message)
		{
			if (GameplaySettings.IsProd())
			{
				return;
			}
			GLog.Info("[battle cache] ", message);
		}

		/// <summary>
		/// Follows the same reuse-or-clone rule as GetHudElement. A reused skill keeps its current
		/// parent.
		/// </summary>
		public GameObject GetSkill(int id, Transform parent)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return null;
			}
			List<CachedObject> list;
			if (!_skills.TryGetValue(id, out list) || list == null || list.Count == 0)
			{
				return null;
			}
			for (int i = 0; i < list.Count; i++)
			{
				var skillEntry = list[i];
				if (!skillEntry.InUse)
				{
					ResetComponents(skillEntry.GameObject);
					skillEntry.InUse = true;
					skillEntry.GameObject.Activate();
					return skillEntry.GameObject;
				}
			}
			CachedObject toClone = list[0];
			Log("instantiate skill");
			GameObject clone = Object.Instantiate(toClone.GameObject, parent, false);
			CachedObject cacheObject = new CachedObject
			{
				GameObject = clone,
				InUse = true
			};
			ResetComponents(clone);
			cacheObject.GameObject.Activate();
			list.Add(cacheObject);
			return clone;
		}

		public void AddSkill(int id, GameObject created)
		{
			if (!GameMaster.Flags.CacheBattle.Get())
			{
				return;
			}
			List<CachedObject> list;
			if (!_skills.TryGetValue(id, out list))
			{
				list = new List<CachedObject>();
				_skills[id] = list;
			}
			Log("adding skill " + id);
			list.Add(new CachedObject
			{
				GameObject = created,
				InUse = true
			});
		}

		public void CleanUnusedSkills()
		{
			int cleanedSkills = 0;
			foreach (List<CachedObject> l in _skills.Values)
			{
				for (int i = l.Count - 1; i >= 0; i--)
				{
					CachedObject cache = l[i];
					if (cache.InUse)
					{
						continue;
					}
					Object.Destroy(cache.GameObject);
					l.RemoveAt(i);

					cleanedSkills++;
				}
			}
			if (cleanedSkills > 0)
			{
				Log("unused skills cleared: " + cleanedSkills);
			}
		}

		/// <summary>
		/// Searches inactive children too (includeInactive true), because pooled objects are
		/// usually deactivated at this point. It clears every IView and resets the Spine enemy and
		/// hide-on-death behaviours.
		/// </summary>
		private static void ResetComponents(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			IView[] views = go.GetComponentsInChildren<IView>(true);
			for (int i = 0; i < views.Length; i++)
			{
				views[i].Clear();
			}

			SpineEnemyBehaviour[] spineTargets = go.GetComponentsInChildren<SpineEnemyBehaviour>(true);
			for (int i = 0; i < spineTargets.Length; i++)
			{
				spineTargets[i].Reset();
			}

			EnemyHideOnDeathBehaviour[] enemyHidersOnDeath = go.GetComponentsInChildren<EnemyHideOnDeathBehaviour>(true);
			for (int i = 0; i < enemyHidersOnDeath.Length; i++)
			{
				enemyHidersOnDeath[i].Reset();
			}
		}

		/// <summary>
		/// Set before loading starts, so every later Preload call invokes its callback at once
		/// until ClearTemporaryResources resets the flag.
		/// </summary>
		private bool _templateResourcesPreLoaded;

		public void Preload(Action onFinish)
		{
			if (_templateResourcesPreLoaded)
			{
				CallGuard.Invoke(onFinish);
				return;
			}
			_templateResourcesPreLoaded = true;

			// Each animation template of the loaded dot's BattleDotBehaviour is registered as a
			// pool template under its dictionary key. onFinish runs even when no
			// BattleDotBehaviour is found.
			TemporaryResources.LoadFromMixedGraphics("maindottemplate", dotTemplate =>
			{
				var dot = dotTemplate.GetComponentInChildren<BattleDotBehaviour>(true);
				if (dot != null)
				{
					//add ani
					var dictionary = dot.GetAnimationTemplates();
					foreach (var pair in dictionary.Each())
					{
						TemporaryResources.AddPoolTemplate(pair.Key, pair.Value);
					}
				}
				CallGuard.Invoke(onFinish);
			});
		}

		public void ClearTemporaryResources()
		{
			TemporaryResources.RemoveAll();
			_templateResourcesPreLoaded = false;
		}
	}
}
