/*
 * Bundles what the apply-settings dialog binds to. It wraps the given office system session in a
 * new fitting-session view model and passes the communications view model through unchanged.
 */
using ProFit.Application.GlobalViews.Toast;
using ProFit.OfficeSystem;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public class ApplySettingsViewModel
    {
        public ApplySettingsViewModel(IOfficeSystemFittingSession session, CommunicationsViewModel commViewModel)
        {
            OfficeSystemFittingViewModel = new FittingSessionViewModel(session);
            CommunicationsViewModel = commViewModel;
        }

        public FittingSessionViewModel OfficeSystemFittingViewModel { get; }

        public CommunicationsViewModel CommunicationsViewModel { get; }
    }
}
