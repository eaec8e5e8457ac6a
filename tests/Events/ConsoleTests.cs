using System.Collections.Generic;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class ConsoleTests
    {
        // This build starts with the console off (GameMaster sets it off and nothing turns it
        // on): no console object, so the defined commands are never registered, and the
        // backquote key's enabler switches itself off.
        [Fact]
        public void ConsoleIsOffInThisBuild()
        {
            using (EventsWorld.Start())
            {
                var enabler = new GameObject("ConsoleEnabler").AddComponent<ConsoleEnabler>();
                EngineLoop.RunFrame();

                Assert.False(GameMaster.ConsoleEnabled);
                Assert.Null(GameMaster.Console);
                Assert.False(enabler.enabled);
                Object.Destroy(enabler.gameObject);
            }
        }

        // The console's panel, in this build with the console off, takes itself away at its
        // start without an error.
        [Fact]
        public void ConsolePanelGoesAwayQuietlyWhenTheConsoleIsOff()
        {
            using (EventsWorld.Start())
            {
                var errors = new List<string>();
                Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
                Application.logMessageReceived += log;
                try
                {
                    var panel = new GameObject("ConsolePanel").AddComponent<ConsoleUI>();
                    EngineLoop.RunFrame();
                    EngineLoop.RunFrame();

                    Assert.True(panel == null);
                }
                finally
                {
                    Application.logMessageReceived -= log;
                }
                Assert.Empty(errors);
            }
        }

        // The console's own command line: a command's arguments (quoted text kept whole) are
        // checked against its description before it runs; a "." line goes to the server hook.
        [Fact]
        public void CommandLineRunsACommandWithCheckedArguments()
        {
            var console = new Questland.Console();
            var ran = new List<List<string>>();
            var custom = new List<string>();
            console.OnCustomCommand = line => custom.Add(line);
            console.AddCommand(new ConsoleCommand("give", "gives items", new List<ConsoleCommand.Argument>
            {
                new ConsoleCommand.Argument { type = typeof(string), name = "item" },
                new ConsoleCommand.Argument { type = typeof(int), name = "amount", optional = true }
            }, args => ran.Add(new List<string>(args))));

            var results = new List<bool>();
            foreach (var line in new[] { "give \"iron sword\" 3", "give sword many", "give", "take sword", ".addgold 5" })
            {
                console.CurrentCommandLineText = line;
                results.Add(console.Execute());
            }

            Assert.Equal(new[] { true, false, false, false, true }, results);
            Assert.Equal(new[] { new List<string> { "iron sword", "3" } }, ran);
            Assert.Equal(new[] { ".addgold 5" }, custom);
        }

        // Tab on a line whose quote is not closed yet completes nothing and keeps the line as typed.
        [Fact]
        public void TabOnAnUnclosedQuoteKeepsTheLine()
        {
            var console = new Questland.Console();
            console.AddCommand(new ConsoleCommand("give", "gives items", new List<ConsoleCommand.Argument>
            {
                new ConsoleCommand.Argument { type = typeof(string), name = "item" }
            }, args => { }));

            console.CurrentCommandLineText = "give \"iron";
            console.Autocompletion();

            Assert.Equal("give \"iron", console.CurrentCommandLineText);
        }
    }
}
