/*
 * Code-behind for the patient details form: it puts focus in the first-name box when first shown
 * and warns with a message box when the birth-date picker reports an invalid date.
 */
using System.Windows;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Controls.WPF.Behaviors;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Ui.Options;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    /// <summary>
    /// Interaction logic for PatientDetailsView.xaml
    /// </summary>
    public partial class PatientDetailsView
    {
        public PatientDetailsView()
        {
            InitializeComponent();

            Loaded += PatientDetailsView_Loaded;
        }

        private void PatientDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            FirstNameTextbox?.Focus();
            // Unsubscribing makes the focus happen only on the first load, even if the view is
            // loaded again.
            Loaded -= PatientDetailsView_Loaded;
        }

        private void DobPicker_InvalidDateEntered(object sender, RoutedEventArgs e)
        {
            // The warning is shown with the DataContext's Dialog, so the DataContext must be a
            // PatientViewModelBase.
            SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PatientBaseInvalidDateMessage),
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PatientBaseInvalidDateTitle),
                Shared.Framework.MVVM.MessageBoxButtons.OK,
                CustomMessageBoxIcon.Warning,
                "InvalidDateDialog",
                ((PatientViewModelBase)DataContext).Dialog);
        }
    }
}
