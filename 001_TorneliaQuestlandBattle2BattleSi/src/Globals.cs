/*
 * Process-wide bit flags, tested by isFlag, plus a fixed realtime PvP move limit in seconds.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public static class Globals
    {
        public static int flags = 0;

        public const int REALTIME_PVP_MOVE_LIMIT_SEC = 30;

        public static bool isFlag(int flag)
        {
            return (flags & flag) > 0;
        }
    }
}
