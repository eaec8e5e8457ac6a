/*
 * Shared constants: a 30-second move limit for real-time PvP, plus rich-text tags that color parts
 * of description text or insert colored icons from the "skill_atlas" sprite atlas.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public static class Constants
    {
        public const int REALTIME_PVP_MOVE_LIMIT_SEC = 30;
        /// <summary>
        /// Each COLOR_ tag opens a colored span that must be ended with COLOR_CLOSE; the shield and
        /// both skip tags share one color, and COLOR_INC shares the HP color.
        /// </summary>
        public const string COLOR_ATK = "<color=#ff5400>";
        public const string COLOR_MGK = "<color=#35cbfc>";
        public const string COLOR_HP = "<color=#86ff1a>";
        public const string COLOR_DEF = "<color=#8aadad>";
        public const string COLOR_SHD = "<color=#f9bc2a>";
        public const string COLOR_SKPMEL = "<color=#f9bc2a>";
        public const string COLOR_SKPMAG = "<color=#f9bc2a>";
        public const string COLOR_INC = "<color=#86ff1a>";
        public const string COLOR_CLOSE = "</color>";

        /// <summary>
        /// ICON_ tags are single self-contained sprite tags that need no closing tag; each uses the
        /// same color as its matching COLOR_ tag.
        /// </summary>
        public const string ICON_ATK = "<sprite=\"skill_atlas\" name=\"atk\" color=#ff5400>";
        public const string ICON_MGK = "<sprite=\"skill_atlas\" name=\"mgk\" color=#35cbfc>";
        public const string ICON_HP = "<sprite=\"skill_atlas\" name=\"hp\" color=#86ff1a>";
        public const string ICON_DEF = "<sprite=\"skill_atlas\" name=\"def\" color=#8aadad>";
        public const string ICON_SHD = "<sprite=\"skill_atlas\" name=\"shd\" color=#f9bc2a>";
        public const string ICON_INC = "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a>";
    }
}
