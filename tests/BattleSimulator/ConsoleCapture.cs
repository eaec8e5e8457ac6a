using System;
using System.IO;
using Xunit;

namespace BattleSimulatorTests
{
    /// <summary>Tests that read what the code prints share this collection, so they run one at a time.</summary>
    [CollectionDefinition("Console output")]
    public class ConsoleOutputCollection { }

    public static class ConsoleCapture
    {
        public static string Run(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString().Replace("\r\n", "\n");
        }
    }
}
