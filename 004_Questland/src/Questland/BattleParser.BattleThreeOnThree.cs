/*
 * Declares a battle parser that adds nothing to BattleParser's behaviour.
 */
namespace Questland
{
    public class BattleThreeOnThreeParser : BattleParser
    {
    }
}
