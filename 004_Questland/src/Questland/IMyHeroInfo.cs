/*
 * Supplies a HeroInfo through its single method, Me.
 */
namespace Questland
{
    public interface IMyHeroInfo
    {
        HeroInfo Me();
    }
}
