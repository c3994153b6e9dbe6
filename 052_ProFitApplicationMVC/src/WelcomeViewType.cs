namespace ProFit.Application.MVC
{
    /// <summary>
    /// Only one welcome view type exists, with the value 0.
    /// </summary>
    public enum WelcomeViewType
    {
        Standard = 0,

        // 042 Commands/Directors: names the commands and directors use (the one welcome view)
        WelcomeView = Standard,
    }
}
