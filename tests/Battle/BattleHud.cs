using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using UnityEngine;

namespace GameTests.Battle
{
	/// <summary>
	/// What the battle screen's layout would hold, as blank prefabs with the game's own scripts: the
	/// panel with its loading overlay, the HUD pieces it loads (the fight info, the hero's dots grid
	/// and its dots), the monsters of the stage's bundles (each with its Spine body), the spells and
	/// the default spell and passive animations (hitting after 0.05 s), and the battle template with
	/// one camera path a wave and the hero's camera.
	/// </summary>
	public static class BattleHud
	{
		/// <summary>
		/// One frame of the art: while the battle camera travels, its path reaches the wave's
		/// monsters (the path's event at the monster); a passive's animation, started or stopped,
		/// plays its clip, whose event is the hit.
		/// </summary>
		public static bool Frame()
		{
			foreach (var helper in Resources.FindObjectsOfTypeAll<SpellBehaviourHelper>())
				if (helper.IsPassive && helper.Animator.parameters.Any(p => p.name == "start"))
				{
					helper.Animator.ResetTrigger("start");
					helper.HitEnemy();
				}
			var camera = UnityEngine.Object.FindObjectOfType<BattleCameraBehaviour>();
			if (camera == null || !DistanceEnablerOptimized.DoUpdate) return true;
			foreach (var path in camera.GetComponentsInChildren<CameraPathAnimator>())
			{
				if (path.percentage < 1 || Arrived.Contains(path)) continue;
				camera.MonsterEncountered();
				if (!DistanceEnablerOptimized.DoUpdate) Arrived.Add(path);
			}
			return true;
		}

		private static readonly HashSet<CameraPathAnimator> Arrived = new HashSet<CameraPathAnimator>();

