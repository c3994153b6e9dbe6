/*
 * Builds a short text label for a controller's current view type from the last two dot-separated
 * parts of the view type's type name and its string value. Known controller types are tested in
 * order, and any other controller yields an empty string.
 */
using System;
using System.Globalization;

namespace ProFit.Application.MVC
{
    public static class ControllerExtensions
    {
        public static string GetViewTypeString(this Controller controller)
        {
            String viewTypeString = string.Empty;
            // The is checks run top to bottom and the first match wins, so a controller deriving
            // from more than one of these types gets the label of the earliest one listed.
            if (controller is SelectProductsSessionController)
            {
                var selectProductsController = controller as SelectProductsSessionController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", selectProductsController.CurrentView.ViewType.GetType(), selectProductsController.CurrentView.ViewType.ToString());
            }
            else if (controller is FittingController)
            {
                var fittingController = controller as FittingController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", fittingController.CurrentView.ViewType.GetType(), fittingController.CurrentView.ViewType.ToString());
            }
            else if (controller is SelectionController)
            {
                var selectionController = controller as SelectionController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", selectionController.CurrentView.ViewType.GetType(), selectionController.CurrentView.ViewType.ToString());
            }
            else if (controller is LiveFittingSessionController)
            {
                var liveFittingController = controller as LiveFittingSessionController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", liveFittingController.CurrentView.ViewType.GetType(), liveFittingController.CurrentView.ViewType.ToString());
            }
            else if (controller is CommunicationsController)
            {
                // Reading CurrentView here creates the communications view if the controller has
                // none yet.
                var communicationsController = controller as CommunicationsController; 
                // CurrentView is typed as ICommunicationsView, so it is cast to the generic view
                // interface to reach ViewType; a view that does not implement that interface
                // throws InvalidCastException.
                var communicationsView = (IView<CommunicationsModel, CommunicationsController, CommunicationsViewType>)communicationsController.CurrentView;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", communicationsView.ViewType.GetType(), communicationsView.ViewType.ToString());
            }
            else if (controller is WelcomeController)
            {
                var welcomeController = controller as WelcomeController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", welcomeController.CurrentView.ViewType.GetType(), welcomeController.CurrentView.ViewType.ToString());
            }
            else if (controller is CounselingToolsController)
            {
                var counselingToolsController = controller as CounselingToolsController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", counselingToolsController.CurrentView.ViewType.GetType(), counselingToolsController.CurrentView.ViewType.ToString());
            }
            else if (controller is RetrieveSessionController)
            {
                var retrieveSessionController = controller as RetrieveSessionController;
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", retrieveSessionController.CurrentView.ViewType.GetType(), retrieveSessionController.CurrentView.ViewType.ToString());
            }

            // Skipped for unmatched controllers, which keep the empty string.
            if (!string.IsNullOrEmpty(viewTypeString))
            {
                string[] viewPathTokens = viewTypeString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // For example, a view type whose type is A.B.C with value D gives "A.B.C.D", which
                // splits into four tokens, and the last two give "C.D".
                viewTypeString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", viewPathTokens[viewPathTokens.Length - 2], viewPathTokens[viewPathTokens.Length - 1]);
            }

            return viewTypeString;
        }
    }
}
