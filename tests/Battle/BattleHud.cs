using System;
using System.Collections.Generic;
using System.Reflection;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using UnityEngine;

namespace GameTests.Battle
{
	/// <summary>
	/// What the battle screen's layout would hold, as blank prefabs: the panel with its loading
	/// overlay, the HUD elements it loads (the hero's and each enemy's body view end their moves at
	/// once, the fight info records what it is told), the default spell and passive animations
	/// (the game's own MultipleSpellsBehaviour, hitting after 0.05 s) and the battle template with
	/// one camera path a wave.
	/// </summary>
	public static class BattleHud
	{
		public static readonly List<string> Told = new List<string>();

		/// <summary>
		/// One frame of the art's camera path: while the battle camera travels, its path reaches the
		/// wave's monsters (the path's event at the monster).
		/// </summary>
		public static void CameraPathFrame()
		{
			var camera = UnityEngine.Object.FindObjectOfType<BattleCameraBehaviour>();
			if (camera != null && DistanceEnablerOptimized.DoUpdate) camera.MonsterEncountered();
		}

		/// <summary>
		/// Opens the battle screen the program's way: the stage's battle scheduled, the switcher
		/// shows the quest battle screen (leaving a battle screen still open first).
		/// </summary>
		public static void Open(BattleAttackMode mode)
		{
			GameplaySettings.TestDots.Set(true);
			GameplaySettings.AutoBattle.Set(mode);
			Register();
			GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition());
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
				GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition());
			}
			// What the left battle's fight info was told while it closed is not this battle's.
			Told.Clear();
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

			foreach (var name in new[] { "AttackNumbersDots", "Skip", "CampaignTopBar", "MeleeAnimator", "Blood",
				"EnemySpell_Fireball", "EnemySpell_Blizzard", "EnemySpell_Heal", "EnemySelection" })
				Hud(name, typeof(RectTransform));
			Hud("FightInfo", typeof(FightInfoView));
			Hud("HeroDots", typeof(BodyView));
			Hud("EnemyDots", typeof(BodyView));

			Spells("uuibattlegui_spell_default_dots", false);
			Spells("uuibattlegui_passive_default", true);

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
		}

		private static void Hud(string name, Type script)
		{
			Prefabs.Register("MixedGraphics/uuibattlegui_" + name.ToLower() + "/UUIBattleGUI_" + name, script);
		}

		private static void Spells(string name, bool passive)
		{
			var spells = Prefabs.Register("MixedGraphics/" + name + "/" + name, typeof(MultipleSpellsBehaviour));
			Set(spells.GetComponent<MultipleSpellsBehaviour>(), "_isPassiveSpell", passive);
			// A spell with no art: no animator, particles, camera or positioning objects.
			foreach (var spell in spells.GetComponentsInChildren<SpellBehaviour>(true))
			{
				foreach (var f in typeof(SpellBehaviour).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) f.SetValue(spell, null);
				Set(spell, "_hitDelaySec", 0.05f);
			}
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

		/// <summary>
		/// The fight info: every attack and passive it is told of.
		/// </summary>
		public class FightInfoView : MonoBehaviour, IAttackView, IPassivesNotificationView
		{
			public event EventHandler<PassiveEventArgs> OnEffectFinished = delegate { };

			public void Clear() { }
			public void HandleAttackPerforming(object sender, AttackEventArgs e) { }

			public void HandleAttackHit(object sender, AttackEventArgs e)
			{
				Told.Add(e.Attack.Type + ":" + e.Attack.GetAttacker().ID);
			}

			public void HandlePassiveActivated(object sender, PassiveEventArgs args)
			{
				Told.Add("+" + args.Warrior.InitialStats.ID + ":" + args.Passive.Stats.Buff);
				OnEffectFinished(this, args);
			}

			public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
			{
				Told.Add("-" + args.Warrior.InitialStats.ID + ":" + args.Passive.Stats.Buff);
				OnEffectFinished(this, args);
			}
		}

		/// <summary>
		/// A warrior's body: its moves hit and end at once (the hero's spells are played by the spell
		/// animations, as the enemies' spells on the hero once they hit), every defence ends at once.
		/// </summary>
		public class BodyView : MonoBehaviour, IWarriorListenerView, IWarriorActionView
		{
			public event EventHandler<WarriorEventArgs> OnAttackHit = delegate { };
			public event EventHandler<WarriorEventArgs> OnAttackFinished = delegate { };
			public event EventHandler<WarriorEventArgs> OnDefenseFinished = delegate { };

			public void Clear() { }
			public void HandleInit(object sender, WarriorEventArgs e) { }
			public void HandlePerformedAttackHit(object sender, WarriorEventArgs e) { }

			public void HandleAttack(object sender, WarriorEventArgs e)
			{
				if (e.Attack.Type == AttackType.Spell && e.Warrior.IsPlayer) return;
				OnAttackHit(this, e);
				OnAttackFinished(this, e);
			}

			public void HandleDefense(object sender, WarriorEventArgs e)
			{
				OnDefenseFinished(this, e);
			}
		}
	}
}
