using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.Items;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.Serialization;
using Time = Tornelia.Stone.Utils.Time;

namespace Questland {
		public class QLBattleBehaviour : GenericPanel {
				public static bool IsReplay;
				public static bool IsRecreatingBattle;
				#region EDITOR
				[FormerlySerializedAs("_defaultPetSkill")]
				[SerializeField]
				private string _defaultActiveSkill = "uuibattlegui_spell_default_dots";
				[SerializeField]
				private string _defaultPassiveSkill = "uuibattlegui_passive_default";
				[SerializeField]
				private Transform _hudParent;
				[SerializeField]
				private GameObject _gameplayContainer;
				[SerializeField]
				protected Transform DownloadContainer;
				[SerializeField]
				protected GameObject DownloadScreenTemplate;
				#endregion
				private int _guiAssetsToLoad;
				private int _monstersAssetsToDownload;
				private bool _locationAssetsDownloaded;
				private GameObject _locationBundle;
				private readonly List<Action> _bundlesUnloadActions = new List<Action>();
				private readonly Dictionary<int, GameObject> _downloadedEnemies = new Dictionary<int, GameObject>();
				private GameObject _currentAnimationScreen;
				private BattleDecorationBehaviour _battleDecration;
				private bool _battleEndResponseReceived;
				private bool _skippingBattle;
				private readonly List<Controller> _controllers = new List<Controller>();
				private readonly Dictionary<string, GameObject> _loadedHudElements = new Dictionary<string, GameObject>();
				private QLVictoryPopup.Config _victoryPopupConfig;
				private bool _waitingForPlayerDecision;
				private int _attackSelected;
				protected BattleDownloadBehaviour Downloader;
				protected ForestBattleBehaviour BattleAnimation;
				protected Tornelia.Questland.Battle.BattleFlow BattleFlow;
				protected bool BattleFinished;
				protected bool BattleExpired;

				protected bool IsExiting { get; set; }

				protected override void Awake()
				{
						base.Awake();
						ListenToEvents(GameEventType.BattleAutoAttackChanged,
						               GameEventType.SkipBattle,
						               GameEventType.GUI_AttackSelected,
						               GameEventType.BossPresentationFinished,
						               GameEventType.BattlePlayerDecisionEnd,
						               GameEventType.BattleTimePaused,
						               GameEventType.BattleTimeResumed,
						               GameEventType.BattleExpired);
						_gameplayContainer.SetActive(false);
						LoadDownloader();
				}

				protected override void OnGameEvent(GameEvent gameEvent)
				{
						switch(gameEvent.Type)
						{
								case GameEventType.BossPresentationFinished:
										NotifyCameraMoveFinished();
										break;
								case GameEventType.BattlePlayerDecisionEnd: {
												_waitingForPlayerDecision = false;
												var param = gameEvent.Parameter as BattlePlayerDecisionEndEventParam;
												if(param != null)
												{
														// The attack ID is reset to 0 after the manual turn,
														// so the next decision starts with nothing selected.
														BattleFlow.PlayerTurnManual(_attackSelected, param.Warrior, param.DotsMerged);
														GameMaster.Events.Rise(GameEventType.GUI_AttackSelected, new GUIAttackSelectedEventParam {AttackID = 0});
												}
										}
										break;
								case GameEventType.BattleAutoAttackChanged:
										// When auto attack is switched on while the game is
										// waiting for input, the pending decision is handed over
										// to the AI at once.
										if(IsAutoAttack())
										{
												if(_waitingForPlayerDecision)
												{
														_waitingForPlayerDecision = false;
														PlayerDecision();
												}
										}
										break;
								case GameEventType.GUI_AttackSelected: {
										var param = gameEvent.Parameter as GUIAttackSelectedEventParam;
										_attackSelected = param != null ? param.AttackID : 0;
								}
										break;
								case GameEventType.BattleTimePaused:
										SetBattleSpeed(0);
										break;
								case GameEventType.BattleTimeResumed:
										// Resuming does not restore the speed during exit or skip,
										// because a skip keeps the time scale at 0.
										if(!IsExiting && !_skippingBattle)
												SetBattleSpeed(1.4f);
										break;
								case GameEventType.SkipBattle:
										SkipBattle();
										break;
								case GameEventType.BattleExpired:
										// Expiry is ignored after the battle has ended or while
										// exiting, so no second end event is raised.
										if(IsExiting || BattleFinished) break;

										var paramE = gameEvent.Parameter as BattleExpireParam;
										// Expiry ends the battle only if the stated timestamp has
										// already passed. A missing or future timestamp instead
										// settles the battle at once by simulating it.
										if(paramE != null && paramE.ExpireTimestamp < Time.SecondsSinceStartup)
										{
												IsExiting = true;
												BattleExpired = true;
												GameMaster.Events.Rise(GameEventType.BattleEnded);
												OnBattleExpired();
										}
										else
												SkipBattle();
										break;
				}

						base.OnGameEvent(gameEvent);
				}

				protected virtual void OnBattleExpired()
				{
						GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BattleMap);
				}

				protected virtual void LoadDownloader()
				{
						var obj = ResourceLoader.LoadTemplateItem(DownloadScreenTemplate, DownloadContainer, true);
						if(obj == null) return;
						Downloader = obj.GetComponent<BattleDownloadBehaviour>();
				}

				protected override void OnEnable()
				{
						base.OnEnable();
						PreapareBattle();
				}

				public void PreapareBattle()
				{
						GameMaster.Switcher.Clear();
						ResourceLoader.Clean();
						BattlePlayerLog.ClearLog();

						// These are set to 1 so the counters are nonzero while the real totals are
						// still unknown. CreateHud and DownloadContent later overwrite them with
						// the actual counts.
						_guiAssetsToLoad = 1;
						_monstersAssetsToDownload = 1;
						_locationAssetsDownloaded = false;
						BattleFinished = false;

						UnloadAllUsedBundles();

						// The screen is kept awake during the battle. Cleanup restores the system
						// setting.
						Screen.sleepTimeout = SleepTimeout.NeverSleep;
						SetBattleSpeed(1.4f);
						_gameplayContainer.SetActive(false);
						Downloader.Setup();
						// Without a hero no battle is requested, and the exit flags keep their
						// previous values.
						if(GameMaster.Hero == null) return;

						RemoveBattleGround();
						IsExiting = false;
						BattleExpired = false;
						_skippingBattle = false;
						_battleEndResponseReceived = false;
						_victoryPopupConfig = null;

						RequestBattle();
						BeforeBattleStart();
						if(Camera.main != null) Camera.main.clearFlags = CameraClearFlags.Depth;
				}

