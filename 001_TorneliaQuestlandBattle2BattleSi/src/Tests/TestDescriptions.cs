/*
 * Smoke test that feeds an encoded active skill and an encoded passive to BattleSimulator's
 * interface description builders and prints the text they return; it checks nothing and always
 * returns true.
 */
using System;

namespace Tornelia.Questland.Battle2.BattleSimulator.Tests
{
    public class TestDescriptions
    {

        public static bool Execute()
        {
            // Effects are separated by ';' and each is written as kind=comma-separated fields; a
            // condition=intensity entry sits among the hit, attribute and shield_alter effects.
            var activeOld = "hit=enemy,single,front,1,attack,1,44,84,0.3,20,20,0.0,0,100,0.0,13,0.2;attribute=self,use_from_previous_effect,any,shield_pct,1,-20,-20,0.4,2,100,0.0,prevent_stun;condition=intensity,1,3,3;hit=enemy,single,front,1,attack,1,84,84,0.3,20,20,0.2,0,100,0.0;attribute=self,use_from_previous_effect,any,hp_by_atk_pct,1,-20,-20,0.4,2,60,1.2,poison;shield_alter=enemy,use_from_previous_effect,any,1,10,20,0.4";
            // The template texts carry #...# placeholders such as #MELEE#, #SKIPMELEE#, #ATTR_HP#
            // and #SHIELD#; the printed result shows how the builder handled them.
            var activeDescr = BattleSimulator.ExecuteGetActiveDescriptionForInterface(activeOld, 10, "\nMelee attack #MELEE# on single enemy\nIgnore enemy shield #SKIPMELEE#\nPoison enemy by #ATTR_HP# for next 2 rounds\n", "\nif intensity is on level 3 additionally use <color=#35cbfc>2 blue spirit skill</color> and #SHIELD#\n", false);
            Console.WriteLine("Active description is :");
            Console.WriteLine(activeDescr);

            // A single hit effect on interaction_enemy, the target that PassiveTarget marks as
            // used for counter attacks.
            var passiveOld = "hit=interaction_enemy,1,attack,1,35,45,0.0,100,100,0.0,0,10,0.0,0,0.0";
            var passiveDescr = BattleSimulator.ExecuteGetPassiveDescriptionForInterface(passiveOld, 1, "Counter melee attack <color=#ff5400>(0.4x ATK) #MELEE#</color>\n                Skip enemy endurance <color=#fec310>(100%) #SKIPMELEE#</color>\n                Counter attack (100% chance)", false, 0);
            Console.WriteLine("Passive description is :");
            Console.WriteLine(passiveDescr);

            return true;
        }
    }
}
