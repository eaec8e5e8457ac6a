// Stand-in for the Translucent Image blur plugin. The code imports its namespace but uses none
// of its members (blurring draws nothing here anyway), so it holds only its source class.
namespace LeTai.Asset.TranslucentImage
{
    public class TranslucentImageSource
    {
    }
}
