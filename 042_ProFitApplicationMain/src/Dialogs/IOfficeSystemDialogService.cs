using ProFit.Framework.Components;
using OfficeSystem = ProFit.OfficeSystem.OfficeSystem;

namespace ProFit.Application.Main.Dialogs
{
    /// <summary>
    /// Office system dialogs that need a user decision.
    /// </summary>
    public interface IOfficeSystemDialogService
    {
        /// <summary>
        /// Displays an offline mode dialog with the given selection options and waits for
        /// the user to make a choice. Returns the selected Patient.
        /// </summary>
        OfficeSystem.OfficeSystem.OfflinePatient PromptForOfflinePatient(IReadOnlyPair<OfficeSystem.OfficeSystem.OfflinePatient> potentialOfflinePatients);
    }
}
