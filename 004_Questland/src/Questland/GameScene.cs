/*
 * Names the two game scenes, Splash and Main, with Splash as the zero default.
 */
namespace Questland
{
    public enum GameScene
    {
        Splash,
        Main
    }
}