				protected void ClearControllers()
				{
						for(int i = 0; i < _controllers.Count; i++)
						{
								_controllers[i].Clear();
						}
						_controllers.Clear();
				}

				protected override void OnDisable()
				{
						Cleanup();
						base.OnDisable();
				}

				public void Cleanup(bool clearPopups = true)
				{
				    // Nothing is cleaned up while the application is closing.
				    if (GameMaster.IsAppClosing())
				        return;

						Timer.RemoveTimer(TimerType.BattleFight);
						ResourceLoader.Clean();

						IsReplay = false;
						IsRecreatingBattle = false;
						ResourceLoader.Temporary.Remove("maindottemplate");
						// When the component is already disabled, only the static and loader state
						// above is reset. The rest of the cleanup runs only while it is enabled.
						if(!enabled)
						{
								base.OnDisable();
								return;
						}

						ClearControllers();
						UnloadAllUsedBundles();

						if(Downloader != null) Downloader.ScreenClosing();

						Screen.sleepTimeout = SleepTimeout.SystemSetting;
						_skippingBattle = false;
						if(BattleAnimation != null)
						{
								BattleAnimation.SetAnimationAction(null);
								BattleAnimation.StopAnimations();
								BattleAnimation = null;
						}

						HeroBodiesManager.ResetAvatarAnimation();
						SetBattleSpeed(1);
						DestroyHud();
						_battleDecration = null;
						RemoveBattleGround();
						if(clearPopups)
						{
								PopupManager.Instance.HidePopup(PopupType.BattleVictory);
								PopupManager.Instance.HidePopup(PopupType.BattleDefeat);
						}

						GameMaster.Jobs.RemoveDelayedJobByCreator(this);
						TweensManager.RemoveAllAnimationsByCreator(this);
						GameMaster.SetDefaultCameraSetting();
				}

				private static void BeforeBattleStart()
				{
						PopupManager.Instance.Clear(false, false);
				}

				protected virtual void RequestBattle()
				{
						if(!IsRecreatingBattle)
						{
								var scheduledBattle = GameMaster.Hero.Activity.ScheduledBattle;
								if(scheduledBattle == null)
								{
										Log.Message(MessageType.Error, "no scheduled battle, exiting");
										GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BattleMap);
										return;
								}

								GameMaster.Hero.Activity.StartNewBattle(scheduledBattle.LocationID,
								                                        scheduledBattle.StageNumber,
								                                        scheduledBattle.Mode,
								                                        scheduledBattle.Difficulty, () => {
																									CreateBattleFlow();
																									StartBattle();
								                                        },
								                                        scheduledBattle.IsEvent);
						}
						else
						{
								CreateBattleFlow();
								StartBattle();
						}

