// Stand-in for I2.Loc.LocalizationManager. The code imports the namespace but looks up no term
// through it (the game's own lexicon does its texts), so the class holds no member.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}
