namespace ProFit.Application.MVC
{
    /// <summary>
    /// Only one retrieve-session view type exists.
    /// </summary>
    public enum RetrieveSessionViewType
    {
        Standard,

        // 042 Commands/Directors: names the commands and directors use (the one retrieve-session view)
        Default = Standard,
        RetrieveSession = Standard,
    }
}
