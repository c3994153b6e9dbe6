namespace ProFit.Application.MVC
{
    /// <summary>
    /// The two selection screens: choosing a hearing aid and its details.
    /// </summary>
    public enum SelectionViewType
    {
        HASelect,
        HADetails
    }
}
