namespace ProFit.Application.MVC.Controllers
{
    /// <summary>
    /// Tells whether the user asked for Save or Save As, or the save happened implicitly.
    /// </summary>
    public enum SessionSaveReason
    {
        ExplicitSave,
        ExplicitSaveAs,
        Implicit,

        // members the application main part (042) uses
        Save = 3,
        SaveAs = 4,
        AutoSaveOnly = 5
    }
}