						// The scheduled battle is consumed immediately, even though StartNewBattle
						// may call back later.
						GameMaster.Hero.Activity.ScheduledBattle = null;
				}

				protected void CreateBattleFlow()
				{
						var info = GameMaster.World.CurrentBattleInfo;
						if(info != null) info.IsReplay = IsReplay;
						BattleFlow = new Tornelia.Questland.Battle.BattleFlow(info);
						BattleFlow.OnBattleFinished += HandleBattleFinished;
						BattleFlow.OnDefendersWaveDefeated += GoToNextDefendersWave;
						BattleFlow.OnPlayerDecision += PlayerDecision;
				}

				protected void StartBattle()
				{
						Downloader.Show();

						if(GameplaySettings.TestDots.Get())
						{
								// In test-dots mode the main dot template must be loaded before
								// the HUD preload starts. Cleanup removes it again.
								ResourceLoader.Temporary.LoadFromMixedGraphics("maindottemplate", dotTemplate => { PreloadHudElements(); });
						}
						else
						{
								PreloadHudElements();
						}
				}

				private class EnemySpellToLoad
				{
						public int EnemyID;

						public int SpellID;

						public string PrefabName;
				}

				private void RemoveBattleGround()
				{
						if(_currentAnimationScreen == null) return;
						_currentAnimationScreen.SetActive(false);
						Destroy(_currentAnimationScreen);
				}

				private void SetBattleSpeed(float speed)
				{
						// While skipping, the time scale is frozen at the value set by BeforeSkip.
						// Cleanup resets _skippingBattle before it restores speed 1.
						if(_skippingBattle) return;
						UnityEngine.Time.timeScale = speed;
				}

				protected virtual List<string> GetGenericUIAssets()
				{
						var list = new List<string>
						{
								GameplaySettings.TestDots.Get() ? string.Empty : "UUIBattleGUI_History",
								GameplaySettings.TestDots.Get() ? "UUIBattleGUI_AttackNumbersDots" : "UUIBattleGUI_AttackNumbers",
								"UUIBattleGUI_FightInfo",
								"UUIBattleGUI_Skip",
								GameplaySettings.TestDots.Get() ? string.Empty : "UUIBattleGUI_Passives"
						};
						// Auto-attack controls are left out during replays, recreated battles and
						// test-dots mode.
						if(!IsReplay && !IsRecreatingBattle && !GameplaySettings.TestDots.Get()) list.Add("UUIBattleGUI_AutoAttackMode");
						if(BattleFlow.BattleInfo().Config.Mode == BattleModeType.Campaign)
						{
								list.Add("UUIBattleGUI_CampaignTopBar");
						}
						if(BattleFlow.BattleInfo().Config.TurnsLimit > 0)
						{
								list.Add("UUIBattleGUI_RoundsLeft");
						}
						return list;
				}

				protected virtual List<string> GetHeroUIAssets()
				{
						return new List<string> {GameplaySettings.TestDots.Get() ? "UUIBattleGUI_HeroDots" : "UUIBattleGUI_Hero", "UUIBattleGUI_MeleeAnimator", "UUIBattleGUI_Blood"};
				}

				private Dictionary<SpellTargetType, string> GetSpellsUIAssets()
				{
						return new Dictionary<SpellTargetType, string>
						{
								{SpellTargetType.Enemy, "UUIBattleGUI_Spell_Fireball"},
								{SpellTargetType.AllEnemies, "UUIBattleGUI_Spell_Blizzard"},
								{SpellTargetType.Self, "UUIBattleGUI_Spell_Heal"},
						};
				}

				private Dictionary<SpellTargetType, string> GetEnemySpellsUIAssets()
				{
						return new Dictionary<SpellTargetType, string>
						{
								{SpellTargetType.Enemy, "UUIBattleGUI_EnemySpell_Fireball"},
								{SpellTargetType.AllEnemies, "UUIBattleGUI_EnemySpell_Blizzard"},
								{SpellTargetType.Self, "UUIBattleGUI_EnemySpell_Heal"},
						};
				}

				protected virtual List<string> GetDefenderUIAssets()
				{
						var list = new List<string>
						{
								"UUIBattleGUI_EnemyMarker",
								"UUIBattleGUI_Enemy"
						};
						if(BattleFlow.BattleInfo().IsPvP())
						{
								list.Add("UUIBattleGUI_ArenaEnemy");
						}

						if(GameplaySettings.TestDots.Get())
						{
								list.Remove("UUIBattleGUI_EnemyMarker");
								list.Add("UUIBattleGUI_EnemySelection");
								list.Remove("UUIBattleGUI_Enemy");
								list.Add("UUIBattleGUI_EnemyDots");
						}
						return list;
				}

				private int PreloadNewSkills()
				{
					var warriors = BattleFlow.Scenario.BattleInfo.GetAllWarriors();
					var skillsInBattle = new HashSet<int>();
					var passivesInBattle = new HashSet<int>();

					var defaultActive = GameMaster.World.CustomGraphics.Get(_defaultActiveSkill);
					var defaultActiveGraphicsID = defaultActive != null ? defaultActive.AssetBundleInfo.GraphicsId : 0;
					var defaultPassive = GameMaster.World.CustomGraphics.Get(_defaultPassiveSkill);
					var defaultPassiveGraphicsID = defaultPassive != null ? defaultPassive.AssetBundleInfo.GraphicsId : 0;

					for(var i = 0; i < warriors.Count; i++)
					{
						var skills = warriors[i].GetAllSpells();
						if(skills != null)
						{
								for(var j = 0; j < skills.Length; j++)
								{
										var spell = skills[j];
										var skill = GameMaster.World.AbilitiySkills.GetSkill(spell.Stats.ID);
										var skillGraphics = skill.GetSkillAnimationBundleInfo();
										var skillGraphicsID = defaultActiveGraphicsID;
										if(skillGraphics != null && skillGraphics.GraphicsId != 0)
										{
												skillGraphicsID = skillGraphics.GraphicsId;
										}
										else
										{
												GLog.Warning("missing skill graphics in skill id: " + spell.Stats.ID);
										}

										skillsInBattle.Add(skillGraphicsID);
								}
						}

						var passives = warriors[i].GetAllPassiveEffects();
						if(passives != null)
						{
								for(var j = 0; j < passives.Count; j++)
								{
										var passive = passives[j];
										var passiveGraphicsID = passive.Stats.AnimationAssetID;
										if(passiveGraphicsID == 0)
										{
												GLog.Warning("missing passive animation graphics in passive id: " + passive.Stats.ID);
												passiveGraphicsID = defaultPassiveGraphicsID;
										}

										passivesInBattle.Add(passiveGraphicsID);
								}
						}
					}

					if(!GameplaySettings.IsProd())
					{
							//append skills from custom bundles
							if(GameMaster.Switcher.TestActiveSkill)
							{
									// In test mode every collected graphics ID is bound to the
									// test prefab without notifying. The set is then cleared so
									// that nothing is downloaded or counted for it.
									foreach(var graphicsID in skillsInBattle.Each())
									{
										InstantiateSkillAnimation(graphicsID, GameMaster.Switcher.TestActiveSkill, false);
									}
									skillsInBattle.Clear();
							}
							if(GameMaster.Switcher.TestPassiveSkill)
							{
									foreach(var graphicsID in passivesInBattle.Each())
									{
											InstantiateSkillAnimation(graphicsID, GameMaster.Switcher.TestPassiveSkill, false);
									}
									passivesInBattle.Clear();
							}
					}

					skillsInBattle.UnionWith(passivesInBattle);

					foreach(var graphicsID in skillsInBattle.Each())
					{
							var info = GameMaster.Resources.GetAssetBundleInfo(graphicsID);
							ResourceLoader.LoadGameObjectFromBundle(info, loaded => {
									if(!loaded)
									{
											GLog.Warning("cannot load pet skill prefab from bundle, loading default");
											ResourceLoader.LoadFromMixedGraphics(_defaultActiveSkill, null, defaultLoaded => {
													InstantiateSkillAnimation(graphicsID, defaultLoaded, true);
											});
									}
									else
									{
											InstantiateSkillAnimation(graphicsID, loaded, true);
									}
							});
					}

					// The returned count must equal the number of InstantiateSkillAnimation calls
					// made with notifyAssetsLoaded set to true. That means one per graphics ID
					// left in the set, plus one for the default passive. In the test passive-skill
					// branch that passive instance is created at once and notifies immediately, so
					// it is not added to the count.
					var count = skillsInBattle.Count;
					if(!GameplaySettings.IsProd() && GameMaster.Switcher.TestPassiveSkill)
					{
							InstantiateSkillAnimation(0, GameMaster.Switcher.TestPassiveSkill, true);
					}
					else
					{
							ResourceLoader.LoadFromMixedGraphics(_defaultPassiveSkill, null, defaultLoaded => {
									InstantiateSkillAnimation(0, defaultLoaded, true);
							});
							count++;
					}
					return count;
			}

				private void InstantiateSkillAnimation(int assetID, GameObject loaded, bool notifyAssetsLoaded)
				{
						var created = Instantiate(loaded, _hudParent, false);

						var controller = created.GetComponent<MultipleSpellsBehaviour>();
						controller.AnimationID = assetID;
						_controllers.Add(new AllSkillsController(BattleFlow, controller));
						_controllers.Add(new PassiveNotificationController(BattleFlow, controller));

						_controllers.Add(new AttackListenerController(BattleFlow, controller));
						if(notifyAssetsLoaded) GuiAssetLoaded();
				}

				private void PreloadHudElements()
				{
						_loadedHudElements.Clear();
						var testDots = GameplaySettings.TestDots.Get();
						var genericUIAssets = GetGenericUIAssets();
						// Empty names stand for assets that are switched off in test-dots mode.
						// They are removed before loading.
						if(genericUIAssets != null) genericUIAssets.RemoveAll(string.IsNullOrEmpty);
						var heroUIAssets = GetHeroUIAssets();
						var spellsUIAssets = GetSpellsUIAssets();
						var enemySpellsUIAssets = GetEnemySpellsUIAssets();
						var defenderUIAssets = GetDefenderUIAssets();

						var allGuiAssets = new HashSet<string>();
						if(genericUIAssets != null) allGuiAssets.UnionWith(genericUIAssets);
						if(heroUIAssets != null) allGuiAssets.UnionWith(heroUIAssets);
						// In test-dots mode hero spells use the skill animation bundles instead of
						// these prefabs.
						if(!testDots && spellsUIAssets != null) allGuiAssets.UnionWith(spellsUIAssets.Values);
						if(enemySpellsUIAssets != null) allGuiAssets.UnionWith(enemySpellsUIAssets.Values);
						if(defenderUIAssets != null) allGuiAssets.UnionWith(defenderUIAssets);

						// Every key is registered as null before any load starts.
						// StorePreloadedGUITemplate then waits until no null values remain, which
						// stops a load that completes early from triggering CreateHud too soon.
						foreach(var guiAsset in allGuiAssets.Each())
						{
								_loadedHudElements[guiAsset.ToLower()] = null;
						}

						foreach(var guiAsset in allGuiAssets.Each())
						{
								var preloadedName = guiAsset.ToLower();
								// Keys are lowercased both here and in LoadHud, so the lookup does
								// not depend on the case of the asset name.
								ResourceLoader.LoadFromMixedGraphics(guiAsset.ToLower(), guiAsset,
								                                     preloaded => { StorePreloadedGUITemplate(preloaded, preloadedName); });
						}
				}

				private void StorePreloadedGUITemplate(GameObject prealoaded, string preloadedName)
				{
						if(prealoaded == null)
						{
								Log.Message(MessageType.Error, "null preloaded gui template");
								return;
						}

						if(preloadedName == null)
						{
								Log.Message(MessageType.Error, "null preloaded gui name");
								return;
						}

						_loadedHudElements[preloadedName] = prealoaded;
						// The method returns while any template is still missing. Only the
						// callback that fills the last slot builds the HUD. A template that never
						// loads, or that loads as null, leaves CreateHud uncalled.
						foreach(var item in _loadedHudElements.Each())
						{
								if(item.Value == null) return;
						}
						//all gui assets are prepared, now we can create it
						CreateHud();
				}

				private void CreateHud()
				{
						if(this == null || this.Destroyed()) return;
						DestroyHud();
						var testDots = GameplaySettings.TestDots.Get();

						//generic ui
						var genericUIAssets = GetGenericUIAssets();
						genericUIAssets.RemoveAll(string.IsNullOrEmpty);

						//hero ui
						var heroUIAssets = GetHeroUIAssets();
						var spellsUIAssets = GetSpellsUIAssets();
						var enemySpellsUIAssets = GetEnemySpellsUIAssets();

						var defenderUIAssets = GetDefenderUIAssets();


						var warriors = BattleFlow.BattleInfo().GetAllAttackers();
						var hero = (warriors != null && warriors.Count > 0) ? warriors[0] : null;
						var spells = hero != null ? hero.GetAllSpells() : null;

						var heroSpellsToLoad = new Dictionary<int, string>();
						var activeSpellGraphicBundlesCount = 0;
						if(testDots)
						{
								activeSpellGraphicBundlesCount = PreloadNewSkills();
						}
						else
						{
								if(spells != null)
								{
										for(var i = 0; i < spells.Length; i++)
										{
												string heroUIAssetName;
												if(!spellsUIAssets.TryGetValue(spells[i].Stats.Target, out heroUIAssetName)) continue;

												heroSpellsToLoad[spells[i].Stats.ID] = heroUIAssetName;
										}
								}
						}

						var defenders = BattleFlow.BattleInfo().GetAllDefenders();

						var enemySpellsToLoad = new List<EnemySpellToLoad>();
						if(!GameplaySettings.TestDots.Get())
						{
								for(var i = 0; i < defenders.Count; i++)
								{
										var currentDefender = defenders[i];
										var enemySpells = currentDefender.GetAllSpells();
										if(enemySpells == null)
										{
												continue;
										}

										for(var y = 0; y < enemySpells.Length; y++)
										{
												string uiAssetName;
												if(!enemySpellsUIAssets.TryGetValue(enemySpells[y].Stats.Target, out uiAssetName)) continue;
												var defenderID = currentDefender.InitialStats.ID;
												var defenderSpellID = enemySpells[y].Stats.ID;
												// Each pair of enemy ID and spell ID is loaded only
												// once, even if a defender lists the same spell more
												// than once.
												var added = enemySpellsToLoad.FirstOrDefault(storedSpell => storedSpell.EnemyID == defenderID && storedSpell.SpellID == defenderSpellID);
												if(added == null)
														enemySpellsToLoad.Add(new EnemySpellToLoad
														{
																EnemyID = defenderID,
																SpellID = defenderSpellID,
																PrefabName = uiAssetName
														});
										}
								}
						}

						_guiAssetsToLoad = genericUIAssets.Count + heroUIAssets.Count + heroSpellsToLoad.Count +
								defenderUIAssets.Count*defenders.Count +
								enemySpellsToLoad.Count +
								activeSpellGraphicBundlesCount;

						for(var i = 0; i < genericUIAssets.Count; i++)
						{
								LoadHud(genericUIAssets[i]);
						}

						var heroID = hero != null ? hero.InitialStats.ID : 0;
						for(var i = 0; i < heroUIAssets.Count; i++)
						{
								LoadHud(heroUIAssets[i], heroID);
						}

						foreach(var keyValuePair in heroSpellsToLoad)
						{
								LoadHud(keyValuePair.Value, heroID, keyValuePair.Key);
						}

						for(var i = 0; i < defenderUIAssets.Count; i++)
						{
								for(var j = 0; j < defenders.Count; j++)
								{
										LoadHud(defenderUIAssets[i], defenders[j].InitialStats.ID);
								}
						}

						for(var i = 0; i < enemySpellsToLoad.Count; i++)
						{
								var toLoad = enemySpellsToLoad[i];
								LoadHud(toLoad.PrefabName, toLoad.EnemyID, toLoad.SpellID);
						}
						CreateControllers(HeroBodiesManager.MainHeroBody.CurrentBody, heroID, 0);

						// The cached templates are cleared only after every LoadHud call has used
						// them, because LoadHud looks its templates up in this dictionary.
						_loadedHudElements.Clear();
				}

				private void LoadHud(string guiElementName, int warriorID = 0, int spellID = 0)
				{
						var key = guiElementName.ToLower();

						GameObject cached;
						if(!_loadedHudElements.TryGetValue(key, out cached))
						{
								Log.Message(MessageType.Error, "cannot create battle hud element: " + guiElementName);
						}
						// A missing template still counts as loaded, so the loading counter can
						// reach zero.
						if(cached == null)
						{
								Log.Message(MessageType.Warning, "cannot find hud element: ", guiElementName);
								GuiAssetLoaded();
								return;
						}

						var parent = _hudParent;

						var created = Instantiate(cached, parent, false);
						if(created == null)
						{
								Log.Message(MessageType.Warning, "cannot instantiate hud element: ", guiElementName);
								GuiAssetLoaded();
								return;
						}

						CreateControllers(created, warriorID, spellID);
						GuiAssetLoaded();
				}

				protected void CreateControllers(GameObject created, int warriorID, int spellID = 0)
				{
						if(!created)
								return;

						var warrior = GameMaster.World.CurrentBattleInfo.GetWarrior(warriorID);
						var spell = spellID > 0 && warrior != null ? warrior.GetSpell(spellID) : null;

						if(warrior != null)
						{
								var warriorListenerViews = created.GetComponentsInChildren<IWarriorListenerView>(true);
								for(var i = 0; i < warriorListenerViews.Length; i++)
								{
										_controllers.Add(new WarriorListenerController(warrior, warriorListenerViews[i]));
								}
								var warriorActionViews = created.GetComponentsInChildren<IWarriorActionView>(true);
								for(var i = 0; i < warriorActionViews.Length; i++)
								{
										_controllers.Add(new WarriorActionController(warrior, warriorActionViews[i]));
								}
								var passiveEffectViews = created.GetComponentsInChildren<IPassiveEffectView>(true);
								for(var i = 0; i < passiveEffectViews.Length; i++)
								{
										_controllers.Add(new PassiveEffectController(warrior, passiveEffectViews[i]));
								}
						}

						if(spell != null)
						{
								var spellViews = created.GetComponentsInChildren<ISpellView>(true);
								var spellAnimationController = created.GetComponent<MultipleSpellsBehaviour>();
								for(var i = 0; i < spellViews.Length; i++)
								{
										// In test-dots mode, SpellBehaviour views on a
										// MultipleSpellsBehaviour object are skipped, because that
										// object is driven by the skill controllers.
										if(GameplaySettings.TestDots.Get() && spellAnimationController != null && spellViews[i] is SpellBehaviour)
												continue;
										_controllers.Add(new SpellController(spell, spellViews[i]));
								}
						}

						var attackViews = created.GetComponentsInChildren<IAttackView>(true);
						for(var i = 0; i < attackViews.Length; i++)
						{
								_controllers.Add(new AttackListenerController(BattleFlow, attackViews[i]));
						}

						var passiveNotifications = created.GetComponentsInChildren<IPassivesNotificationView>(true);
						for(var i = 0; i < passiveNotifications.Length; i++)
						{
								_controllers.Add(new PassiveNotificationController(BattleFlow, passiveNotifications[i]));
						}
				}

				private void DestroyHud()
				{
						if(this == null || this.Destroyed() || _hudParent == null || _hudParent.Destroyed()) return;
						foreach(Transform child in _hudParent)
						{
								if(child == null || child.Destroyed()) continue;
								Destroy(child.gameObject);
						}
				}

				private void GuiAssetLoaded()
				{
						// The counter reaches zero exactly once per HUD build, and only then does
						// the content download start. A miscount in CreateHud either stalls
						// loading forever or starts the download early. A negative value never
						// equals zero, so it also stalls.
						--_guiAssetsToLoad;
						if(_guiAssetsToLoad != 0) return;

						Log.Message(MessageType.Debug, "all gui asset loaded");
						DownloadContent();
				}

				private void DownloadContent()
				{
						UnloadAllUsedBundles();

						var enemies = GameMaster.World.CurrentBattleInfo.GetAllDefenders();
						if(enemies == null)
						{
								GLog.Error("All enemies are null in download content!");
								return;
						}

						var uniqueEnemyGraphics = new HashSet<int>();
						for(int i = 0, max = enemies.Count; i < max; i++)
						{
								var enemy = enemies[i];
								if(enemy == null || enemy.InitialStats == null) continue;

								var monsterGraphicID = enemy.InitialStats.GraphicID;
								if(monsterGraphicID > 0) uniqueEnemyGraphics.Add(monsterGraphicID);
						}

						// Enemies are counted by distinct graphic ID, so each bundle is downloaded
						// once and shared by every defender that uses it. Defenders with a graphic
						// ID of 0 or less get no model.
						_monstersAssetsToDownload = uniqueEnemyGraphics.Count;
						_locationAssetsDownloaded = false;
						_locationBundle = null;

					var battleLocation = GetBattleLocation();
					if(battleLocation == null)
					{
							GLog.Error("location is null in Download content!");
							// A missing location still marks location loading as done, so the
							// battle can continue without a decoration.
							InvokeOnStoreBattleDecorationFinished();
					}
					else
					{
							GameMaster.Resources.GetAssetBundle(battleLocation.AssetBundleInfo, StoreBattleDecoration);
					}

					foreach(var enemyGraphic in uniqueEnemyGraphics)
					{
							var currentID = enemyGraphic;
							// If this screen was destroyed before the bundle arrived, onFinish is
							// still called so the resource system can release the bundle.
							GameMaster.Resources.GetAssetBundle(currentID, (resource, onFinish) => {
									if(this == null || this.Destroyed())
									{
											onFinish();
											return;
									}
									StoreDownloadEnemy(currentID, resource != null ? resource.Bundle : null, onFinish);
							});
					}

					Downloader.ShowDownloadStatus();
				}

				protected virtual BattleLocation GetBattleLocation()
				{
						return GameMaster.World.BattleLocations.GetBattleLocationByType(GameMaster.World.CurrentBattleInfo.Config.LocationType);
				}

				private void UnloadAllUsedBundles()
				{
						foreach(var unload in _bundlesUnloadActions)
						{
								if(unload != null)
								{
										unload();
								}
						}

						_bundlesUnloadActions.Clear();
						_locationBundle = null;
						_downloadedEnemies.Clear();
				}

				private void StoreBattleDecoration(ResourceInfo resource, Action onFinish)
				{
						if(resource != null && resource.Bundle != null)
						{
								_locationBundle = ResourceLoader.GetObjectFromBattleBundle(resource.Bundle);

								if(_locationBundle == null)
								{
										Log.Message(MessageType.Warning, "location decoration prefab is null");
								}
								else
								{
										Log.Message(MessageType.Debug, "location decoration downloaded");
								}
						}
						else
						{
								Log.Message(MessageType.Warning, "location decoration bundle is null");
						}

						onFinish();
						InvokeOnStoreBattleDecorationFinished();
				}

				private void InvokeOnStoreBattleDecorationFinished()
				{
						_locationAssetsDownloaded = true;
						LoadLevelIfAllResourcesDownloaded();
				}


				private void StoreDownloadEnemy(int graphicID, AssetBundle bundle, Action onFinish)
				{
						if(bundle != null)
						{
								if(_downloadedEnemies.ContainsKey(graphicID))
								{
										Log.Message(MessageType.Warning, "enemy already stored with graphic id: ", graphicID);
								}
								else
								{
										// Each loaded monster decrements the counter once. A
										// duplicate graphic ID or a null bundle never decrements
										// it, so the level waits until the location also finishes.
										ResourceLoader.GetMonsterFromBundle(bundle, loaded => {
												_downloadedEnemies[graphicID] = loaded;
												--_monstersAssetsToDownload;
												LoadLevelIfAllResourcesDownloaded();
										});

										Log.Message(MessageType.Debug, "enemy downloaded: ", graphicID);
								}

								_bundlesUnloadActions.Add(onFinish);
						}
						else
						{
								Log.Message(MessageType.Warning, "enemy bundle is null, id: ", graphicID);
								onFinish();
						}
				}

				private void LoadLevelIfAllResourcesDownloaded()
				{
						if(_monstersAssetsToDownload > 0 || !_locationAssetsDownloaded)
						{
								if(_monstersAssetsToDownload > 0) Log.Message(MessageType.Debug, "waiting for enemies to download");
								if(!_locationAssetsDownloaded) Log.Message(MessageType.Debug, "waiting for enemies resources to load");
								return;
						}

						Log.Message(MessageType.Debug, "all content downloaded");
						ResourceLoader.LoadFromMixedGraphics("questbattle_template", null, LoadLevel);
				}

				private void LoadLevel(GameObject template)
				{
						if(template == null)
						{
								Log.Message(MessageType.Error, "cannot load main battle template");
								return;
						}

						Log.Message(MessageType.Debug, "battle template loaded");

						_currentAnimationScreen = Instantiate(template, Vector3.zero, Quaternion.identity);
						if(_currentAnimationScreen == null)
						{
								Log.Message(MessageType.Error, "cannot instantiate battle animation screen");
								return;
						}
						ReplacementShaderEffect.UpdateEffect();
						var warriors = GameMaster.World.CurrentBattleInfo.GetAllAttackers();
						var hero = (warriors != null && warriors.Count > 0) ? warriors[0] : null;
						CreateControllers(_currentAnimationScreen, hero != null ? hero.InitialStats.ID : (int) GameMaster.Hero.ID, 0);
						// The level stays hidden until StartAndGenerateBattle activates it.
						_currentAnimationScreen.SetActive(false);

						BattleAnimation = _currentAnimationScreen.GetComponent<ForestBattleBehaviour>();
						if(GameMaster.Switcher.TestBattleDecoration != null)
						{
								CreateBattleDecoration(GameMaster.Switcher.TestBattleDecoration);
						}
						else
						{
								CreateBattleDecoration(_locationBundle);
						}
				LoadEnemies();
						AllResourcesLoaded();
				}

				private void CreateBattleDecoration(GameObject template)
				{
						if(template != null)
						{
								var decoration = Instantiate(template, _currentAnimationScreen.transform, false);
								StaticBatchingUtility.Combine(decoration);
								if(decoration != null)
								{
										_battleDecration = decoration.GetComponent<BattleDecorationBehaviour>();
										_battleDecration.WeatherParent = BattleAnimation.BattleCamera.transform.parent;
										BattleAnimation.BattleCamera.backgroundColor = _battleDecration.clearColor;
										Log.Message(MessageType.Debug, "decoration created");
								}
								else
								{
										GLog.Error("cannot instantiate battle decoration",
										           GameMaster.World.CurrentBattleInfo.Config.LocationType);
								}
						}
						else
						{
								GLog.Error("cannot load battle decoration", GameMaster.World.CurrentBattleInfo.Config.LocationType);
						}

						FaceCameraBehaviour.SetCamera(BattleAnimation.BattleCamera);
				}

				#region Loading enemies
				protected virtual void LoadEnemies()
				{
						var defenders = GameMaster.World.CurrentBattleInfo.GetAllDefenders();
						for(int i = 0, c = defenders.Count; i < c; i++)
						{
								var enemy = defenders[i];

								GameObject monsterPrefab;
								_downloadedEnemies.TryGetValue(enemy.InitialStats.GraphicID, out monsterPrefab);
								if(monsterPrefab == null)
								{
										Log.Message(MessageType.Debug, "null monster prefab", enemy.InitialStats.GraphicID);
								}
								CreateMonsterObject(monsterPrefab, enemy);
						}

						Log.Message(MessageType.Debug, "all enemies loaded");
				}

				protected GameObject CreateMonsterObject(GameObject monsterPrefab, IWarriorModel enemy)
				{
						// Defenders with no downloaded model get no object and no controllers.
						if(monsterPrefab == null) return null;

						var info = GameMaster.World.CurrentBattleInfo;
						var waveNumber = info.GetWaveForWarrior(enemy.InitialStats.ID);
						// Monster anchors are taken from the tail of _monsterPositions, one per
						// defender wave. Example: 5 positions and 3 waves put wave 0 at index 2
						// and wave 2 at index 4. There must be at least as many positions as
						// waves, or the index goes out of range.
						var monsterPositionIndex = BattleAnimation._monsterPositions.Length - info.DefenderWavesCount + waveNumber;

						var monsterObject = Instantiate(monsterPrefab, BattleAnimation._monsterPositions[monsterPositionIndex], false);
						if(monsterObject == null)
						{
								return null;
						}

						var additionalEnemies = info.GetDefendersInWave(waveNumber).Length;
						monsterObject.transform.localPosition = GameplaySettings.TestDots.Get()
								? BattleAnimation.GetNewMonsterPosition(enemy.InitialStats.Position, enemy.InitialStats.BattleLine)
								: ForestBattleBehaviour.GetMonsterPosition(
										enemy.InitialStats.Position, additionalEnemies);

						monsterObject.transform.localScale = Vector3.one*enemy.InitialStats.GraphicScale;
						monsterObject.SetActive(true);
						CreateControllers(monsterObject, enemy.InitialStats.ID, 0);
						enemy.CustomData = new WarriorCustomData { GameObject = monsterObject };
						Log.Message(MessageType.Debug, "enemy created: ", enemy.InitialStats.ID);
						return monsterObject;
				}

				protected void AssignMonsterObject(Transform t, Vector3 position, Vector3 scale, IWarriorModel enemy)
				{
						var info = GameMaster.World.CurrentBattleInfo;
						var waveNumber = info.GetWaveForWarrior(enemy.InitialStats.ID);
						var monsterPositionIndex = BattleAnimation._monsterPositions.Length - info.DefenderWavesCount + waveNumber;
						var monsterParent = BattleAnimation._monsterPositions[monsterPositionIndex];
						t.SetParent(monsterParent);
						ResourceLoader.SetLayer(t, monsterParent.gameObject.layer);
						t.localPosition = position;
						t.localScale = scale;
						t.localRotation = Quaternion.identity;
				}

				private void AllResourcesLoaded()
				{
						if(Downloader == null)
						{
								StartAndGenerateBattle();
								return;
						}

						Downloader.CallWhenReadyToStart(StartAndGenerateBattle);
				}
				#endregion
				private bool IsAutoAttack()
				{
						return GetAttackMode() == BattleAttackMode.FullAuto;
				}

				protected virtual BattleAttackMode GetAttackMode()
				{
						return GameplaySettings.AutoBattle.Get();
				}

				protected virtual void PlayMusic()
				{
						if(GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle)
						{
								Audio.PlayBattleMusic();
						}
				}

				private void StartAndGenerateBattle()
				{
						if(BattleFlow == null)
						{
								GLog.Error("Battle Flow is null! Cannot start battle");
								return;
						}
						BattleFlow.Initialize();
						PlayMusic();
						GameMaster.Events.RiseNextFrame(GameEventType.BattleBegin, new BattleBeginEventParam { IsAutoAttack = IsAutoAttack(), BattleFlow = BattleFlow});

						if(_gameplayContainer != null) _gameplayContainer.SetActive(true);
						if(_currentAnimationScreen != null) _currentAnimationScreen.SetActive(true);
						if(BattleAnimation == null)
						{
								GLog.Error("Battle Animation in Start Battle is null can't start battle correctly");
						}
						else
						{
								var enemy = 0;
								if(BattleAnimation._monsterPositions != null)
								{
										// This uses the same tail offset as CreateMonsterObject.
										// The +1 passed below selects the anchor after the offset.
										enemy = BattleAnimation._monsterPositions.Length - GameMaster.World.CurrentBattleInfo.DefenderWavesCount;
								}
								else
								{
										GLog.Error("_monsterPosition array in Battle animation is null");
								}
								BattleAnimation.SetAnimationToEnemy(enemy + 1);
								BattleAnimation.SetAnimationAction(MoveAnimationFinished);

								if(!GameMaster.Flags.EventBossCameraAnimationEnabled &&
								   GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.EventBossBattle)
										BattleAnimation.MoveToEnd();
								else
										BattleAnimation.MoveToNextMonster();
						}

						RuntimeProfiler.OnBattleLoaded();
						// Bundles are unloaded once the level is built, because the prefabs have
						// already been instantiated from them.
						UnloadAllUsedBundles();
						GameMaster.Events.Rise(GameEventType.NewBattleEnemyCamera, BattleAnimation.BattleCamera);
				}

				private void MoveAnimationFinished()
				{
						if(this == null || this.Destroyed() || transform == null || transform.Destroyed() || gameObject == null) return;
						// Presentation stops after the battle has ended or been skipped, or after
						// the screen has been disabled.
						if(!enabled || _battleEndResponseReceived || BattleFlow == null) return;

						var defenders = BattleFlow.BattleInfo().GetDefendersInWave(BattleFlow.CurrentWave);
						if(defenders == null) return;
						for(var i = 0; i < defenders.Length; i++)
						{
								// The first boss in the wave starts the boss presentation instead.
								// BossPresentationFinished then continues through
								// NotifyCameraMoveFinished.
								switch(defenders[i].InitialStats.AI)
								{
										case WarriorAI.MobBoss:
										case WarriorAI.MobCampaignBoss:
												GameMaster.Events.Rise(GameEventType.BossPresentation, defenders[i]);
												return;
								}
						}

						NotifyCameraMoveFinished();
				}

				private void NotifyCameraMoveFinished()
				{
						var defenders = GameMaster.World.CurrentBattleInfo.GetDefendersInWave(BattleFlow.CurrentWave);
						GameMaster.Events.Rise(GameEventType.WarriorsWaveEncountered);
						for(var i = 0; i < defenders.Length; i++)
						{
								var index = i;
								GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.5, () =>
								{
										GameMaster.Events.Rise(GameEventType.ShowWarriorInfo, defenders[index].InitialStats.ID);
										if(index == 0 && GameplaySettings.TestDots.Get())
										{
												GameMaster.Events.Rise(GameEventType.BattleEnemySelected, defenders[index].InitialStats.ID);
										}
								}, this));
						}
						// The wait covers the 0.5 s info jobs plus 0.5 s for each extra defender,
						// with 0.2 s of slack. Example: 3 defenders give 0.7 + 0.5*2 = 1.7 s
						// before AfterWavePresented runs.
						float waitBeforeCallback = 0.7f + 0.5f * (defenders.Length - 1);
						GameMaster.Jobs.AddJob(Job.CreateDelayedSec(
								waitBeforeCallback,
								AfterWavePresented, this));
				}

				private void AfterWavePresented()
				{
						// Wave 0 starts the fight. Later waves only show the passives of their
						// defenders.
						if(BattleFlow.CurrentWave == 0)
						{
								BattleFlow.StartBattle();
						}
						else
						{
								BattleFlow.ShowWavePassives();
						}
				}

				private static Reward CreateReward(Tornelia.Questland.Battle.BattleInfo info)
				{
						if(info == null) return null;

						var gameInfo = info.Config.Rewards;
						if(gameInfo == null || gameInfo.Length == 0) return null;

						var data = new RewardData();

						for(var i = 0; i < gameInfo.Length; i++)
						{
								var reward = gameInfo[i];
								// Negative template IDs mark currencies: -1 is gold, -2 is premium
								// and -3 is experience. Positive IDs are items, and 0 is ignored.
								switch(reward.TemplateID)
								{
										case -1:
												data.Gold = reward.Amount;
												break;
										case -2:
												data.Premium = reward.Amount;
												break;
										case -3:
												data.Experience = reward.Amount;
												break;
										default:
											if(reward.TemplateID > 0)
												data.CustomItems.Add(GearItem.CreateItem((uint)reward.TemplateID, reward.Amount).Data);
											break;
								}
						}

						var stage = GameMaster.World.BattleLocations.GetStageByLocationTypeAndNumber(info.Config.LocationType,
																																																 info.Config.StageNumber);
						if(stage != null)
						{
							var itemUpgradeCurrencyCount = stage.GetItemUpgradeCurrency((BattleDifficulty) info.Config.Difficulty);
							var itemUpgradeCurrencyItemDefId = GameMaster.World.Config.ItemUpgradeCurrencyTplId;
							// The upgrade currency is added only when both its template ID and its
							// amount are positive.
							if(itemUpgradeCurrencyItemDefId > 0 && itemUpgradeCurrencyCount > 0)
								data.TemplateRewards[itemUpgradeCurrencyItemDefId] = itemUpgradeCurrencyCount;
						}

						return DataObject<RewardData>.Create<Reward>(data);
				}

				protected virtual void HandleBattleFinished(Tornelia.Questland.Battle.BattleResultType result)
				{
						// This guard keeps the battle from finishing twice, for example when a
						// skip and a natural end both happen.
						if(this == null || this.Destroyed() || BattleFinished) return;
						BattleFinished = true;

						ClearControllers();

						var info = BattleFlow.BattleInfo();
						IsExiting = true;
						GameMaster.Events.Rise(GameEventType.BattleEnded);
						Downloader.AnimateShowBackground(() => {
								if(this == null || this.Destroyed() || _currentAnimationScreen == null) return;
								_currentAnimationScreen.Deactivate();
						});


						if(result == BattleResultType.Win)
						{
								LocationDialogues.ShowDialogAfterBattle(info.Config.LocationType, info.Config.StageNumber,
																				info.BattlesWon() + 1, (BattleDifficulty)info.Config.Difficulty, ()=> ShowVictoryPopup(info));

								// Replays and recreated battles are never reported to the server.
								if(!IsReplay && !IsRecreatingBattle)
								{
										var battleLocation = GameMaster.World.BattleLocations.GetBattleLocationByType(info.Config.LocationType);
										var battleStage = battleLocation != null ? battleLocation.GetStageByNumber(info.Config.StageNumber) : null;
										var stars = battleStage != null
												? battleStage.GetStarsForTurn((BattleDifficulty) info.Config.Difficulty, BattleFlow.Turns)
												: 0;
										var endRequest = new BattleEndRequest(battleLocation == null ? 0 : battleLocation.ID,
																															info.Config.StageNumber, BattleMode.Normal, BattleResult.Win,
										                                      (BattleDifficulty) info.Config.Difficulty, BattlePlayerLog.Get(BattleFlow.BattleInfo()),
										                                      BattleFlow.Turns, stars);

										const int STEP = 2;
										// During the initial tutorial the step is sent with the
										// win until that step has been saved.
										if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial) && !QLTutorialManager.Instance.IsSaveAbleStepCompleted(TutorialType.Initial, STEP))
										{
												endRequest.AdditionalParameters = new Dictionary<string, string>
												{
														{
																"tutorial_step",
																Tutorial.Pack(STEP, TutorialType.Initial, false).ToString()
														}
												};
										}

										GameMaster.Network.SendRequest(endRequest);
								}
						}
						else
						{
								var battleLocation = GameMaster.World.BattleLocations.GetBattleLocationByType(info.Config.LocationType);
								if(info.Config.LocationType == BattleLocationType.Event)
								{
									var configEv = new QLEventBattleDefeatPopupBehaviour.Config
									{
											BattleMode = info.Config.Mode,
											LocationType = info.Config.LocationType,
											BattleDifficulty = (BattleDifficulty) info.Config.Difficulty
									};
									PopupManager.Instance.ShowPopup(PopupType.EventBattleDefeat, configEv);
								}
								else
								{
									var configClassic = new QLBattleDefeatPopupBehaviour.Config
									{
											BattleMode = info.Config.Mode,
											LocationType = info.Config.LocationType,
											BattleDifficulty = (BattleDifficulty) info.Config.Difficulty,
											StageNumber = info.Config.StageNumber
									};
									PopupManager.Instance.ShowPopup(PopupType.BattleDefeat, configClassic);
								}
								if(!IsReplay && !IsRecreatingBattle)
								{
										GameMaster.Network.SendRequest(new BattleEndRequest(battleLocation == null ? 0 : battleLocation.ID, info.Config.StageNumber, BattleMode.Normal, BattleResult.Lost,
											(BattleDifficulty)info.Config.Difficulty, BattlePlayerLog.Get(BattleFlow.BattleInfo()), BattleFlow.Turns, 0));
								}
						}
				}

				private void GoToNextDefendersWave()
				{
						BattleAnimation.MoveToNextMonster();
						GameMaster.Events.Rise(GameEventType.BattleMoveToNextEnemy, BattleFlow.CurrentWave);
				}

				private bool IsOurHeroWaiting()
				{
						var warriors = BattleFlow.BattleInfo().GetAllAttackers();
						var hero = (warriors != null && warriors.Count > 0) ? warriors[0] : null;
						return hero != null && hero.WaitTimeLeft > 1;
				}

				private void PlayerDecision()
				{
						if(IsRecreatingBattle)
						{
								// Recreated battles replay the saved moves. The AI takes over
								// while attacks are pending or while the hero must wait more than
								// one time unit.
								if(BattleFlow.HasAttacks || IsOurHeroWaiting())
								{
										BattleFlow.PlayerTurnAI();
								}
								else
								{
										var nextMove = GameMaster.World.CurrentBattleInfo.GetNextMove();
										if(nextMove == null)
										{
												// When the saved moves run out, control goes back to
												// the player, and no request for a decision is
												// raised.
												GLog.Error("no more saved moves, switching to manual battle");
												return;
										}
										BattleFlow.PlayerTurnManual(nextMove.AttackType, nextMove.Warrior, nextMove.DotsMerged);
								}
						}
						else
						{
								if(BattleFlow.HasAttacks || IsAutoAttack() || IsOurHeroWaiting())
								{
										BattleFlow.PlayerTurnAI();
								}
								else
								{
										_waitingForPlayerDecision = true;
										GameMaster.Events.Rise(GameEventType.BattlePlayerDecisionStart,
										                       new BattlePlayerDecisionStartEventParam
										                       {
												                       Defenders = BattleFlow.BattleInfo().GetDefendersInWave(BattleFlow.CurrentWave),
												                       AttackIDSelected = _attackSelected
										                       });
								}
						}
				}

				private void ShowVictoryPopup(Tornelia.Questland.Battle.BattleInfo info)
				{
						_victoryPopupConfig = new QLVictoryPopup.Config
						{
								AutoBattle = false,
								CurrentLocationType = info.Config.LocationType,
								StageNumber = info.Config.StageNumber,
								Reward = CreateReward(info),
								Difficulty = (BattleDifficulty) info.Config.Difficulty,
								BattleMode = info.Config.Mode,
								Turns = info.Turn,
								WithoutAnimation = IsReplay
						};

						PopupManager.Instance.ShowPopup(PopupType.BattleVictory, _victoryPopupConfig);
				}

				private void BeforeSkip()
				{
						IsExiting = true;
						SetBattleSpeed(0);
						_skippingBattle = true;
						// Setting this flag stops MoveAnimationFinished from presenting further
						// waves during the skip.
						_battleEndResponseReceived = true;
				}

				protected void SkipBattle()
				{
						BeforeSkip();
						ClearControllers();
						// The rest of the battle is resolved at once, and the end is handled with
						// the simulated result.
						BattleFlow.Simulate();
						HandleBattleFinished(BattleFlow.BattleInfo().Result);
				}
		}
}
