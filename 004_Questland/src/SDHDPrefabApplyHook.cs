
/// <summary>
/// Static holder for a global warning-suppression flag, false by default.
/// </summary>
public static class SDHDPrefabApplyHook
{
  public static bool SuppressWarning { get; set; }
}
