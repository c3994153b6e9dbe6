namespace ProFit.Application.MVC
{
    /// <summary>
    /// Counseling tools view bound to CounselingToolsModel and CounselingToolsController.
    /// </summary>
    public interface ICounselingToolsView : IView<CounselingToolsModel, CounselingToolsController, CounselingToolsViewType>
    {
    }
}
