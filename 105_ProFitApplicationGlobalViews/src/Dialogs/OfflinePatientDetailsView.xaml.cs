/*
 * Code-behind for the offline patient details form: it puts focus in the first-name box once the
 * view loads and shows a warning when the birth date picker reports an invalid date.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;

using ProFitStringEnums;

using Shared.Framework.MVVM;

using Zenrovio.Shared.Controls.WPF.Behaviors;


namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for OfflinePatientDetailsView.xaml
    /// </summary>
    public partial class OfflinePatientDetailsView : UserControl
    {
        public OfflinePatientDetailsView()
        {
            this.InitializeComponent();
            this.Loaded += this.View_Loaded;
        }

        /// <summary>
        /// Unsubscribes after the first run, since Loaded can fire again when the control re-enters
        /// the visual tree, and focus should be set only once.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            FirstNameTextbox?.Focus();
            this.Loaded -= this.View_Loaded;
        }

        private void BirthDatePicker_InvalidDateEntered(object sender, RoutedEventArgs e)
        {
            // The earliest allowed date is formatted with the current culture's short date pattern
            // and inserted into the translated warning text.
            var minDateStr = BirthDatePickerBehavior.MinDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
            SimpleCustomWpfMessageBox.Show(UITranslator.GetFormattedString(ProFitStringKeys.BirthDateWarning, minDateStr), UITranslator.GetString(ProFitStringKeys.BirthDateWarningTitle), MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning, "birthDateWarningMessage");
        }
    }
}
