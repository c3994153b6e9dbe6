using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.MVC;
using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Factory object for creating the view and the director in a ProFit object model.
    /// </summary>
    /// <seealso cref="ProFit.Application.MVC.IViewFactory" />
    public class ProFitViewFactory : IViewFactory
    {
        /// <summary>
        /// Creates the communications view.
        /// </summary>
        /// <param name="communicationsController">The communications controller.</param>
        /// <returns></returns>
        public ICommunicationsView CreateCommunicationsView(CommunicationsController communicationsController)
        {
            // The app's BeginInvoke is handed over so the communications view can marshal its work
            // onto the UI thread.
            return new CommunicationsView(communicationsController, AppController.Instance.BeginInvoke);
        }
        /// <summary>
        /// Creates the welcome view.
        /// </summary>
        /// <param name="welcomeController">The welcome controller.</param>
        /// <returns></returns>
        public IWelcomeView CreateWelcomeView(WelcomeController welcomeController)
        {
            return new WelcomeView(welcomeController);
        }

        /// <summary>
        /// Creates the retrieve session view.
        /// </summary>
        /// <param name="retrieveSessionController">The retrieve session controller.</param>
        /// <returns></returns>
        public IRetrieveSessionView CreateRetrieveSessionView(RetrieveSessionController retrieveSessionController)
        {
            return new RetrieveSessionView(retrieveSessionController);
        }
        /// <summary>
        /// Creates the session view.
        /// </summary>
        /// <param name="sessionController">The session controller.</param>
        /// <returns></returns>
        public ISessionView CreateSessionView(SessionControllerBase sessionController)
        {
            return new SessionView(sessionController);
        }

        /// <summary>
        /// Only the two simulate-product views exist. Any other SelectionViewType throws.
        /// </summary>
        public ISelectionView CreateSelectionView(SelectionController selectionController, SelectionViewType viewType)
        {
            switch (viewType)
            {
                case SelectionViewType.SimulateProducts:
                    return new SimulateProductsDirector(selectionController);
                case SelectionViewType.SimulateProductDetails:
                    return new SimulateProductDetailsDirector(selectionController);
                default:
                    throw new Exception("Invalid SelectionViewType");
            }
        }



        public IFittingView CreateFittingView(FittingController fittingController, FittingViewType viewType)
        {
            // Default is checked before IsDialog, so Default never becomes a dialog view. Every
            // remaining type goes to a FittingDirectorView, which falls back to Quick Fit for
            // unknown types.
            if (viewType == FittingViewType.Default)
            {
                return new FittingDefaultView((ProFitFittingController)fittingController);
            }
            else if (viewType.IsDialog())
            {
                return new FittingDialogView((ProFitFittingController)fittingController, viewType);
            }
            return new FittingDirectorView((ProFitFittingController)fittingController, viewType);
        }

        /// <summary>
        /// Creates the counseling tools view.
        /// </summary>
        /// <param name="controller">The counseling tools controller.</param>
        /// <param name="viewType">The counseling tools view type.</param>
        /// <returns></returns>      
        public ICounselingToolsView CreateCounselingToolsView(CounselingToolsController controller, CounselingToolsViewType viewType)
        {
            // Only the hearing loss simulator has a view. Every other type returns null, so
            // callers must handle null.
            if(viewType == CounselingToolsViewType.HearingLossSimulator)
            {
                return new HearingLossSimulatorView(controller, viewType);
            }
            else
            {
                return null;
            }            
        }
    }
}
