/*
 * Opens a modal dialog showing the current audiogram; the button is enabled only under the
 * NeedsAudiogram category. Execute tracks the click, builds the view and its dialog, then creates
 * a view model from the communications view's model. The view's graph controls are handed to the
 * model before the model becomes the view's data context. The model lives in a using block, so it
 * is disposed once the modal dialog closes.
 */
using ProFit.Application.Main.Commands;
using ProFitStringEnums;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.OfficeSystem;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using System.Windows;
using ProFit.Application.GlobalViews.Dialogs;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Commands
{
    internal class OpenAudiogramCommand : ButtonCommandBase
    {
        public OpenAudiogramCommand()
            : base(UIActionCategory.NeedsAudiogram)
        { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ViewAudiogram);

        /// <summary>
        /// The tooltip text depends on whether the office system supports switching clients.
        /// </summary>
        public override string ToolTip => OfficeSystemRoot.Instance.SupportsSwitchingClients ? UITranslator.GetString(ProFitStringKeys.ViewAudiogram_EnabledTooltip) : UITranslator.GetString(ProFitStringKeys.ViewAudiogram_DisabledClosedTooltip);

        public override void Execute(object parameter)
        {
            TrackData.ToolbarItemClicked("View Audiogram");

            var audiogramView = new ViewAudiogramView();
            var dialog = WPFDialog.CreateDialog(UITranslator.GetString(ProFitStringKeys.ViewAudiogramTitle), false, audiogramView, "ViewAudiogramDialog");
            // The communications controller's current view must be a CommunicationsView. The "as"
            // cast yields null for any other view, and reading CommunicationsViewModel from it
            // would then throw.
            using (var model = new ViewAudiogramViewModel(
                (AppController.Instance.CommunicationsController.CurrentView as CommunicationsView).CommunicationsViewModel,
                dialog))
            {
                // The graph controls are assigned before DataContext is set, so the model already
                // holds them when bindings attach.
                model.RightGraph = audiogramView.RightGraphControl;
                model.LeftGraph = audiogramView.LeftGraphControl;
                audiogramView.DataContext = model;
                // ShowDialog blocks until the dialog closes, and only then does the using block
                // dispose the model.
                dialog.ShowDialog();
            }
        }
    }
}
