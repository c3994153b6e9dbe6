namespace ProFit.Application.MVC
{
    /// <summary>
    /// Only one welcome view type exists, with the value 0.
    /// </summary>
    public enum WelcomeViewType
    {
        Standard = 0
    }
}
