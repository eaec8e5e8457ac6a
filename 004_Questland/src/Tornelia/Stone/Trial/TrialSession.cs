/*
 * Serializable container for one recorded trial session: the player's level and unlocked
 * locations, the tablet flag, the screen size, console flags and the ordered list of recorded
 * steps.
 */
using System.Collections.Generic;

namespace Tornelia.Stone.Trial
{
    [System.Serializable]
    public class TrialSession
    {
        public int UserLevel { get; set; }
        public int LocationsUnlocked { get; set; }
        public bool IsTablet { get; set; }
        public List<TrialCase> TrialCases = new List<TrialCase>();
        public Dictionary<string,bool> ConsoleFlags = new Dictionary<string, bool>();
        public float ScreenWidth = 1080;
        public float ScreenHeight = 1920;
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
