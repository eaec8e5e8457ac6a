// Part of the start program: the battle's placeholders. The battle screen's panel with its download
// overlay, the HUD pieces it loads (the fight info, the passives' notices, the auto-mode and skip
// buttons, the turn history, the attack numbers, the campaign's top bar, the rounds left, the melee
// slashes, the blood, the hero's dots grid and its dots, enemy markers and selections, rows of
// passive icons), the monsters of the stages' bundles (each a Spine body), the spells and the
// passives' animation, the battle template with its camera paths and the hero's camera, the battle
// logs; the arena battle's panel.
using System.Collections.Generic;
using System.Linq;
using Questland;
using Tornelia.Questland.Battle;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Battle()
        {
            Panel<QLBattleBehaviour>(SceneSwitcher.GameplayScreen.Battle,
                p => Set(p, "DownloadScreenTemplate", Template<BattleDownloadBehaviour>().gameObject));

            // The HUD pieces: blank, or holding the game's own script where the battle needs it.
            Hud<RectTransform>("AttackNumbersDots");
            Hud<QLBattleGuiAttackModeBehaviour>("AutoAttackMode");
            Hud<QLBattleGuiSkipBehaviour>("Skip");
            Hud<QLBattleGuiRoundsLeftBehaviour>("RoundsLeft");
            // The turn history: a scroll view over the old log's list (a turn's marker and an
            // attack's row) or the new log's container (comparison, waves, turns, attacks, health bars).
            Hud<QLBattleGuiHistoryBehaviour>("History", history =>
            {
                var scroll = (RectTransform)Get(history, "_scrollRect");
                scroll.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
                var list = new GameObject("logs").AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
                list.transform.SetParent(scroll, false);
                Set(history, "_logsGroup", list);
                ((RectTransform)Get(history, "_logsCotainerNew")).SetParent(scroll, false);
                Set(history, "_roundTemplate", Template<QLBattleLogRoundSlotBehaviour>().gameObject);
                Set(history, "_slotTemplate", Template<QLBattleLogSlotBehaviour>().gameObject);
                var turn = Template<QLBattleLogTurnSlot>().gameObject;
                Set(history, "_progressTemplate", Template<QLBattleLogProgressBars>().gameObject);
                Set(history, "_heroCompareTemplate", HeroComparer());
                Set(history, "_waveTemplate", Template<QLBattleLogWave>(wave => Set(wave, "_turnTemplate", turn)).gameObject);
                Set(history, "_attackTemplate", Template<QLBattleLogAttackSlot>().gameObject);
                Set(history, "_turnTemplateNew", turn);
            });
            // The attack numbers: a hidden label each for the enemy's and the hero's hits and critical hits.
            Hud<QLBattleGuiAttackNumbersBehaviour>("AttackNumbers", numbers =>
            {
                foreach (var label in new[] { "_enemyHitLabelTemplate", "_enemyCritHitLabelTemplate", "_heroHitLabelTemplate", "_heroCritHitLabelTemplate" })
                {
                    var template = ChildOf<QLBattleGuiLogNumberBehaviour>(numbers).gameObject;
                    template.SetActive(false);
                    Set(numbers, label, template);
                }
            });
            // The campaign's top bar, the tutorial's stage progress area: three wave slots and three stars, lit or faded.
            Hud<QLBattleGuiCampaignTopBarBehaviour>("CampaignTopBar", bar =>
            {
                TutorialElement(bar, TutorialElementType.BattleTopStageProgressArea);
                Set(bar, "_slots", ChildrenOf<QLProgressBarSlotBehaviour>((Component)Get(bar, "_group"), 3).ToArray());
                Set(bar, "_starIcons", ChildrenOf<UnityEngine.UI.Image>(bar, 3));
                Set(bar, "_activeStarColor", Color.white);
                Set(bar, "_inactiveStarColor", Color.gray);
            });
            // The melee slashes: two places a normal and a critical hit, each with its animator.
            Hud<QLBattleGuiMeleeAnimatorBehaviour>("MeleeAnimator", melee =>
            {
                foreach (var kind in new[] { "_attackContainer", "_critAttackContainer" })
                {
                    var places = ChildrenOf<RectTransform>(melee, 2);
                    Set(melee, kind, places.Cast<Transform>().ToArray());
                    Set(melee, kind.Replace("Container", "Animator"), places.Select(p => p.gameObject.AddComponent<Animator>()).ToArray());
                }
            });
            // The blood over the screen shows below a third of the hero's health, beating faster as it falls.
            Hud<QLBattleGuiBloodBehaviour>("Blood", blood =>
            {
                Set(blood, "_hpPctAnimStart", 0.3f);
                Set(blood, "_maxAnimationSpeed", 3f);
            });
            Hud<QLBattleGuiFightInfoBehaviour>("FightInfo");
            Hud<QLBattleGuiPassivesActivationsBehaviour>("Passives");
            // The hero's and an enemy's pieces hold the row of their passives' icons; the hero's
            // piece without test dots holds her panel's row of spell buttons (a click on the
            // button's child picks the button's attack) and the intensity area.
            // The tutorial's elements: the enemy's piece (whose warrior the code names) and its
            // health bar; the hero's piece as the battle's interface, the area of her spell
            // buttons, the first button's child, whose copy's tap selects the first button's attack,
            // and her action points.
            PassiveRow(Hud<RectTransform>("EnemyDots"));
            PassiveRow(Hud<QLBattleGuiEnemyBehaviour>("Enemy", enemy =>
            {
                Set(enemy, "_tutorialElement", TutorialElement(enemy, TutorialElementType.BattleEnemy));
                TutorialElement((Component)Get(enemy, "_healthBar"), TutorialElementType.BattleEnemyHealthBar).UserData = -1;
                var cooldowns = (Component)Get(enemy, "_cooldownsBehaviour");
                Set(cooldowns, "_cooldownBehaviours", ChildrenOf<QLBattleGuiEnemySkillCooldownBehaviour>(cooldowns, 2).ToArray());
            }));
            PassiveRow(Hud<QLBattleGuiHeroBehaviour>("Hero", hero =>
            {
                TutorialElement(hero, TutorialElementType.BattleGUIArea);
                var area = TutorialElement(ChildOf<RectTransform>(hero), TutorialElementType.BattleSpellButtonsArea);
                TutorialElement((Component)Get(hero, "_actionPoints"), TutorialElementType.BattleActionPoints);
                var buttons = new QLSpellButtonBehaviour[9];
                var taps = new UnityEngine.UI.Button[9];
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i] = Template<QLSpellButtonBehaviour>();
                    Click(taps[i] = ChildOf<UnityEngine.UI.Button>(buttons[i]), buttons[i].Select);
                    buttons[i].transform.SetParent(area.transform, false);
                    buttons[i].gameObject.SetActive(true);
                }
                TutorialElement(taps[0], TutorialElementType.BattleSpellButton, true);
                Set(hero, "_spellButtons", buttons);
                // The intensity area, whose press shows the intensity's tooltip.
                ChildOf<QLIntensityInfoBehaviour>(hero);
            }));
            PassiveRow(Hud<QLBattleGuiHeroDotsBehaviour>("HeroDots"));
            // The enemy's marker: hidden until the player's decision shows it; the shown marker is
            // the tutorial's enemy to tap.
            Hud<QLBattleGuiEnemyTapMarkerBehaviour>("EnemyMarker", m =>
            {
                var marker = (RectTransform)Get(m, "_marker");
                marker.gameObject.SetActive(false);
                TutorialElement(marker, TutorialElementType.BattleEnemy);
            });
            // The enemy's selection: the arrow over the chosen enemy is a picture.
            Hud<QLBattleGuiEnemySelectionBehaviour>("EnemySelection",
                s => ((GameObject)Get(s, "_petArrowObj")).AddComponent<UnityEngine.UI.Image>());
            // The enemies' bodies: the monsters their bundles name.
            foreach (var name in new[] { "Wolf", "Fox", "Bear" })
                Piece<SpineEnemyBehaviour>("Battle/Monsters/" + name, Monster);
            // The arena's decoration, which its location's bundle names.
            Piece<BattleDecorationBehaviour>("Battle/Locations/Arena");
            foreach (var name in new[] { "Spell_Fireball", "Spell_Blizzard", "Spell_Heal", "EnemySpell_Fireball", "EnemySpell_Blizzard", "EnemySpell_Heal" })
                Hud<SpellBehaviour>(name, BlankSpell);
            // A dot of the hero's board: its art holds one crystal a colour.
            Piece<BattleDotBehaviour>("MixedGraphics/maindottemplate/maindottemplate", dot =>
            {
                var crystals = new DotCrystal[3];
                for (int i = 0; i < crystals.Length; i++)
                {
                    crystals[i] = new GameObject("crystal" + i).AddComponent<DotCrystal>();
                    crystals[i].transform.SetParent(dot.transform, false);
                }
                Set(dot, "_options", new[] { new BattleDotBehaviour.DotOptions { Crystals = crystals } });
            });
            Spells("uuibattlegui_spell_default_dots", false);
            Spells("uuibattlegui_passive_default", true);

            Piece<ForestBattleBehaviour>("MixedGraphics/questbattle_template/questbattle_template", BattleTemplate);

            // The logs' lists and their rows: a turn's marker and an attack's row; the new log's
            // comparison, waves, turns, attacks, health bars and result.
            Popup<QLBattleLogPopupBehaviour>(PopupType.BattleLog, log =>
            {
                var list = new GameObject("logs").AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
                list.transform.SetParent(log.transform, false);
                Set(log, "_logsGroup", list);
                Set(log, "_roundTemplate", Template<QLBattleLogRoundSlotBehaviour>().gameObject);
                Set(log, "_slotTemplate", Template<QLBattleLogSlotBehaviour>().gameObject);
            });
            Popup<QLBattleLogNewPopupBehaviour>(PopupType.BattleLogNew, log =>
            {
                var turn = Template<QLBattleLogTurnSlot>().gameObject;
                Set(log, "_progressTemplate", Template<QLBattleLogProgressBars>().gameObject);
                Set(log, "_heroCompareTemplate", HeroComparer());
                Set(log, "_winLoseTemplate", Template<QLBattleLogWinSlot>().gameObject);
                Set(log, "_waveTemplate", Template<QLBattleLogWave>(wave => Set(wave, "_turnTemplate", turn)).gameObject);
                Set(log, "_slotTemplate", Template<QLBattleLogAttackSlot>().gameObject);
                Set(log, "_turnTemplate", turn);
            });

            // The result popups: the victory's three stars and its continue button; the auto battles' reward slot, one a battle.
            Popup<QLVictoryPopup>(PopupType.BattleVictory, v =>
            {
                Set(v, "_starSprites", ChildrenOf<UnityEngine.UI.Image>(v, 3));
                Click(ChildOf<QLButtonLoader>(v), v.NextBattle);
            });
            Popup<QLAutoBattleVictoryPopup>(PopupType.BattleVictoryAuto, v => Set(v, "_slotPrefab", Template<QLAutoBattleRewardSlot>().gameObject));
            // The pause popup's progress: a mark a wave, three.
            Popup<QLBattlePausePopup>(PopupType.PauseBattle, p => Set(p, "_stageList", ChildrenOf<QLBattleStageProgress>(p, 3)));
            // An enemy's description: its health, attack, defence and magic, its magic and melee
            // immunity icons and three skill rows.
            Popup<Questland.Abilities.BattleEnemyHoldPopupBehaviour>(PopupType.BattleEnemyDescription, enemy =>
            {
                Set(enemy, "_stats", ChildrenOf<TMPro.TextMeshProUGUI>(enemy, 4).ToArray());
                Set(enemy, "_resistanceIcon", ObjectsOf(enemy, 2).ToArray());
                Set(enemy, "_skillSlots", ChildrenOf<Questland.Abilities.BattleEnemyHoldPopupAbilitySkillBehaviour>(enemy, 3).ToArray());
            });
            // The event boss's popups: the guild boss's last attacks, three rows, and the ranking's rows in
            // a scroll view.
            Popup<QLEventBossPopup>(PopupType.EventBossPopup, p =>
            {
                Set(p, "_logSlots", ChildrenOf<QLEventBossGuildAttackLogSlotBehaviour>(p, 3).ToArray());
                LoopList(ChildOf<UnityEngine.UI.ScrollRect>(p), (QLLoopGrid)Get(p, "_loopGridForRanking"));
            });
            Popup<QLEventBossGuildFinishedBattlePopupBehaviour>(PopupType.EventGuildBossBattleResultPopup, p =>
            {
                Set(p, "_logSlots", ChildrenOf<QLEventBossGuildAttackLogSlotBehaviour>(p, 3).ToArray());
                LoopList(ChildOf<UnityEngine.UI.ScrollRect>(p), (QLLoopGrid)Get(p, "_loopGridForRanking"));
            });
            // The boss challenge screen: the menu's button of each page (the boss, the damage leaderboard);
            // the leaderboard's rows, in its scroll view, and the hero's own show their avatars.
            Panel<QLBossChallengePanelBehaviour>(SceneSwitcher.GameplayScreen.BossChallenge, p =>
            {
                LoopList((Component)Get(p, "_rankingScroll"), (QLLoopGrid)Get(p, "_damageGrid"));
                Set(p, "_menuButtons", ObjectsOf(p, 2));
                Avatar((Component)Get(p, "_myLeaderboardStrip"));
                Avatar((Component)Get(p, "_damageLeaderboardStripPrefab"));
            });

            // The arena battle: the battle screen's scripts with the PvP presentation as the loading
            // overlay and the enemy hero's piece.
            Panel<QLArenaBattleBehaviour>(SceneSwitcher.GameplayScreen.ArenaBattle, p =>
            {
                Set(p, "DownloadScreenTemplate", Template<PvpBattlePresentationAndDownloadBehaviour>().gameObject);
                Set(p, "_heroEnemyTemplate", Template<EnemyHeroBehaviour>().gameObject);
            });
            Hud<RectTransform>("ArenaEnemy");
        }

        private static GameObject Hud<T>(string name, System.Action<T> layout = null) where T : Component
        {
            return Piece("MixedGraphics/uuibattlegui_" + name.ToLower() + "/UUIBattleGUI_" + name, layout);
        }

        // The logs' hero comparison: the hero alone, hidden until another battle shows it, or the two
        // arena heroes under one parent, hidden until a league or unranked battle shows it; each hero's
        // four stat bars (health, attack, defence, magic).
        private static GameObject HeroComparer()
        {
            return Template<QLBattleLogHeroComparer>(c =>
            {
                ((Component)Get(c, "_comparerSingle")).gameObject.SetActive(false);
                var both = ChildOf<RectTransform>(c);
                both.gameObject.SetActive(false);
                Set(c, "_comparerMultiple", ChildrenOf<QLHeroComparisonSingleCharacterBehaviour>(both, 2).ToArray());
                foreach (var hero in new[] { (Component)Get(c, "_comparerSingle") }.Concat((Component[])Get(c, "_comparerMultiple")))
                    Set(hero, "_statBars", ChildrenOf<QLHeroSingleStatBarBehaviour>(hero, 4));
            }).gameObject;
        }

        private static void PassiveRow(GameObject hud)
        {
            var row = Template<QLBattleGuiPassiveBehaviour>(r => Set(r, "_template", Template<QLPassiveIconBehaviour>().gameObject));
            row.transform.SetParent(hud.transform, false);
            row.gameObject.SetActive(true);
        }

        /// <summary>
        /// The spells' animations; a passive's animation plays on a copy of its blank template (a
        /// part of the spell), at the warrior.
        /// </summary>
        private static void Spells(string name, bool passive)
        {
            var spells = Piece<MultipleSpellsBehaviour>("MixedGraphics/" + name + "/" + name, s => Set(s, "_isPassiveSpell", passive));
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
            foreach (var f in typeof(SpellBehaviour).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.DeclaredOnly))
                if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(spell, null);
            Set(spell, "_hitDelaySec", 0.05f);
        }

        /// <summary>
        /// A monster's body: a Spine skeleton whose blank animations last no time; the attack
        /// animation's events are the hit ("attack") and the end of the move ("next_attack").
        /// </summary>
        private static void Monster(SpineEnemyBehaviour enemy)
        {
            enemy.gameObject.AddComponent<EnemyHideOnDeathBehaviour>();
            enemy.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Sprites/Default")) };
            var data = new Spine.SkeletonData();
            var attack = new Spine.Animation { Name = "attack" };
            attack.Events.Add(new Spine.Event { String = "attack" });
            attack.Events.Add(new Spine.Event { String = "next_attack" });
            data.Animations.Items = new[] { attack, new Spine.Animation { Name = "hit" }, new Spine.Animation { Name = "death" } };
            data.Animations.Count = 3;
            var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            asset.Data = data;
            enemy.GetComponentInChildren<SkeletonAnimation>(true).skeletonDataAsset = asset;
            Set(enemy, "_attackAnimations", new[] { "attack" });
            Set(enemy, "_hitAnimations", new[] { "hit" });
            Set(enemy, "_deathAnimations", new[] { "death" });
        }

        /// <summary>
        /// The quest battle's template: three waves' monster places, one camera path a wave and the
        /// hero seen through the battle camera, whose animator plays the hero's moves.
        /// </summary>
        private static void BattleTemplate(ForestBattleBehaviour forest)
        {
            var camera = forest.GetComponentInChildren<BattleCameraBehaviour>(true);
            forest._monsterPositions = Enumerable.Range(0, 3).Select(i => new GameObject("wave" + i).transform).ToArray();
            foreach (var anchor in forest._monsterPositions) anchor.SetParent(forest.transform, false);
            var paths = new List<CameraPathAnimator>();
            for (int i = 0; i < 3; i++)
            {
                var path = new GameObject("path" + i);
                path.SetActive(false);
                path.transform.SetParent(camera.transform, false);
                paths.Add(path.AddComponent<CameraPathAnimator>());
            }
            Set(camera, "_animationPaths", paths);
            camera.gameObject.AddComponent<Animator>();
            camera.gameObject.AddComponent<HeroCameraBehaviour>();
        }
    }
}
