using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Tornelia.Stone.Utils;

namespace BattleSimulatorTests
{
    /// <summary>
    /// The small battle log of this folder: a player hero with nine skills against one wolf.
    /// </summary>
    public static class TestLog
    {
        public static string PathOfLog([CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "battle-log.json");
        }

        public static Dictionary<string, object> Load()
        {
            return JsonHelper.Deserialize<Dictionary<string, object>>(File.ReadAllText(PathOfLog()));
        }

        public static Dictionary<string, object> Init(Dictionary<string, object> log)
        {
            return (Dictionary<string, object>)log["init"];
        }

        /// <summary>The first fighter of the first wave of team 1 or 2.</summary>
        public static Dictionary<string, object> Fighter(Dictionary<string, object> log, int team)
        {
            var waves = (List<object>)Init(log)["team" + team];
            return (Dictionary<string, object>)((List<object>)waves[0])[0];
        }

        /// <summary>Fixes the hero's starting board: 14 colours, row 0 first.</summary>
        public static void Board(Dictionary<string, object> fighter, string spirits)
        {
            fighter["tutorial_spirits_sets"] = new List<object> { spirits };
        }
    }
}
