namespace Questland
{
    /// <summary>
    /// What a panel does with the top or bottom menu when it is shown: leave it as it is, show it
    /// (once a hero exists) or hide it.
    /// </summary>
    public enum GUIVisibility
    {
        Unchanged = 0,
        Show,
        Hide
    }
}
