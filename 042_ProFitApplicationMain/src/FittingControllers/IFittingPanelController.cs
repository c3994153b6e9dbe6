using ProFit.Application.MVC;

namespace ProFit.Application.Main.FittingControllers
{
    /// <summary>
    /// Implemented by parts that must react whenever the fitting state changes.
    /// </summary>
    public interface IFittingPanelController
    {
        /// <summary>
        /// Applies rules and updates files as needed after a change is sent to the controller.
        /// </summary>
        void Update(FittingModel state, ProFitFittingController mainController);
    }
}
