/*
 * Code-behind for the ProHear import progress view; it loads the XAML and opens any hyperlink from
 * that markup through the operating system's shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using ProFit.OfficeSystem.PatientBase.Data.ProHearImport;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFitPatientBaseStringKeys = ProFitStringEnums.ProFitPatientBaseStringKeys;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for ProHearImportProgressView.xaml
    /// </summary>
    public partial class ProHearImportProgressView : UserControl
    {
        public ProHearImportProgressView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Only a non-null URI with a non-empty absolute form is opened; UseShellExecute lets
            // the shell choose the program registered for the link.
            if (e.Uri != null && !(string.IsNullOrEmpty(e.Uri.AbsoluteUri)))
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // The event is marked handled even when nothing was opened, so the routed navigation
            // request goes no further.
            e.Handled = true;
        }
    }
}
