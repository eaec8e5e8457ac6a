/*
 * Builds the developer console's commands and registers them with GameMaster.Console. Each private
 * static method whose name starts with "Command_" returns a ConsoleCommand made of a name, a
 * description, zero or more argument specs and a handler that receives the argument strings by
 * position. Register finds these methods by reflection, so a new command only needs another such
 * method in any part of this partial class. Handlers convert their text arguments with FromString
 * or int, float, bool and uint Parse, then act through GameMaster services, PlayerData,
 * StoredSettings, GameplaySettings or Unity APIs, and print their results back to the console.
 * BuildHierarchy is a recursive helper for print_hierarchy and is skipped by Register because it
 * lacks the prefix.
 */
using Tornelia.Stone.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{

    public partial class DefinedConsoleCommands
    {

        /// <summary>
        /// Turns every Command_ factory into a registered command, so it depends on
        /// GameMaster.Console being usable when it runs. Registration order follows whatever order
        /// GetMethods returns.
        /// </summary>
        public static void Register()
        {
            // Only static non-public methods are returned, so a Command_ method made public or
            // non-static would never be registered. Because the class is partial, matching methods
            // declared in its other parts are found as well.
            var methods = typeof(DefinedConsoleCommands).GetMethods(BindingFlags.Static | BindingFlags.NonPublic);
            foreach (var method in methods)
            {
                // The prefix test filters out helpers such as BuildHierarchy. It is
                // case-sensitive, so "command_" would not match.
                if (!method.Name.StartsWith("Command_", StringComparison.InvariantCulture))
                    continue;

                // Invoke passes no arguments, so every Command_ method must take no parameters, or
                // Invoke throws. The cast throws if a Command_ method returns anything other than
                // a ConsoleCommand.
                GameMaster.Console.AddCommand((ConsoleCommand)method.Invoke(null, null));
            }
        }

        /// <summary>
        /// Registers "help". With no argument it prints every command, and with one it prints that
        /// command's usage.
        /// </summary>
        private static ConsoleCommand Command_Help()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(string),
                name = "command",
                description = "prints help for specific command",
                optional = true
            };

            return new ConsoleCommand("help", "prints all available commands", argument,
                (List<string> arguments) =>
                {
                    // The two checks cover the empty and non-empty cases, so exactly one branch
                    // runs. Any arguments after the first are ignored.
                    if (arguments.Count == 0)
                    {
                        GameMaster.Console.PrintAllCommands();
                    }

                    if (arguments.Count > 0)
                    {
                        GameMaster.Console.PrintCommandUsage(arguments[0]);
                    }
                });
        }

        /// <summary>
        /// Registers "search". It lists the names of all commands whose name or description
        /// contains the given text.
        /// </summary>
        private static ConsoleCommand Command_Search()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(string),
                name = "text",
                description = "part of command name or description",
                optional = false
            };

            return new ConsoleCommand("search", "searches for string in command and description", argument,
                (List<string> arguments) =>
                {
                    // Each command is tested on its Name and on the string returned by
                    // Description().
                    var commands = GameMaster.Console.GetAllCommands();
                    var builder = new StringBuilder();

                    var searchText = arguments[0];
                    foreach (var command in commands)
                    {
                        // string.Contains is case-sensitive. For example, "clear" matches both
                        // "clear" and "clear_command_history" by name, while "Clear" matches
                        // neither. When nothing matches, the builder stays empty and an empty
                        // message is printed.
                        if (command.Name.Contains(searchText) || command.Description().Contains(searchText))
                        {
                            builder.AppendLine(command.Name);
                        }
                    }

                    GameMaster.Console.Print(MessageType.Info, builder.ToString());
                });
        }

        private static ConsoleCommand Command_ClearHistory()
        {
            return new ConsoleCommand("clear", "clears history in console log",
                (List<string> arguments) =>
                {
                    GameMaster.Console.ClearHistory();
                });
        }

        private static ConsoleCommand Command_ClearCommandHistory()
        {
            return new ConsoleCommand("clear_command_history", "clears commands hisotry",
                (List<string> arguments) =>
                {
                    GameMaster.Console.ClearCommandHistory();
                });
        }

        /// <summary>
        /// Prints one line per entry returned by GameMaster.Events.DelegatesCount(), keyed by
        /// event.
        /// </summary>
        private static ConsoleCommand Command_GameEventDelegates()
        {
            return new ConsoleCommand("game_event.delegates", "prints number of current game event delegates",
                (List<string> arguments) =>
                {
                    var delegatesDict = GameMaster.Events.DelegatesCount();

                    // The header starts the text, and each entry adds a newline before it. This
                    // gives output such as "GAME EVENT DELEGATES COUNT", then "SomeEvent: 3" on
                    // the next line, with no trailing newline.
                    var builder = new StringBuilder("GAME EVENT DELEGATES COUNT");
                    foreach (var item in delegatesDict)
                    {
                        builder.Append("\n");
                        builder.Append(item.Key.ToString());
                        builder.Append(": ");
                        builder.Append(item.Value);
                    }

                    GameMaster.Console.Print(MessageType.Info, builder.ToString());
                }
            );
        }

        /// <summary>
        /// Registers "game_event.rise". It raises one game event chosen by the enum name given as
        /// its argument.
        /// </summary>
        private static ConsoleCommand Command_GameEvent()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(GameEventType),
                name = "type",
                description = "specifies game event type",
                optional = false
            };

            return new ConsoleCommand("game_event.rise", "rises speciefied game event", argument,
                (List<string> arguments) =>
                {
                    // The argument text is converted to GameEventType by FromString. The raised
                    // value is then echoed so the console shows which event went out.
                    var gameEventType = arguments[0].FromString<GameEventType>();
                    GameMaster.Events.Rise(gameEventType);
                    GameMaster.Console.Print(MessageType.Info, "game event rised: " + gameEventType);
                }
            );
        }

        /// <summary>
        /// Registers "pd.clear". It wipes stored settings and player data, then gives the device a
        /// new generated ID.
        /// </summary>
        private static ConsoleCommand Command_PlayerDataDeleteAll()
        {
            return new ConsoleCommand("pd.clear", "deletes all player data (be careful!)",
                (List<string> arguments) =>
                {
                    // Settings are cleared first and player data deleted next. ForceSave is then
                    // called on the emptied data, and only after that is a new fake device ID
                    // generated.
                    StoredSettings.Default.Clear();
                    PlayerData.DeleteAll();
                    PlayerData.ForceSave();
                    Device.GenerateFakeID();
                    GameMaster.Console.Print(MessageType.Info, "player data cleared");
                });
        }

        /// <summary>
        /// Registers "pd.print". It looks the key up in both PlayerData and StoredSettings and
        /// prints one line for each store.
        /// </summary>
        private static ConsoleCommand Command_PlayerData()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(string),
                name = "key",
                description = "key to print",
                optional = false
            };

            return new ConsoleCommand("pd.print", "prints specific record of player data", argument,
                (List<string> arguments) =>
                {
                    // pdValue stays null when PlayerData lacks the key, and that null is what
                    // produces "<missing>" below.
                    string pdValue = null;
                    if (PlayerData.Contains(arguments[0]))
                    {
                        pdValue = PlayerData.LoadString(arguments[0]);
                        // A key that holds no string, or an empty one, falls back to being read as
                        // an int. As a result, a stored empty string is shown as whatever LoadInt
                        // returns for that key.
                        if (string.IsNullOrEmpty(pdValue))
                        {
                            pdValue = PlayerData.LoadInt(arguments[0]).ToString();
                        }
                    }

                    GameMaster.Console.Print(MessageType.Info, "pd: " + (pdValue ?? "<missing>"));

                    // The settings lookup runs whether or not PlayerData had the key, so both
                    // lines are always printed. A null from Value is shown as "<missing>".
                    string settingsValue = StoredSettings.Default.Value(arguments[0]);
                    GameMaster.Console.Print(MessageType.Info, "set: " + (settingsValue ?? "<missing>"));
                }
            );
        }

        private static ConsoleCommand Command_PlayerDataDelete()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(string),
                name = "key",
                description = "key to delete",
                optional = false
            };

            // Registers "pd.delete". It checks for the key first so the console can tell a missing
            // key apart from a successful delete.
            return new ConsoleCommand("pd.delete", "deletes specific record of player data", argument,
                (List<string> arguments) =>
                {
                    var key = arguments[0];
                    // A missing key prints a warning and returns without calling
                    // PlayerData.Delete.
                    if (!PlayerData.Contains(key))
                    {
                        GameMaster.Console.Print(MessageType.Warning, "no saved key: " + key);
                        return;
                    }

                    PlayerData.Delete(key);
                    GameMaster.Console.Print(MessageType.Info, "key deleted: " + key);
                }
            );
        }

        /// <summary>
        /// Prints the whole StoredSettings.Default as produced by its ToString.
        /// </summary>
        private static ConsoleCommand Command_PringAllSettings()
        {
            return new ConsoleCommand("settings.all", "prints all stored settings",
                (List<string> arguments) =>
                {
                    GameMaster.Console.Print(MessageType.Info, StoredSettings.Default.ToString());
                }
            );
        }

        /// <summary>
        /// Prints the value returned by GameplaySettings.GetSessionTime, labelled as session time.
        /// </summary>
        private static ConsoleCommand Command_PringGameUsageTime()
        {
            return new ConsoleCommand("gameplay.play_time", "prints game time in foreground",
                (List<string> arguments) =>
                {
                    GameMaster.Console.Print(MessageType.Info, "session time: " + GameplaySettings.GetSessionTime());
                }
            );
        }

        private static ConsoleCommand Command_Quit()
        {
            return new ConsoleCommand("quit", "quits the console (hides it)",
                (List<string> arguments) =>
                {
                    GameMaster.Console.Hide();
                }
            );
        }

        private static ConsoleCommand Command_Version()
        {
            return new ConsoleCommand("version", "prints current game version",
                (List<string> arguments) =>
                {
                    GameMaster.Console.Print(MessageType.Info, "bundle  : " + GameMaster.BundleVersion);
                }
            );
        }

        /// <summary>
        /// Registers "threadpool.info". It prints the thread pool's minimum and maximum worker and
        /// completion-port thread counts as four lines.
        /// </summary>
        private static ConsoleCommand Command_ThreadPoolInfo()
        {
            return new ConsoleCommand("threadpool.info", "prints threadpool information",
                (List<string> arguments) =>
                {
                    // GetMinThreads and GetMaxThreads each fill two out values: worker threads
                    // first, then asynchronous I/O completion-port threads.
                    ThreadPool.GetMinThreads(out var workers, out var ports);
                    ThreadPool.GetMaxThreads(out var maxWorkers, out var ports2);
                    GameMaster.Console.Print(MessageType.Info, "Min workers: " + workers);
                    GameMaster.Console.Print(MessageType.Info, "Min completion ports: " + ports);
                    GameMaster.Console.Print(MessageType.Info, "Max workers: " + maxWorkers);
                    GameMaster.Console.Print(MessageType.Info, "Max completion ports: " + ports2);
                });
        }

        /// <summary>
        /// Registers "assetbundle.clean_cache". It calls GameMaster.Resources.CleanCache and prints
        /// whatever that call returns after the "unity: " label.
        /// </summary>
        private static ConsoleCommand Command_CleanAssetsCache()
        {
            return new ConsoleCommand("assetbundle.clean_cache", "deletes all asset bundles content than has been cached and resets packs version",
                (List<string> arguments) =>
                {
                    var cleanResult = GameMaster.Resources.CleanCache();
                    GameMaster.Console.Print(MessageType.Info, "asset bundle cache cleaned\n" + "unity: " + cleanResult);
                });
        }

        /// <summary>
        /// Registers "shop.items". It lists the items of the shop named by the ShopType argument.
        /// </summary>
        private static ConsoleCommand Command_ShopItems()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(ShopType),
                name = "shop_type",
                description = "type of shop",
                optional = false
            };

            return new ConsoleCommand("shop.items", "prints current shop items", argument,
                (List<string> arguments) =>
                {
                    // Runs only when a hero is loaded; otherwise it warns and stops before the
                    // shop is read.
                    if (GameMaster.Hero == null)
                    {
                        GameMaster.Console.Print(MessageType.Warning, NO_HERO_LOADED_ERROR_MESSAGE);
                        return;
                    }

                    var shopType = arguments[0].FromString<ShopType>();

                    Shop shop = null;
                    string header = null;
                    // Only ShopType.Item is mapped to a shop and header. Every other enum value
                    // prints "unknown shop type" and returns, so shop is never null past the
                    // switch.
                    switch (shopType)
                    {
                        case ShopType.Item:
                            shop = GameMaster.World.ItemsShop;
                            header = "ITEMS SHOP";
                            break;
                        default:
                            GameMaster.Console.Print(MessageType.Warning, "unknown shop type");
                            return;
                    }

                    var builder = new StringBuilder(header);
                    // Each item becomes a line "owner : name (slot)" after the header. For
                    // example, "ITEMS SHOP" is followed by one such line per item.
                    foreach (var item in shop.Items)
                    {
                        builder.Append("\n");
                        builder.Append(item.Owner);
                        builder.Append(" : ");
                        builder.Append(item.Name + " (" + item.Slot + ")");
                    }

                    GameMaster.Console.Print(MessageType.Info, builder.ToString());
                }
            );
        }

        /// <summary>
        /// Ends the current tutorial through QLTutorialManager.EndTutorial. It takes no arguments.
        /// </summary>
        private static ConsoleCommand Command_SkipTutorial()
        {
            return new ConsoleCommand("tutorial.skip", "Skips current active tutorial (if any)",
                (List<string> arguments) =>
                {
                    QLTutorialManager.EndTutorial();
                }
            );
        }
        
        /// <summary>
        /// Registers "tutorial.start". It converts its argument to a TutorialType and passes it to
        /// ForceStartTutorial on the manager instance.
        /// </summary>
        private static ConsoleCommand Command_StartTutorial()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(TutorialType),
                name = "shop_type",
                description = "type of shop",
                optional = false
            };

            return new ConsoleCommand("tutorial.start", "Force start new tutorial even if completed", argument,
                (List<string> arguments) =>
                {
                    TutorialType tutorialType = arguments[0].FromString<TutorialType>();
                    QLTutorialManager.Instance.ForceStartTutorial(tutorialType);
                }
            );
        }

        /// <summary>
        /// Registers "music.volume". With an argument it sets the music volume; with none it only
        /// reports the current value.
        /// </summary>
        private static ConsoleCommand Command_MusicVolume()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(float),
                name = "volume",
                description = "music volume (between 0 and 1)",
                optional = true
            };

            return new ConsoleCommand("music.volume", "sets music volume", argument,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        // float.Parse follows the current culture, so the decimal separator
                        // depends on the device locale. Text that is not a number throws before
                        // anything is stored.
                        CrossRegionSettings.MusicVolume.Set(float.Parse(arguments[0]));
                    }

                    // The value is read back after any Set, so the printed number shows the stored
                    // result rather than the raw input.
                    GameMaster.Console.Print(MessageType.Info, "music volume: " + CrossRegionSettings.MusicVolume.Get());
                }
            );
        }

        /// <summary>
        /// Registers "sound.volume". It has the same set-then-report behaviour as music.volume,
        /// applied to CrossRegionSettings.SoundVolume.
        /// </summary>
        private static ConsoleCommand Command_SoundVolume()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(float),
                name = "volume",
                description = "sound volume (between 0 and 1)",
                optional = true
            };

            return new ConsoleCommand("sound.volume", "sets sounds volume", argument,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        CrossRegionSettings.SoundVolume.Set(float.Parse(arguments[0]));
                    }

                    GameMaster.Console.Print(MessageType.Info, "sound volume: " + CrossRegionSettings.SoundVolume.Get());
                }
            );
        }

        /// <summary>
        /// Registers "settings.reload". It calls GameplaySettings.Load again and confirms once that
        /// call returns.
        /// </summary>
        private static ConsoleCommand Command_ReloadGameplaySettings()
        {
            return new ConsoleCommand("settings.reload", "reloads gameplay settings",
                (List<string> arguments) =>
                {
                    GameplaySettings.Load();
                    GameMaster.Console.Print(MessageType.Info, "settings reloaded");
                }
            );
        }

        /// <summary>
        /// Registers "frombits". It parses a uint and two shorts and prints the result of
        /// Converter.GetBits on them.
        /// </summary>
        private static ConsoleCommand Command_FromBits()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(uint),
                    name = "number",
                    description = "number with data",
                    optional = false
                },

                new ConsoleCommand.Argument()
                {
                    type = typeof(short),
                    name = "bits",
                    description = "bits range",
                    optional = false
                },

                new ConsoleCommand.Argument()
                {
                    type = typeof(short),
                    name = "index",
                    description = "index of expected number",
                    optional = false
                }
            };

            return new ConsoleCommand("frombits", "sets sounds volume", commandArguments,
                (List<string> arguments) =>
                {
                    // uint.Parse throws on negative values or values above 4294967295. short.Parse
                    // limits bits and index to -32768 through 32767.
                    var number = uint.Parse(arguments[0]);
                    var bits = short.Parse(arguments[1]);
                    var index = short.Parse(arguments[2]);
                    var value = Converter.GetBits(number, bits, index);
                    GameMaster.Console.Print(MessageType.Info, "result: " + value);
                }
            );
        }

        /// <summary>
        /// Registers "tobits". It parses two uints and a short and prints what
        /// Converter.ValueFromBits returns.
        /// </summary>
        private static ConsoleCommand Command_ToBits()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(uint),
                    name = "number_1",
                    description = "number 1",
                    optional = false
                },

                new ConsoleCommand.Argument()
                {
                    type = typeof(uint),
                    name = "number_2",
                    description = "number 2",
                    optional = false
                },

                new ConsoleCommand.Argument()
                {
                    type = typeof(short),
                    name = "bits",
                    description = "bits range",
                    optional = false
                }
            };

            return new ConsoleCommand("tobits", "sets sounds volume", commandArguments,
                (List<string> arguments) =>
                {
                    var n1 = uint.Parse(arguments[0]);
                    var n2 = uint.Parse(arguments[1]);
                    var bits = short.Parse(arguments[2]);

                    // The array is built as n2 then n1, the reverse of the order the arguments are
                    // typed in.
                    var value = Converter.ValueFromBits(new[] { n2, n1 }, bits);
                    GameMaster.Console.Print(MessageType.Info, "result: " + value);
                }
            );
        }

        /// <summary>
        /// Registers "scene.load". It loads a scene by name through Unity's SceneManager.
        /// </summary>
        private static ConsoleCommand Command_LoadScene()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(string),
                    name = "name",
                    description = "scene name",
                    optional = false
                },
            };

            return new ConsoleCommand("scene.load", "loads given scene", commandArguments,
                (List<string> arguments) =>
                {
                    // LoadScene with a name loads the scene in single mode, replacing the open
                    // scenes. The name must match a scene included in the build.
                    SceneManager.LoadScene(arguments[0]);
                }
            );
        }

        /// <summary>
        /// Registers "test.pct". It parses a value, a maximum and a part count, then prints what
        /// AnalyticsManager.GetRoundPercentage returns for them.
        /// </summary>
        private static ConsoleCommand Command_TestRoundPercentage()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(float),
                    name = "value",
                    description = "value",
                    optional = false
                },

                new ConsoleCommand.Argument()
                {
                    type = typeof(float),
                    name = "max",
                    description = "value",
                    optional = false
                },

                new ConsoleCommand.Argument()
                {
                    type = typeof(int),
                    name = "parts",
                    description = "value",
                    optional = false
                },
            };

            return new ConsoleCommand("test.pct", "test value to round pct", commandArguments,
                (List<string> arguments) =>
                {
                    var value = float.Parse(arguments[0]);
                    var max = float.Parse(arguments[1]);
                    var parts = int.Parse(arguments[2]);

                    var result = AnalyticsManager.GetRoundPercentage(value, max, parts);
                    GameMaster.Console.Print(MessageType.Info, "result: " + result);
                }
            );
        }

        /// <summary>
        /// Registers "test.game_center_login". It starts authentication of Unity's Social.localUser
        /// and reports the outcome when it completes.
        /// </summary>
        private static ConsoleCommand Command_TestGameCenterLogin()
        {
            return new ConsoleCommand("test.game_center_login", "prints login id for game center user",
                (List<string> arguments) =>
                {
                    GameMaster.Console.Print(MessageType.Info, "authenticating...");
                    // Authenticate completes asynchronously, so the result lines appear some time
                    // after "authenticating...". The user id is printed only when success is true.
                    Social.localUser.Authenticate(success =>
                    {
                        GameMaster.Console.Print(MessageType.Info, "authentication result: " + success);
                        if (success == true)
                        {
                            GameMaster.Console.Print(MessageType.Info, "social user id: " + Social.localUser.id);
                        }
                    });
                }
            );
        }

        /// <summary>
        /// Registers "test.battle3on3". It sends a test request and opens the three-on-three battle
        /// screen from the request's callback.
        /// </summary>
        private static ConsoleCommand Command_TestBattleThreeOnThree()
        {
            return new ConsoleCommand("test.battle3on3", "runs 3 on 3 battle",
                (List<string> arguments) =>
                {
                    // The screen switch sits inside the callback, so it happens only when the
                    // network layer invokes it after the request, not immediately.
                    GameMaster.Network.SendRequest(new ServiceBattleThreeOnThreeTestRequest(),
                        delegate (ServiceBattleThreeOnThreeTestRequest request)
                        {
                            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Battle3On3);
                        });
                }
            );
        }

        /// <summary>
        /// Registers "log.verbose". Its optional bool sets GameplaySettings.LogVerbose, and the
        /// current value is always printed.
        /// </summary>
        private static ConsoleCommand Command_LogVerboseEnabling()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(bool),
                    name = "on",
                    description = "on/off flag",
                    optional = true
                },

                };

            return new ConsoleCommand("log.verbose", "turning on/off more logs", commandArguments,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        // bool.Parse accepts "true" or "false" in any letter case; anything else,
                        // such as "1", throws.
                        GameplaySettings.LogVerbose.Set(bool.Parse(arguments[0]));
                    }

                    GameMaster.Console.Print(MessageType.Info, "log verbose: " + GameplaySettings.LogVerbose.Get());
                }
            );
        }

        /// <summary>
        /// Registers "log.assets". It toggles GameplaySettings.IsAssetLogEnabled with the same
        /// optional set-then-print pattern as log.verbose.
        /// </summary>
        private static ConsoleCommand Command_LogAssetsEnabling()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(bool),
                    name = "on",
                    description = "on/off flag",
                    optional = true
                },

                };

            return new ConsoleCommand("log.assets", "turning on/off assets logs (enable verbose first)", commandArguments,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        GameplaySettings.IsAssetLogEnabled.Set(bool.Parse(arguments[0]));
                    }

                    GameMaster.Console.Print(MessageType.Info, "log assets: " + GameplaySettings.IsAssetLogEnabled.Get());
                }
            );
        }

        /// <summary>
        /// Registers "log.job_stacktrace". It toggles GameplaySettings.LogJobStackTrace with the
        /// same optional set-then-print pattern.
        /// </summary>
        private static ConsoleCommand Command_LogJobStackTrace()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(bool),
                    name = "on",
                    description = "on/off flag",
                    optional = true
                },

            };

            return new ConsoleCommand("log.job_stacktrace", "turning on/off jobs stack trace", commandArguments,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        GameplaySettings.LogJobStackTrace.Set(bool.Parse(arguments[0]));
                    }

                    GameMaster.Console.Print(MessageType.Info, "log job stacktrace: " + GameplaySettings.LogJobStackTrace.Get());
                }
            );
        }

        /// <summary>
        /// Registers "files.remove_with_prefix". It passes the prefix straight to
        /// FileStorage.Default.RemoveFilesWithPrefixRecursive and prints nothing afterwards.
        /// </summary>
        private static ConsoleCommand Command_FileStorageRemoveFilesWithPrefix()
        {
            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                new ConsoleCommand.Argument()
                {
                    type = typeof(string),
                    name = "prefix",
                    description = "prefix",
                    optional = false
                },

            };

            return new ConsoleCommand("files.remove_with_prefix", "removes files with given prefix", commandArguments,
                (List<string> arguments) =>
                {
                    Tornelia.Stone.Resources.FileStorage.Default.RemoveFilesWithPrefixRecursive(arguments[0]);
                }
            );
        }

        /// <summary>
        /// Registers "launch.url". It reports the launch URL stored in PlayerPrefs under
        /// "url-launch", if any.
        /// </summary>
        private static ConsoleCommand Command_ShowLaunchUrlCommand()
        {
            return new ConsoleCommand("launch.url", "prints launching URL command",
                (List<string> arguments) =>
                {
                    // HasKey is checked first because GetString returns an empty string for a
                    // missing key. Without the check, a normal launch would be indistinguishable
                    // from an empty URL.
                    if (!PlayerPrefs.HasKey("url-launch"))
                    {
                        GameMaster.Console.Print(MessageType.Info, "Game was not launched by URL!");
                        return;
                    }

                    var url = PlayerPrefs.GetString("url-launch");
                    GameMaster.Console.Print(MessageType.Info, "Game was launched by URL: " + url);
                }
            );
        }

        /// <summary>
        /// Registers "perf.log". It reports whether "perf.bin" exists under the file storage's
        /// persistent data path.
        /// </summary>
        private static ConsoleCommand Command_HasPerformanceLog()
        {
            return new ConsoleCommand("perf.log", "checks if game contains performance log file",
                (List<string> arguments) =>
                {
                    var filePath = Path.Combine(Tornelia.Stone.Resources.FileStorage.Default.PersistentDataPath, "perf.bin");
                    var fileExists = File.Exists(filePath);
                    var resultString = fileExists ? "Game does have performance log file: " + filePath : "Game does not have performance log file!";
                    GameMaster.Console.Print(MessageType.Info, resultString);
                }
            );
        }

        /// <summary>
        /// Registers "perf.clean". It deletes up to three performance files under the persistent
        /// data path, checking each one on its own.
        /// </summary>
        private static ConsoleCommand Command_CleanPerformanceLog()
        {
            return new ConsoleCommand("perf.clean", "clean game performance log file",
                (List<string> arguments) =>
                {
                    var filePath = Path.Combine(Tornelia.Stone.Resources.FileStorage.Default.PersistentDataPath, "perf.bin");
                    // Each file is tested with File.Exists before deletion, so files that are
                    // absent are skipped silently. The other files are still handled.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        GameMaster.Console.Print(MessageType.Info, "Deleted performance file: " + filePath);
                    }

                    filePath = Path.Combine(Tornelia.Stone.Resources.FileStorage.Default.PersistentDataPath, "perf.unity.log");
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        GameMaster.Console.Print(MessageType.Info, "Deleted Unity performance file: " + filePath);
                    }

                    // The third path adds ".data" to the Unity log path, giving
                    // "perf.unity.log.data". When that file is absent the handler returns without
                    // printing.
                    filePath += ".data";
                    if (!File.Exists(filePath))
                    {
                        return;
                    }

                    File.Delete(filePath);
                    GameMaster.Console.Print(MessageType.Info, "Deleted Unity binary performance file: " + filePath);
                }
            );
        }

        /// <summary>
        /// Registers "hero.female_enabled". It optionally sets the female-character flag, prints
        /// it, and marks the main hero body for recreation.
        /// </summary>
        private static ConsoleCommand Command_EnableDisableFemale()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(bool),
                name = "enabled",
                description = "switch",
                optional = true
            };

            return new ConsoleCommand("hero.female_enabled", "turns on/off female character", argument,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        GameplaySettings.EnableFemaleCharacter.Set(bool.Parse(arguments[0]));
                    }

                    GameMaster.Console.Print(MessageType.Info, "female character enabled: " + GameplaySettings.EnableFemaleCharacter.Get());
                    // Recreate is set even when no argument is given, so running the command bare
                    // still triggers a rebuild with the current flag value.
                    HeroBodiesManager.MainHeroBody.Recreate = true;
                    GameMaster.Console.Print(MessageType.Info, "Changing of your character gender started");
                }
            );
        }

        /// <summary>
        /// Registers "ui.new_battle_log". It sets GameplaySettings.IsNewBattleLogEnabled only when
        /// an argument is given and prints nothing either way.
        /// </summary>
        private static ConsoleCommand Command_EnableDisableNewBattleLog()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(bool),
                name = "enabled",
                description = "switch",
                optional = true
            };

            return new ConsoleCommand("ui.new_battle_log", "turns on/off new battle log", argument,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        GameplaySettings.IsNewBattleLogEnabled.Set(bool.Parse(arguments[0]));
                    }
                }
            );
        }

        /// <summary>
        /// Registers "print_hierarchy". It writes every root GameObject and all of its descendants
        /// as an indented tree into a single console message.
        /// </summary>
        private static ConsoleCommand Command_PrintHierarchy()
        {
            return new ConsoleCommand("print_hierarchy", "Print entire GameObjects hierarchy",
                (List<string> arguments) =>
                {
                    // FindObjectsOfTypeAll also returns inactive objects and loaded assets that
                    // are not in a scene. Keeping only objects whose parent is null yields the
                    // roots, and BuildHierarchy then reaches each descendant from them.
                    var rootObjects = Resources.FindObjectsOfTypeAll<GameObject>().Where(x => x.transform.parent == null).ToArray();
                    var sb = new StringBuilder();

                    foreach (var go in rootObjects)
                    {
                        BuildHierarchy(go, sb, string.Empty);
                    }

                    GameMaster.Console.Print(MessageType.Info, sb.ToString());
                }
            );
        }

        /// <summary>
        /// Appends one line per object, "prefix- [x] name", where x marks activeInHierarchy, then
        /// recurses into the children with one more "|". For example, a root "A" with an inactive
        /// child "B" produces "- [x] A" followed by "|- [ ] B".
        /// </summary>
        private static void BuildHierarchy(GameObject go, StringBuilder sb, string prefix)
        {
            sb.Append(prefix);
            sb.Append('-');
            sb.Append(' ');
            sb.Append('[');
            sb.Append(go.activeInHierarchy ? 'x' : ' ');
            sb.Append(']');
            sb.Append(' ');
            sb.AppendLine(go.name);

            var newPrefix = prefix + "|";
            // Enumerating a Transform visits its direct children in sibling order, so depth comes
            // only from the recursion.
            foreach (Transform child in go.transform)
            {
                BuildHierarchy(child.gameObject, sb, newPrefix);
            }
        }

        /// <summary>
        /// Registers "battle.load_battle_quest". It schedules a normal-mode, normal-difficulty
        /// battle on the first stage of the chosen location and opens the quest battle screen.
        /// </summary>
        private static ConsoleCommand Command_LoadBattleQuest()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(Tornelia.Questland.Battle.BattleLocationType),
                name = "battle_location_type",
                description = "Battle location type",
                optional = false
            };

            return new ConsoleCommand("battle.load_battle_quest", "turns on/off new battle log", argument,
                (List<string> arguments) =>
                {
                    if (arguments.Count > 0)
                    {
                        // When no location matches the type, the handler returns silently with
                        // nothing scheduled.
                        var location = GameMaster.World.BattleLocations.GetBattleLocationByType(arguments[0].FromString<Tornelia.Questland.Battle.BattleLocationType>());
                        if (location == null) return;

                        // ScheduledBattle is filled in before the screen switch so the battle
                        // screen can find it. StageNumber comes from Stages[0], so the location
                        // needs at least one stage.
                        GameMaster.Hero.Activity.ScheduledBattle = new HeroActivity.ScheduledBattleInfo()
                        {
                            LocationID = location.ID,
                            StageNumber = location.Stages[0].StageNumber,
                            Mode = BattleMode.Normal,
                            Difficulty = BattleDifficulty.Normal,
                        };

                        GameMaster.Switcher.ShowQuestBattleScreen();
                    }
                }
            );
        }

        /// <summary>
        /// Registers "gameobject.setactive". It sets the active state of GameObjects whose names
        /// contain the given text, and asks for a choice by number when several match.
        /// </summary>
        private static ConsoleCommand Command_GameObjectSetActive()
        {
            var gameObjectNameArgument = new ConsoleCommand.Argument()
            {
                type = typeof(string),
                name = "gameobject_name",
                description = "gameobject name",
                optional = false
            };

            var setActiveArgument = new ConsoleCommand.Argument()
            {
                type = typeof(bool),
                name = "set_active",
                description = "gameobject numer",
                optional = false
            };

            var gameObjectNumberArgument = new ConsoleCommand.Argument()
            {
                type = typeof(int),
                name = "gameobject_number",
                description = "gameobject numer",
                optional = true
            };

            var commandArguments = new List<ConsoleCommand.Argument>()
            {
                gameObjectNameArgument,
                setActiveArgument,
                gameObjectNumberArgument
            };

            return new ConsoleCommand("gameobject.setactive", "Changes active state of given gameobjectss",
                commandArguments,
                (List<string> arguments) =>
                {
                    // Both the search text and each object name are lowercased, making the match a
                    // case-insensitive substring test. As a result, "btn" matches "OkBtn".
                    var goName = arguments[0].ToLower();
                    var setActive = bool.Parse(arguments[1]);
                    // -1 means no object has been chosen yet. It stays -1 when several matches
                    // exist and no number was given, so nothing changes in that case.
                    var gameObjectNumber = -1;
                    var goList = Resources.FindObjectsOfTypeAll<GameObject>().Where(x => x.name.ToLower().Contains(goName)).ToArray();

                    if (goList.Length == 0)
                    {
                        GameMaster.Console.Print(MessageType.Info, $"Could not find any GameObjects with name '{goName}'");
                        return;
                    }

                    // A single match is selected as number 1 without needing the third argument.
                    if (goList.Length == 1)
                    {
                        gameObjectNumber = 1;
                    }
                    else
                    {
                        // Without a third argument, the matches are listed as 1 to N, with 0
                        // meaning all. For example, with three matches, rerunning with 2 targets
                        // goList[1], and rerunning with 0 changes all three.
                        if (arguments.Count != 3)
                        {
                            GameMaster.Console.Print(MessageType.Info, $"More than 1 GameObject with given name found. Repeat this command with given number to select");
                            GameMaster.Console.Print(MessageType.Info, $"0: ALL");

                            for (var i = 0; i < goList.Length; ++i)
                            {
                                var hierarchy = goList[i].GetHierarchy();
                                GameMaster.Console.Print(MessageType.Info, $"{i+ 1}: {hierarchy}");
                            }
                        } else {
                            // The given number is used as typed: 0 selects all matches, and any
                            // other value n selects goList[n - 1].
                            gameObjectNumber = int.Parse(arguments[2]);
                        }
                    }

                    if (gameObjectNumber == 0)
                    {
                        foreach (var go in goList)
                        {
                            go.SetActive(setActive);
                            // This message sits inside the loop, so it is printed once for each
                            // object changed.
                            GameMaster.Console.Print(MessageType.Info, $"All GameObjects active state changed to: {setActive}");
                        }
                    } else if (gameObjectNumber != -1)
                    {
                        goList[gameObjectNumber - 1].SetActive(setActive);
                        GameMaster.Console.Print(MessageType.Info, $"GameObject active state changed to: {setActive}");
                    }
                }
            );
        }

        /// <summary>
        /// Calls Tools.MonsterAnimation.LoadMonsterAnimationScene. It takes no arguments.
        /// </summary>
        private static ConsoleCommand Command_MonsterAnimation()
        {
            return new ConsoleCommand("monsteranimation", "Load monster animation scene",
                (List<string> arguments) =>
                {
                    Tools.MonsterAnimation.LoadMonsterAnimationScene();
                }
            );
        }

        /// <summary>
        /// Registers "device.notification_token". It prints the device notification token, or
        /// "&lt;missing&gt;" when the call returns null.
        /// </summary>
        private static ConsoleCommand Command_PrintNotificationToken()
        {
            return new ConsoleCommand("device.notification_token", "prints device notification token if any",
                (List<string> arguments) =>
                {
                    var token = NotificationManager.DeviceNotificationToken();
                    GameMaster.Console.Print(MessageType.Info, "token: " + (token ?? "<missing>"));
                }
            );
        }

        /// <summary>
        /// Registers "badge.set". It parses an int and passes it to
        /// NotificationManager.ResetAppBadgeIcon; text that is not an integer throws before the
        /// call.
        /// </summary>
        private static ConsoleCommand Command_SetBadgeNumber()
        {
            var argument = new ConsoleCommand.Argument()
            {
                type = typeof(int),
                name = "count",
                description = "badge number",
                optional = false
            };

            return new ConsoleCommand("badge.set", "sets badge number", argument,
                (List<string> arguments) =>
                {
                    int badgeCount = int.Parse(arguments[0]);
                    NotificationManager.ResetAppBadgeIcon(badgeCount);
                }
            );
        }
    }

}
