namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Error is 0, so an unset icon is Error; pass None explicitly when no icon is wanted.
    /// </summary>
    public enum MessageIcon
    {
        Error,
        Warning,
        Exclamation,
        None,

        // 042: the icon the main application's message provider maps
        Information,
    }
}
