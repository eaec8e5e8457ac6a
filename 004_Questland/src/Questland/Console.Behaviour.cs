/*
 * Parses and runs text commands typed into an in-game console, offers Tab completion of command
 * names and arguments, steps through saved command history and forwards Unity log messages to the
 * screen. Every line of output goes through Print to the IConsoleDelegate, which does the drawing.
 * The text being edited lives in CurrentCommandLineText: the UI writes it before calling Execute,
 * Autocompletion or the history methods and reads it back afterwards. Registered ConsoleCommand
 * objects sit in a sorted map keyed by name. Execute splits the line, checks the arguments against
 * the command's argument descriptions and calls the command, and a batch advances one line each
 * time CommandFinished is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tornelia.Stone.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
    public class Console
    {
        public delegate void CustomCommandDelegate(string commandLine);

        /// <summary>
        /// A line starting with this prefix skips parsing and goes whole to OnCustomCommand, but
        /// only when a handler is set.
        /// </summary>
        private const string CUSTOM_COMMAND_PREFIX = ".";

        /// <summary>
        /// While false, the setter of CurrentCommandLineText ignores writes, and Execute,
        /// Autocompletion(string) and the history methods return early.
        /// </summary>
        public bool InputEnabled = true;
        public IConsoleDelegate Delegate;
        public CustomCommandDelegate OnCustomCommand;

        /// <summary>
        /// Keyed by command name. AddCommand replaces an entry with the same name, and the sorted
        /// key order is the order FindMatchingCommands and GetAllCommands return.
        /// </summary>
        private readonly SortedDictionary<string, ConsoleCommand> _commands =
            new SortedDictionary<string, ConsoleCommand>();

        /// <summary>
        /// Turned off by Print(MessageType, string) while it echoes to Debug.Log, so HandleDebugLog
        /// does not print the same text into the console a second time.
        /// </summary>
        private bool _enabledDebugLogHander = true;

        /// <summary>
        /// Lines queued by ExecuteBatch, with _batchCommandIndex giving the position of the next
        /// one to run; the list is null when no batch is active.
        /// </summary>
        private List<string> _batchCommand;
        private int _batchCommandIndex;

        private string _commandLineText = string.Empty;
        /// <summary>
        /// -1 means the user is not browsing history. Otherwise it is an index into
        /// GameplaySettings.ConsoleHistory, which HistoryNext may push to one past the end to show
        /// an empty line.
        /// </summary>
        private int _historyCommandIndex = -1;

        private StringBuilder _historyText = new StringBuilder();

        /// <summary>
        /// Bit n lets Unity LogType n through HandleDebugLog. With Unity's numbering (Error 0,
        /// Assert 1, Warning 2, Log 3, Exception 4), the initial 30 covers Assert, Warning, Log and
        /// Exception, but the constructor replaces it at once.
        /// </summary>
        public int DebugLogMask = 30;

        public Console()
        {
            // Starts with plain Debug.Log messages filtered out; EnableDebugLog turns them on.
            DisableDebugLog();
        }

        public string CurrentCommandLineText
        {
            get { return _commandLineText; }
            // Writes are dropped while InputEnabled is false, and that includes the clear done by
            // Execute and the lines fed in by a batch.
            set
            {
                if (InputEnabled)
                {
                    _commandLineText = value;
                }
            }
        }

        /// <summary>
        /// Additively loads a scene named Debugger if one is listed in the build settings and is
        /// not already loaded, and build index 0 is never checked. The name is the text between the
        /// last '/' and the last '.', so "Assets/Scenes/Debugger.unity" yields "Debugger".
        /// </summary>
        public void LoadConsole()
        {

            const string scene_name = "Debugger";
            bool has_scene = false;
            for (int i = 1; i < SceneManager.sceneCountInBuildSettings; ++i)
            {
                string path = SceneUtility.GetScenePathByBuildIndex(i);
                var split_index = path.LastIndexOf("/");
                if (path.Substring(split_index+1, path.LastIndexOf(".") - split_index - 1) == scene_name)
                {
                    has_scene = true;
                    break;
                }
            }

            if (!has_scene) return;
            if (SceneManager.GetSceneByName(scene_name).isLoaded) return;

            SceneManager.LoadSceneAsync(scene_name, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Has the shape of a Unity log callback for Application.logMessageReceived. A message is
        /// shown only if the handler is on and the bit for its LogType is set in DebugLogMask; for
        /// example, Warning (2) passes when mask &amp; 4 is nonzero.
        /// </summary>
        public void HandleDebugLog(string messge, string stackTrace, LogType type)
        {
            if (!_enabledDebugLogHander)
            {
                return;
            }

            if ((DebugLogMask & (1 << (int)type)) != 0)
            {
                Print(ConvertMessageType(type), messge, stackTrace);
            }
        }

        /// <summary>
        /// Maps Unity log types one to one onto console message types, and any other value falls
        /// back to Info.
        /// </summary>
        private MessageType ConvertMessageType(LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                    return MessageType.Error;
                case LogType.Assert:
                    return MessageType.Assert;
                case LogType.Warning:
                    return MessageType.Warning;
                case LogType.Log:
                    return MessageType.Debug;
                case LogType.Exception:
                    return MessageType.Exception;
            }

            return MessageType.Info;
        }

        /// <summary>
        /// The work is handed to Dispatcher.InvokeAsync, so the output is not written inline here.
        /// The message goes to the delegate and is also echoed to the Unity log with a "console: "
        /// prefix. The log handler is switched off around the echo so the text does not come back
        /// through HandleDebugLog.
        /// </summary>
        public void Print(MessageType type, string message)
        {
            Dispatcher.InvokeAsync(()=>
            {
                Print(type, message, null);

                _enabledDebugLogHander = false;
                UnityEngine.Debug.Log("console: " + message);
                _enabledDebugLogHander = true;
            });
        }

        /// <summary>
        /// Does nothing while no delegate is set, so output produced before ConsoleUI registers
        /// itself is dropped.
        /// </summary>
        public void Print(MessageType type, string message, string stackTrace)
        {
            if (Delegate != null)
            {
                Delegate.OutputHandler(type, message, stackTrace);
            }
        }

        /// <summary>
        /// Null commands and empty names are ignored. A duplicate name prints a warning and then
        /// replaces the earlier command.
        /// </summary>
        public void AddCommand(ConsoleCommand command)
        {
            if (command == null || string.IsNullOrEmpty(command.Name))
            {
                return;
            }

            if (_commands.ContainsKey(command.Name))
            {
                Print(MessageType.Warning, "command already exists: " + command.Name);
            }

            _commands[command.Name] = command;
        }

        /// <summary>
        /// Appends to the list kept in GameplaySettings.ConsoleHistory, which HistoryPrevious and
        /// HistoryNext read back.
        /// </summary>
        private static void AddCommandToHistory(string commandLine)
        {
            GameplaySettings.ConsoleHistory.Modify(saved =>
            {
                saved.Add(commandLine);
                return saved;
            });
        }

        /// <summary>
        /// Only stores the lines and resets the index; nothing runs here. The first line runs on
        /// the next CommandFinished call, and each later line runs on the call after its
        /// predecessor finishes. A null or empty list leaves any current batch in place.
        /// </summary>
        public void ExecuteBatch(List<string> batch)
        {
            if (batch == null || batch.Count == 0)
            {
                return;
            }

            _batchCommandIndex = 0;
            _batchCommand = batch;
        }

        /// <summary>
        /// Called from ConsoleCommand.Finish, normally right after a command executes.
        /// </summary>
        public void CommandFinished()
        {
            NextBatchCommand();
        }

        /// <summary>
        /// Puts the next batch line into the command line and executes it. Once the index passes
        /// the end, it prints a notice and clears the batch.
        /// </summary>
        private void NextBatchCommand()
        {
            if (_batchCommand == null)
            {
                return;
            }

            if (_batchCommandIndex >= _batchCommand.Count)
            {
                Print(MessageType.Info, "batch command finished");

                _batchCommand = null;
                _batchCommandIndex = 0;
                return;
            }

            // The index is advanced before Execute. A command that finishes inside Execute calls
            // back into this method, and it must move on to the following line rather than repeat
            // this one, so a batch of such commands runs as nested calls within one stack.
            CurrentCommandLineText = _batchCommand[_batchCommandIndex++];
            Execute();
        }

        /// <summary>
        /// Runs the current command line and clears it. Returns true only when a custom command, a
        /// usage request or a registered command with valid arguments ran. The line is echoed and
        /// added to history before the command is looked up, so unknown names and bad arguments are
        /// recorded too.
        /// </summary>
        public bool Execute()
        {
            if (!InputEnabled || string.IsNullOrEmpty(CurrentCommandLineText))
            {
                return false;
            }

            // The text is captured before it is cleared, since everything below works on this
            // copy.
            var originalCommandLine = string.Copy(CurrentCommandLineText);

            CurrentCommandLineText = string.Empty;
            // Any history browsing ends once a line is run.
            _historyCommandIndex = -1;

            if (originalCommandLine.StartsWith(CUSTOM_COMMAND_PREFIX) && OnCustomCommand != null)
            {
                Print(MessageType.Command, originalCommandLine);
                AddCommandToHistory(originalCommandLine);

                OnCustomCommand(originalCommandLine);
                return true;
            }

            var arguments = SplitCommandLine(originalCommandLine);
            if (arguments == null)
            {
                return false;
            }

            // Drops the empty and blank pieces that repeated spaces and quote boundaries leave
            // behind.
            arguments.RemoveAll(arg => !IsProperArgument(arg));
            if (arguments.Count == 0)
            {
                return false;
            }

            var commandName = arguments[0];
            arguments.RemoveAt(0);

            Print(MessageType.Command, originalCommandLine);
            AddCommandToHistory(originalCommandLine);

            if (_commands.ContainsKey(commandName))
            {
                // A first argument of "?" prints the usage text instead of running the command.
                if (arguments.Count > 0 && arguments[0] == "?")
                {
                    PrintCommandUsage(commandName);
                    return true;
                }

                // The check prints its own error, so a failure here just falls through to return
                // false.
                if (AreProperAgrumentsForCommand(_commands[commandName], arguments))
                {
                    _commands[commandName].Execute(arguments);
                    return true;
                }
            }
            else
            {
                Print(MessageType.Error, "wrong command");
            }

            return false;
        }

        /// <summary>
        /// Splits on spaces but keeps double-quoted text as one piece, and an odd number of quotes
        /// prints an error and returns null. Example: say "hello world" x splits on quotes into
        /// "say ", "hello world" and " x". The even pieces are split again on spaces, giving say,
        /// empty, hello world, empty and x, and Execute then drops the empties.
        /// </summary>
        private List<string> SplitCommandLine(string commandLine)
        {
            var parts = new List<string>();

            var qouteCount = commandLine.Count(x => x == '"');
            if (qouteCount % 2 == 1)
            {
                Print(MessageType.Error, "quote not finished");
                return null;
            }

            if (qouteCount > 0)
            {
                var values = commandLine.Split('"');
                for (var i = 0; i < values.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        // Even indexes lie outside quotes and contain no quote character, so the
                        // recursive call never returns null here.
                        parts.AddRange(SplitCommandLine(values[i]));
                    }
                    else
                    {
                        parts.Add(values[i]);
                    }
                }
            }
            else
            {
                parts.AddRange(commandLine.Split(' '));
            }

            return parts;
        }

        /// <summary>
        /// Checks the argument count against the command's required and total counts. It then
        /// converts each argument to its declared type, treats a null result from the converter as
        /// failure and names the first bad argument.
        /// </summary>
        private bool AreProperAgrumentsForCommand(ConsoleCommand command, List<string> arguments)
        {
            if (arguments.Count < command.ArgumentsMinCount() || arguments.Count > command.ArgumentsMaxCount())
            {
                Print(MessageType.Error, "wrong number of arguments");
                return false;
            }

            var argumentTypes = command.ArgumentTypes();
            if (argumentTypes == null)
            {
                return true;
            }

            for (var i = 0; i < arguments.Count; i++)
            {
                if (Tornelia.Stone.Utils.Converter.ConvertToObject(arguments[i], argumentTypes[i]) == null)
                {
                    Print(MessageType.Error,
                        "wrong argument " + (i + 1) + " \"" + arguments[i] + "\" (type should be: " + argumentTypes[i] +
                        ")");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rejects null, empty and whitespace-only pieces.
        /// </summary>
        private static bool IsProperArgument(string argument)
        {
            return !string.IsNullOrEmpty(argument) && !argument.All(char.IsWhiteSpace);
        }

        /// <summary>
        /// Returns the commands whose names start with the given text, in sorted name order; an
        /// empty string matches all of them.
        /// </summary>
        public List<ConsoleCommand> FindMatchingCommands(string partialName)
        {
            var result = new List<ConsoleCommand>();
            foreach (var name in _commands.Keys)
            {
                if (name.StartsWith(partialName))
                {
                    result.Add(_commands[name]);
                }
            }

            return result;
        }

        /// <summary>
        /// Tab completion for the whole line. With one token it completes the command name. With
        /// more tokens, the name must match exactly one command, and the line is then rebuilt from
        /// that name, with each argument in turn checked or completed by AutocompleteArgument. A
        /// null from that call restores the original line. An empty string stops the loop because
        /// the line was already set to a shared prefix. Completions that contain a space are
        /// re-quoted.
        /// </summary>
        public void Autocompletion()
        {
            var originalCommandLine = string.Copy(CurrentCommandLineText);
            var arguments = SplitCommandLine(CurrentCommandLineText);
            if (arguments == null)
            {
                return;
            }

            arguments.RemoveAll(arg => !IsProperArgument(arg));

            if (arguments.Count > 1)
            {
                // Any match count other than exactly one, including several matches, ends in
                // "command not found". On a single match the line is now the name plus a trailing
                // space, which the next statement trims.
                if (Autocompletion(arguments[0]) == 1)
                {
                    CurrentCommandLineText = CurrentCommandLineText.Substring(0, CurrentCommandLineText.Length - 1);

                    var commandName = FindMatchingCommands(arguments[0])[0];
                    var command = commandName;

                    // help takes a command name as its argument, so it is completed against
                    // command names rather than against argument types.
                    if (command.Name == "help")
                    {
                        if (!AutocompleteHelpCommand(originalCommandLine, arguments))
                        {
                            CurrentCommandLineText = originalCommandLine;
                        }

                        return;
                    }

                    for (var i = 1; i < arguments.Count; ++i)
                    {
                        var argument = AutocompleteArgument(command, arguments[i], i - 1);
                        if (argument == null)
                        {
                            CurrentCommandLineText = originalCommandLine;
                            return;
                        }

                        if (argument == string.Empty)
                        {
                            return;
                        }

                        if (argument.Contains(" "))
                        {
                            argument = "\"" + argument + "\"";
                        }

                        CurrentCommandLineText = CurrentCommandLineText + " " + argument + " ";
                    }
                }
                else
                {
                    Print(MessageType.Error, "command not found");
                }
            }
            else
            {
                // The raw line, spaces included, is used as the prefix to match.
                Autocompletion(CurrentCommandLineText);
            }
        }

        /// <summary>
        /// Completes a command-name prefix. One match sets the line to that name plus a space and
        /// returns 1. Several matches echo the line, list the matches, set the line to their
        /// longest shared prefix and return the count. No match, empty input or disabled input
        /// returns 0 and leaves the line alone.
        /// </summary>
        public int Autocompletion(string commandName)
        {
            if (!InputEnabled || string.IsNullOrEmpty(commandName))
            {
                return 0;
            }

            var matchingCommands = FindMatchingCommands(commandName);
            if (matchingCommands.Count == 1)
            {
                CurrentCommandLineText = matchingCommands[0].Name + " ";
                return 1;
            }

            if (matchingCommands.Count > 1)
            {
                Print(MessageType.Command, CurrentCommandLineText);

                var sb = new StringBuilder();
                foreach (var command in matchingCommands)
                {
                    sb.Append(command.Name);
                    sb.Append("\n");
                }

                Print(MessageType.Info, sb.ToString());

                CurrentCommandLineText = CommonCommmandsPrefix(matchingCommands);

                return matchingCommands.Count;
            }

            return 0;
        }

        /// <summary>
        /// Returns the completed text for one argument. It returns an empty string when the line
        /// was set to a partial enum prefix. It returns null, after printing an error, when the
        /// index is beyond the command's arguments or the text cannot be of the declared type.
        /// Strings pass through unchanged, and valid enum names and other convertible values come
        /// back as typed.
        /// </summary>
        private string AutocompleteArgument(ConsoleCommand command, string typedArgument, int argumentIndex)
        {
            if (argumentIndex >= command.ArgumentsMaxCount())
            {
                return null;
            }

            var argument = command.GetArgument(argumentIndex);

            if (argument.type == typeof (string))
            {
                return typedArgument;
            }

            if (argument.type.IsEnum)
            {
                try
                {
                    // Case-insensitive parse. If it succeeds, the typed text is kept as is and the
                    // code falls through to the final return.
                    Enum.Parse(argument.type, typedArgument, true);
                }
                catch
                {
                    var values = new List<string>();

                    // Enum names are compared in lower case against the typed text as it was
                    // entered.
                    foreach (Enum enumValue in Enum.GetValues(argument.type))
                    {
                        if (enumValue.ToString().ToLower().StartsWith(typedArgument))
                        {
                            values.Add(enumValue.ToString().ToLower());
                        }
                    }

                    if (values.Count == 1)
                    {
                        return values[0].ToLower();
                    }

                    if (values.Count > 1)
                    {
                        Print(MessageType.Command, command.Name + " " + typedArgument);

                        var enums = new StringBuilder(values[0]);

                        for (var i = 1; i < values.Count; i++)
                        {
                            enums.Append("\n");
                            enums.Append(values[i]);
                        }

                        Print(MessageType.Info, enums.ToString());

                        // Computes the longest common prefix of the lower-case candidates; for
                        // example, fire and fizz give fi.
                        var resultAutocompletion = values[0];
                        var index = 0;
                        var isEnd = false;

                        foreach (var c in values[0])
                        {
                            if (isEnd)
                            {
                                break;
                            }

                            foreach (var item in values)
                            {
                                if (item.Length <= index || item[index] != c)
                                {
                                    resultAutocompletion = resultAutocompletion.Substring(0, index);
                                    isEnd = true;
                                    break;
                                }
                            }

                            ++index;
                        }

                        // The line becomes just the command name and this prefix, without the
                        // arguments completed before it.
                        CurrentCommandLineText = command.Name + " " + resultAutocompletion;

                        return string.Empty;
                    }
                    Print(MessageType.Error,
                        "wrong argument " + (argumentIndex + 1) + " \"" + typedArgument + "\" (type should be: " +
                        argument.type + ")");
                    return null;
                }
            }
            else
            {
                if (Tornelia.Stone.Utils.Converter.ConvertToObject(typedArgument, argument.type) == null)
                {
                    Print(MessageType.Error,
                        "wrong argument " + (argumentIndex + 1) + " \"" + typedArgument + "\" (type should be: " +
                        argument.type + ")");
                    return null;
                }
            }

            return typedArgument;
        }

        /// <summary>
        /// Completes the single argument of help against command names. Returns false when help is
        /// not followed by exactly one argument or no command matches, and the caller then restores
        /// the original line. For several matches it lists them and appends their shared prefix.
        /// </summary>
        private bool AutocompleteHelpCommand(string originalCommandLine, List<string> arguments)
        {
            if (arguments.Count != 2)
            {
                Print(MessageType.Command, originalCommandLine);
                Print(MessageType.Error, "wrong number of arguments");
                return false;
            }

            var matchingCommands = FindMatchingCommands(arguments[1]);
            if (matchingCommands.Count == 1)
            {
                CurrentCommandLineText = CurrentCommandLineText + " " + matchingCommands[0].Name + " ";
                return true;
            }
            if (matchingCommands.Count > 1)
            {
                Print(MessageType.Command, originalCommandLine);

                var sb = new StringBuilder();
                foreach (var command in matchingCommands)
                {

                    sb.Append(command.Name);
                    sb.Append("\n");
                }

                Print(MessageType.Info, sb.ToString());

                CurrentCommandLineText = CurrentCommandLineText + " " + CommonCommmandsPrefix(matchingCommands);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the first name's characters until one of the names ends or differs; for load,
        /// loadall and log the result is lo. Empty input gives an empty string.
        /// </summary>
        private string CommonCommmandsPrefix(List<ConsoleCommand> commands)
        {
            if (commands.Count == 0)
            {
                return string.Empty;
            }

            if (commands.Count == 1)
            {
                return commands[0].Name;
            }

            var index = 0;
            foreach (var c in commands[0].Name)
            {
                foreach (var item in commands)
                {
                    if (item.Name.Length <= index || item.Name[index] != c)
                    {
                        return commands[0].Name.Substring(0, index);
                    }
                }

                ++index;
            }

            return commands[0].Name;
        }

        /// <summary>
        /// The first press after running a line or clearing history jumps to the newest entry.
        /// Later presses move back one entry each and stop at the oldest.
        /// </summary>
        public void HistoryPrevious()
        {
            var history = GameplaySettings.ConsoleHistory.Get();

            if (!InputEnabled || history.Count == 0)
            {
                return;
            }

            if (_historyCommandIndex < 0)
            {
                _historyCommandIndex = history.Count - 1;
            }
            else
            {
                --_historyCommandIndex;
            }

            if (_historyCommandIndex < 0)
            {
                _historyCommandIndex = 0;
            }

            CurrentCommandLineText = history[_historyCommandIndex];
        }

        /// <summary>
        /// From outside browsing this also starts at the newest entry. Moving past the newest entry
        /// parks the index at Count and clears the line, so a later HistoryPrevious returns to the
        /// newest entry.
        /// </summary>
        public void HistoryNext()
        {
            var history = GameplaySettings.ConsoleHistory.Get();

            if (!InputEnabled || history.Count == 0)
            {
                return;
            }

            if (_historyCommandIndex < 0)
            {
                _historyCommandIndex = history.Count - 1;
            }
            else
            {
                ++_historyCommandIndex;
            }

            if (_historyCommandIndex >= history.Count)
            {
                _historyCommandIndex = history.Count;
                CurrentCommandLineText = string.Empty;
            }
            else
            {
                CurrentCommandLineText = history[_historyCommandIndex];
            }
        }

        public string GetHistory()
        {
            return _historyText.ToString();
        }

        /// <summary>
        /// Prints the command's Usage text, or a warning when the name is unknown.
        /// </summary>
        public void PrintCommandUsage(string commandName)
        {
            if (_commands.ContainsKey(commandName))
            {
                Print(MessageType.Info, _commands[commandName].Usage());
            }
            else
            {
                Print(MessageType.Warning, "command not found: " + commandName);
            }
        }

        /// <summary>
        /// Lists every command with its description, with names wrapped in the delegate's bold tags
        /// when it supplies them. Names are padded with spaces to 25 characters. The padding goes
        /// in format slot {4}, after the closing tag, so the tags don't count toward the width, and
        /// longer names get no padding.
        /// </summary>
        public void PrintAllCommands()
        {
            var allCommands = new StringBuilder("all available commands:\n");

            string colorStartTag;
            string colorEndTag;

            if (!Delegate.GetBoldTags(out colorStartTag, out colorEndTag))
            {
                colorStartTag = string.Empty;
                colorEndTag = string.Empty;
            }

            var names = _commands.Keys.ToList();
            names.Sort();

            foreach (var name in names)
            {
                var command = _commands[name];
                var lengthSb = new StringBuilder();
                if (command.Name.Length <= 25){
                    lengthSb.Append(' ', 25 - command.Name.Length);
                }
                allCommands.AppendFormat("\n{0}{1}{2}{4} - {3}", colorStartTag, command.Name, colorEndTag,
                    command.Description(), lengthSb);
            }

            Print(MessageType.Info, allCommands.ToString());
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the registry.
        /// </summary>
        public List<ConsoleCommand> GetAllCommands()
        {
            if (_commands == null)
            {
                return new List<ConsoleCommand>();
            }

            return new List<ConsoleCommand>(_commands.Values);
        }

        public void Show()
        {
            if (Delegate != null)
            {
                Delegate.Show();
            }
        }

        public void Hide()
        {
            if (Delegate != null)
            {
                Delegate.Hide();
            }
        }

        /// <summary>
        /// Assert, Warning and Exception only, which is mask 22.
        /// </summary>
        public void DisableDebugLog()
        {
            DebugLogMask = (1 << (int)LogType.Assert) | (1 << (int)LogType.Warning) | (1 << (int)LogType.Exception);
        }

        /// <summary>
        /// Adds Log to that set, giving mask 30.
        /// </summary>
        public void EnableDebugLog()
        {
            DebugLogMask = (1 << (int)LogType.Assert) | (1 << (int)LogType.Warning) | (1 << (int)LogType.Log) | (1 << (int)LogType.Exception);
        }

        /// <summary>
        /// Clears the on-screen output through the delegate; the saved command history is
        /// untouched.
        /// </summary>
        public void ClearHistory()
        {
            _historyText = new StringBuilder();
            if (Delegate != null)
            {
                Delegate.ClearHistory();
            }
        }

        /// <summary>
        /// Deletes the saved command history and ends any history browsing.
        /// </summary>
        public void ClearCommandHistory()
        {
            GameplaySettings.ConsoleHistory.Delete();
            _historyCommandIndex = -1;
        }

    }
}
