/*
 * Shows a modal chooser for offline patients and returns the one picked. A WPFDialog hosts an
 * OfflinePatientDetailsView bound to a view model holding the candidates; the view model's close
 * command closes the dialog, and once ShowDialog returns, its Result and OfflinePatient are read.
 */
using System.Linq;
using Shared.Framework.MVVM;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFitStringEnums;

namespace ProFit.Application.Main.Dialogs;

public class OfficeSystemDialogService : IOfficeSystemDialogService
{
    public OfficeSystem.OfficeSystem.OfflinePatient PromptForOfflinePatient(IReadOnlyPair<OfficeSystem.OfficeSystem.OfflinePatient> potentialOfflinePatients)
    {
        // A null or empty candidate list gets the "no offline patients" title; any other list gets
        // the "multiple patients" title.
        var dialog = new WPFDialog
        {
            Title = potentialOfflinePatients == null || !potentialOfflinePatients.Any() ? UITranslator.GetString(ProFitStringInt.NoOfflinePatientsForSearchParameters) : UITranslator.GetString(ProFitStringInt.MultipleOfflinePatientsForSearchParameters),
            ShowSystemMenu = false,   // We don't want Move, Minimize, etc.
        };

        var patientChooserDialog = new OfflinePatientDetailsView();
        var patientChooserViewModel = new OfflinePatientDetailsViewModel(potentialOfflinePatients);
        patientChooserViewModel.CloseCommandExecuted += (s, e) => dialog.PerformClose();
        patientChooserDialog.DataContext = patientChooserViewModel;
        dialog.Content = patientChooserDialog;
        dialog.ShowDialog();

        // A cancel is reported by throwing CancelException, not by a return value, so callers must
        // catch it.
        if (patientChooserViewModel.Result == DialogResult.Cancel)
        {
            throw new CancelException();
        }

        return patientChooserViewModel.OfflinePatient;
    }
}
