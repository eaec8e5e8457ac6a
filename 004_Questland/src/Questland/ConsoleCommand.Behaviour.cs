/*
 * Describes one console command: its name, its description, its ordered argument descriptions and
 * the callback that runs it. Console reads the argument counts and types to validate input, uses
 * GetArgument to complete arguments and uses Usage for help text, then calls Execute with the
 * parsed strings. After the callback, Execute calls Finish unless told not to, and Finish tells
 * the console to start the next batch line. A command created with finishedAfterExecute false must
 * call Finish itself, or a running batch waits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Questland
{
    public class ConsoleCommand
    {
        public delegate void CommandDelegate(List<string> arguments);

        /// <summary>
        /// Describes one positional argument. type drives validation and enum completion, and
        /// optional marks arguments that may be left off.
        /// </summary>
        public class Argument
        {
            public Type type;

            public string name;
            public string description;

            public bool optional;
        }

        private CommandDelegate _delegate;
        private string _description;

        private List<Argument> _argumentsDescription;

        /// <summary>
        /// Indent shared by every command's usage text.
        /// </summary>
        private static string _printOffset = "    ";
        private bool _finishAfterExecute;

        /// <summary>
        /// Throws if a required argument follows an optional one, because the console checks only
        /// counts and so can leave off only trailing arguments.
        /// </summary>
        public ConsoleCommand(string name, string descrition, List<Argument> argumentsDescription,
            CommandDelegate executeDelegate, bool finishedAfterExecute = true)
        {
            CheckArguments(argumentsDescription);

            Name = name;
            _delegate = executeDelegate;
            _description = descrition;
            _argumentsDescription = argumentsDescription;
            _finishAfterExecute = finishedAfterExecute;
        }

        /// <summary>
        /// Wraps the single argument in a list. One argument cannot break the order rule, so no
        /// check is made.
        /// </summary>
        public ConsoleCommand(string name, string descrition, Argument argument, CommandDelegate executeDelegate, bool finishedAfterExecute = true)
        {
            Name = name;
            _delegate = executeDelegate;
            _description = descrition;

            _argumentsDescription = new List<Argument>();
            _argumentsDescription.Add(argument);

            _finishAfterExecute = finishedAfterExecute;
        }

        /// <summary>
        /// A command with no arguments: the minimum and maximum counts are 0, and ArgumentTypes
        /// returns null.
        /// </summary>
        public ConsoleCommand(string name, string descrition, CommandDelegate executeDelegate, bool finishedAfterExecute = true)
        {
            Name = name;
            _delegate = executeDelegate;
            _description = descrition;
            _argumentsDescription = null;

            _finishAfterExecute = finishedAfterExecute;
        }

        public string Name { get; private set; }

        /// <summary>
        /// A null callback is skipped, but Finish still runs when finishing is enabled.
        /// </summary>
        public void Execute(List<string> arguments)
        {
            if (_delegate != null)
            {
                _delegate(arguments);
            }

            if (_finishAfterExecute)
            {
                Finish();
            }
        }

        /// <summary>
        /// Builds multi-line help: the name, the indented description and a usage line with
        /// optional arguments in brackets, such as give item [count]. It then adds one block per
        /// argument with its type, its description and, for enums, the possible values.
        /// </summary>
        public string Usage()
        {
            var help = new StringBuilder(Name);
            help.Append("\n");
            help.Append(_printOffset);
            help.Append(_description);
            help.Append("\n");

            help.Append("usage:\n");
            help.Append(_printOffset);
            help.Append(Name);

            if (_argumentsDescription == null)
            {
                return help.ToString();
            }

            foreach (var argument in _argumentsDescription)
            {
                help.Append(" ");

                if (argument.optional)
                {
                    help.Append("[");
                }

                help.Append(argument.name);

                if (argument.optional)
                {
                    help.Append("]");
                }
            }

            foreach (var argument in _argumentsDescription)
            {
                help.Append("\n\n");

                help.Append(_printOffset);
                help.Append(argument.name);

                help.Append(_printOffset);
                help.Append("(");

                if (argument.type != null)
                {
                    help.Append(argument.type.ToString());
                }
                else
                {
                    // An argument without a type is listed as string.
                    help.Append(typeof (string).ToString());
                }

                help.Append(")");
                help.Append("\n");

                help.Append(_printOffset);
                help.Append(_printOffset);
                help.Append(argument.description);

                if (argument.type != null && argument.type.IsEnum)
                {
                    help.Append("\n");

                    help.Append(_printOffset);
                    help.Append(_printOffset);
                    help.Append("(possible values: ");

                    foreach (System.Enum type_enum in Enum.GetValues(argument.type))
                    {
                        help.Append(EnumHelper.NameFromEnum(type_enum));
                        help.Append(", ");
                    }

                    // Trims the trailing ", " left after the last value.
                    help.Length = help.Length - 2;
                    help.Append(")");
                }
            }

            return help.ToString();
        }

        /// <summary>
        /// Counts the required arguments; with optional ones last, this is the shortest argument
        /// list accepted.
        /// </summary>
        public int ArgumentsMinCount()
        {
            var result = 0;
            if (_argumentsDescription != null)
            {
                foreach (var argument in _argumentsDescription)
                {
                    if (!argument.optional)
                    {
                        ++result;
                    }
                }
            }

            return result;
        }

        public int ArgumentsMaxCount()
        {
            if (_argumentsDescription == null)
            {
                return 0;
            }
            return _argumentsDescription.Count;
        }

        public List<Type> ArgumentTypes()
        {
            if (_argumentsDescription == null)
            {
                return null;
            }

            var result = new List<Type>();

            foreach (var argument in _argumentsDescription)
            {
                result.Add(argument.type);
            }

            return result;
        }

        /// <summary>
        /// Once an optional argument is seen, every later one must be optional too; for example, a,
        /// optional b, c throws on c.
        /// </summary>
        private void CheckArguments(List<Argument> arguments)
        {
            if (arguments == null)
            {
                return;
            }

            var optional = false;

            foreach (var argument in arguments)
            {
                if (optional && !argument.optional)
                {
                    throw new Exception("argument \"" + argument.name + "\" must be optional");
                }

                if (argument.optional)
                {
                    optional = true;
                }
            }
        }

        public string Description()
        {
            return _description;
        }

        /// <summary>
        /// Returns null when there is no description list or the index is out of range.
        /// </summary>
        public Argument GetArgument(int index)
        {
            if (_argumentsDescription == null || index < 0 || index >= _argumentsDescription.Count)
            {
                return null;
            }

            return _argumentsDescription[index];
        }

        /// <summary>
        /// Advances the console's batch, if the console exists.
        /// </summary>
        public void Finish()
        {
            if (GameMaster.Console != null)
            {
                GameMaster.Console.CommandFinished();
            }
        }
    }
}
