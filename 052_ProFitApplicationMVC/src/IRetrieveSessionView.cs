namespace ProFit.Application.MVC
{
    /// <summary>
    /// Retrieve-session view bound to SessionModel and RetrieveSessionController.
    /// </summary>
    public interface IRetrieveSessionView : IView<SessionModel, RetrieveSessionController, RetrieveSessionViewType>
    {
    }
}
