namespace ProFit.Application.MVC
{
    /// <summary>
    /// Retrieve-session view bound to SessionModel and RetrieveSessionController (written from its callers: the view factory and RetrieveSessionController).
    /// </summary>
    public interface IRetrieveSessionView : IView<SessionModel, RetrieveSessionController, RetrieveSessionViewType>
    {
    }
}
