/*
 * Supplies a fast compressor details view and view model to the acoustic analyzer details base
 * class, which reads them through GetContentView and GetContentViewModel. Both are private
 * properties filled by MEF imports, so they stay null until a composition satisfies this instance.
 */
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.Main.Dialogs;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Automation;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Director class for Fast Compressor Details
    /// </summary>
    public class FastCompressorDetailsDirector : AcousticAnalyzerDetailsDirector
    {
        [Import]
        private FastCompressorDetailsView View { get; set; }

        [Import]
        private FastCompressorDetailsViewModel ViewModel { get; set; }

        public FastCompressorDetailsDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            // Gives the hosting dialog a fixed UI automation id, so automation tools can locate
            // this dialog.
            parentDialog.SetValue(AutomationProperties.AutomationIdProperty, "EnvironmentManagerFastCompressorDialog");
        }

        protected override System.Windows.Controls.UserControl GetContentView()
        {
            return View;
        }

        protected override IAcousticAnalyzerDetailsViewModel GetContentViewModel()
        {
            return ViewModel;
        }
    }
}