		/// <summary>
		/// Opens the battle screen the program's way: the stage's battle scheduled, the switcher
		/// shows the quest battle screen (leaving a battle screen still open first).
		/// </summary>
		public static void Open(BattleAttackMode mode, bool testDots = true)
		{
			GameplaySettings.TestDots.Set(testDots);
			GameplaySettings.AutoBattle.Set(mode);
			Register();
			// The loading screen's part: the asset list that the static data names is fetched.
			GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
			var listed = false;
			GameMaster.Resources.DownloadAssetsList(ok => listed = true, Tornelia.Stone.Utils.Settings.Instance.NewAssetsCRC.Get());
			GameSession.RunUntil(() => listed, 5);
			GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition());
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle || GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BattleMap)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
				GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition());
			}
			Arrived.Clear();
			GameMaster.Hero.Activity.ScheduledBattle = new HeroActivity.ScheduledBattleInfo
			{
				LocationID = 7, StageNumber = 1, Mode = BattleMode.Normal, Difficulty = BattleDifficulty.Normal
			};
			GameMaster.Switcher.ShowQuestBattleScreen();
		}

		public static void Register()
		{
			if (QLHelpshiftBehaviour.Instance == null)
				new GameObject("QLHelpshiftBehaviour").AddComponent<QLHelpshiftBehaviour>();
			// The boot scene's editor-only test assets stay empty; the hero's body manager is set up
			// as the loading screen does.
			GameMaster.Switcher.TestBattleDecoration = null;
			GameMaster.Switcher.TestActiveSkill = null;
			GameMaster.Switcher.TestPassiveSkill = null;
			if (QLTutorialManager.Instance == null)
				Prefabs.Create(typeof(QLTutorialManager)).SetActive(true);
			if (HeroBodiesManager.MainHeroBody == null)
			{
				// The art's palettes of the hero's hair and skin.
				foreach (var name in new[] { "Hero_Hair", "Hero_Skin" })
				{
					var palette = new PygmyMonkey.ColorPalette.ColorPalette { name = name };
					for (int i = 0; i < 16; i++) palette.colorInfoList.Add(new PygmyMonkey.ColorPalette.ColorInfo { name = "c" + i, color = Color.white });
					PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList.Add(palette);
				}
				var bodies = Prefabs.Create(typeof(HeroBodiesManager));
				var renderer = Prefabs.Create(typeof(HeroBodyBehaviour));
				Set(renderer.GetComponent<HeroBodyBehaviour>(), "HeroBody", null);
				Set(bodies.GetComponent<HeroBodiesManager>(), "_heroBodyRendererPrefab", renderer);
				bodies.SetActive(true);
				HeroBodiesManager.Instance.Initialize();
			}
			var panel = Prefabs.Register("UUI/Panels/UUIBattlePanel", typeof(QLBattleBehaviour));
			Set(panel.GetComponent<QLBattleBehaviour>(), "DownloadScreenTemplate", Prefabs.Create(typeof(BattleDownloadBehaviour)));

			// The HUD pieces: blank, or holding the game's own script where the battle needs it.
			foreach (var name in new[] { "AttackNumbersDots", "AttackNumbers", "History", "AutoAttackMode", "Skip",
				"CampaignTopBar", "MeleeAnimator", "Blood" })
				Hud(name, typeof(RectTransform));
			Hud("FightInfo", typeof(QLBattleGuiFightInfoBehaviour));
			Hud("Passives", typeof(QLBattleGuiPassivesActivationsBehaviour));
			// The hero's piece holds the row of her passives' icons.
			PassiveRow(Hud("Hero", typeof(RectTransform)));
			PassiveRow(Hud("HeroDots", typeof(QLBattleGuiHeroDotsBehaviour)));
			Hud("EnemyMarker", typeof(QLBattleGuiEnemyTapMarkerBehaviour));
			// The enemy's selection: the arrow over the chosen enemy is a picture.
			var selection = Hud("EnemySelection", typeof(QLBattleGuiEnemySelectionBehaviour)).GetComponent<QLBattleGuiEnemySelectionBehaviour>();
			((GameObject)Get(selection, "_petArrowObj")).AddComponent<UnityEngine.UI.Image>();
			// An enemy's piece holds the row of its passives' icons; its body is the monster its
			// bundle names (Battle/data/assets).
			PassiveRow(Hud("EnemyDots", typeof(RectTransform)));
			PassiveRow(Hud("Enemy", typeof(RectTransform)));
			foreach (var name in new[] { "Wolf", "Fox", "Bear" })
				Monster("Battle/Monsters/" + name);
			foreach (var name in new[] { "Spell_Fireball", "Spell_Blizzard", "Spell_Heal", "EnemySpell_Fireball", "EnemySpell_Blizzard", "EnemySpell_Heal" })
				BlankSpell(Hud(name, typeof(SpellBehaviour)).GetComponent<SpellBehaviour>());
			// A dot of the hero's board: its art holds one crystal a colour.
			var dot = Prefabs.Register("MixedGraphics/maindottemplate/maindottemplate", typeof(BattleDotBehaviour));
			var crystals = new DotCrystal[3];
			for (int i = 0; i < crystals.Length; i++)
			{
				crystals[i] = new GameObject("crystal" + i).AddComponent<DotCrystal>();
				crystals[i].transform.SetParent(dot.transform, false);
			}
			Set(dot.GetComponent<BattleDotBehaviour>(), "_options", new[] { new BattleDotBehaviour.DotOptions { Crystals = crystals } });

			Spells("uuibattlegui_spell_default_dots", false);
			Spells("uuibattlegui_passive_default", true);

			Prefabs.Register("UUI/QLButton", typeof(QLButton));
			Prefabs.Register("MixedGraphics/gui_popup_uuibattlevictorypopup/UUIBattleVictoryPopup", typeof(QLVictoryPopup));
			// The defeat popup fades in through its canvas group.
			Prefabs.Register("MixedGraphics/gui_popup_uuibattledefeatpopup/UUIBattleDefeatPopup", typeof(QLBattleDefeatPopupBehaviour)).AddComponent<CanvasGroup>();

			var template = Prefabs.Register("MixedGraphics/questbattle_template/questbattle_template", typeof(ForestBattleBehaviour));
			var camera = template.GetComponentInChildren<BattleCameraBehaviour>(true);
			var forest = template.GetComponent<ForestBattleBehaviour>();
			forest._monsterPositions = new[] { new GameObject("wave0").transform, new GameObject("wave1").transform };
			foreach (var anchor in forest._monsterPositions) anchor.SetParent(template.transform, false);
			var paths = new List<CameraPathAnimator>();
			for (int i = 0; i < 2; i++)
			{
				var path = new GameObject("path" + i);
				path.SetActive(false);
				path.transform.SetParent(camera.transform, false);
				paths.Add(path.AddComponent<CameraPathAnimator>());
			}
			Set(camera, "_animationPaths", paths);
			// The hero is seen through the battle camera: its animator plays the hero's moves.
			camera.gameObject.AddComponent<Animator>();
			camera.gameObject.AddComponent<HeroCameraBehaviour>();
		}

		private static GameObject Hud(string name, Type script)
		{
			return Prefabs.Register("MixedGraphics/uuibattlegui_" + name.ToLower() + "/UUIBattleGUI_" + name, script);
		}

		private static void PassiveRow(GameObject hud)
		{
			var row = Prefabs.Create(typeof(QLBattleGuiPassiveBehaviour));
			row.transform.SetParent(hud.transform, false);
			Set(row.GetComponent<QLBattleGuiPassiveBehaviour>(), "_template", Prefabs.Create(typeof(QLPassiveIconBehaviour)));
			row.SetActive(true);
		}

		/// <summary>
		/// The spells' animations; a passive's animation plays on a copy of its blank template (a
		/// part of the spell), at the warrior.
		/// </summary>
		private static void Spells(string name, bool passive)
		{
			var spells = Prefabs.Register("MixedGraphics/" + name + "/" + name, typeof(MultipleSpellsBehaviour));
			Set(spells.GetComponent<MultipleSpellsBehaviour>(), "_isPassiveSpell", passive);
			foreach (var spell in spells.GetComponentsInChildren<SpellBehaviour>(true))
			{
				var position = Get(spell, "_positioningObject");
				var template = (SpellBehaviourHelper)Get(spell, "_spellTemplate");
				BlankSpell(spell);
				if (!passive) continue;
				Set(spell, "_positioningObject", position);
				template.transform.SetParent(spell.transform, false);
				template.gameObject.SetActive(true);
				Set(spell, "_spellTemplate", template);
				Set(template, "_spellBehaviour", spell);
			}
		}

		/// <summary>
		/// A spell with no art: no animator, particles, camera or positioning objects; it hits after 0.05 s.
		/// </summary>
		private static void BlankSpell(SpellBehaviour spell)
		{
			foreach (var f in typeof(SpellBehaviour).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) f.SetValue(spell, null);
			Set(spell, "_hitDelaySec", 0.05f);
		}

		/// <summary>
		/// A monster's prefab, its body: a Spine skeleton whose blank animations last no time; the attack
		/// animation's events are the hit ("attack") and the end of the move ("next_attack").
		/// </summary>
		private static void Monster(string path)
		{
			var body = Prefabs.Register(path, typeof(SpineEnemyBehaviour));
			body.AddComponent<EnemyHideOnDeathBehaviour>();
			body.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Sprites/Default")) };
			var data = new Spine.SkeletonData();
			var attack = new Spine.Animation { Name = "attack" };
			attack.Events.Add(new Spine.Event { String = "attack" });
			attack.Events.Add(new Spine.Event { String = "next_attack" });
			data.Animations.Items = new[] { attack, new Spine.Animation { Name = "hit" }, new Spine.Animation { Name = "death" } };
			data.Animations.Count = 3;
			var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			asset.Data = data;
			var enemy = body.GetComponent<SpineEnemyBehaviour>();
			var skeleton = body.GetComponentInChildren<SkeletonAnimation>(true);
			skeleton.skeletonDataAsset = asset;
			Set(enemy, "_attackAnimations", new[] { "attack" });
			Set(enemy, "_hitAnimations", new[] { "hit" });
			Set(enemy, "_deathAnimations", new[] { "death" });
		}

		private static object Get(object target, string field)
		{
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		private static void Set(object target, string field, object value)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var info = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info == null) continue;
				info.SetValue(target, value);
				return;
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
