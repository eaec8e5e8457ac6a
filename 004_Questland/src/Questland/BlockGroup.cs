namespace Questland
{
    /// <summary>
    /// Why input is blocked. Each group is counted on its own, so every part that blocks input
    /// releases only its own block.
    /// </summary>
    public enum BlockGroup
    {
        Loading = 0,
        Request,
        Transaction,
        Download,
        ScreensTransition,
        Console
    }
}
