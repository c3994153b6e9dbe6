/*
 * Builds each kind of view from the controller that will drive it. The selection, fitting and
 * counseling-tools methods also take a view type, while the welcome, retrieve-session,
 * communications and session methods take only their controller.
 */
namespace ProFit.Application.MVC
{
    public interface IViewFactory
    {
        IWelcomeView CreateWelcomeView(WelcomeController welcomeController);

        IRetrieveSessionView CreateRetrieveSessionView(RetrieveSessionController retrieveSessionController);
        
        ISelectionView CreateSelectionView(SelectionController selectionController, SelectionViewType viewType);

        IFittingView CreateFittingView(FittingController fittingController, FittingViewType viewType);

        ICommunicationsView CreateCommunicationsView(CommunicationsController communicationsController);
        
        ISessionView CreateSessionView(SessionControllerBase sessionController);

        ICounselingToolsView CreateCounselingToolsView(CounselingToolsController counselingToolsController, CounselingToolsViewType viewType);
    }
}
