namespace ProFit.Application.MVC
{
    /// <summary>
    /// Counseling tools view bound to CounselingToolsModel and CounselingToolsController (written from its callers: the view factory and CounselingToolsController).
    /// </summary>
    public interface ICounselingToolsView : IView<CounselingToolsModel, CounselingToolsController, CounselingToolsViewType>
    {
    }
}
