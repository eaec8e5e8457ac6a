/*
 * Empty base class from which several event payload classes derive.
 */
namespace Questland
{
public class GameEventParam {}
}
