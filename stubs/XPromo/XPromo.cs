// Stand-in for the cross-promotion plugin. The code imports its namespace but shows no
// promotion, so it holds only its main class.
namespace XPromo.Magic
{
    public static class XPromoManager
    {
    }
}
