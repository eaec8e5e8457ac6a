/*
 * Builds the POST request for one boss's battle-event details. The constructor stores the kind and
 * level, and the network layer reads URL and POSTParams to send them as two form fields.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class BattleEventBossDetailsRequest : HTTPRequest
    {
        private const string TAG_BOSS_KIND = "boss_kind";
        private const string TAG_LEVEL = "level";
        
        private readonly string _kind;
        private readonly int _level;
        
        public BattleEventBossDetailsRequest(string bossKind, int level) : base(true)
        {
            WaitForServerResponse = false;
            
            _kind = bossKind;
            _level = level;
        }
        
        public override string URL()
        {
            return "boss/battleeventbossdetails/";
        }
        
        public override StoneWWWForm POSTParams()
        {
            StoneWWWForm wwwForm = new StoneWWWForm();
            
            wwwForm.AddField(TAG_BOSS_KIND, _kind);
            // The level is added as an int field, and the extra true flag is passed to
            // StoneWWWForm as is.
            wwwForm.AddField(TAG_LEVEL, _level, true);
            
            return wwwForm;
        }
    }
}
