namespace ProFit.Application.MVC.Controllers
{
    /// <summary>
    /// Tells whether the user asked for Save or Save As, or the save happened implicitly.
    /// </summary>
    public enum SessionSaveReason
    {
        ExplicitSave,
        ExplicitSaveAs,
        Implicit
    }
}
