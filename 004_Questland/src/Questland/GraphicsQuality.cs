/*
 * Two graphics quality levels, SD and HD, with SD as the zero default.
 */
namespace Questland
{
    public enum GraphicsQuality
    {
        SD, HD
    }
}
