namespace ProFit.Application.MVC
{
    /// <summary>
    /// Only one retrieve-session view type exists.
    /// </summary>
    public enum RetrieveSessionViewType
    {
        Standard,
    }
}
