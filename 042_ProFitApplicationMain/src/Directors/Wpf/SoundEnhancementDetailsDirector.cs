/*
 * Supplies the sound enhancement details content for an acoustic analyzer details dialog. The view
 * and view model are MEF imports, returned by the GetContentView and GetContentViewModel
 * overrides. The constructor gives the dialog a fixed UI Automation id.
 */
using System.ComponentModel.Composition;
using System.Windows.Automation;
using System.Windows.Controls;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.Main.Dialogs;
using Shared.Framework.MVVM;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class SoundEnhancementDetailsDirector : AcousticAnalyzerDetailsDirector
    {
        /// <summary>
        /// Set by MEF through [Import]; both properties stay null until this object has been
        /// composed.
        /// </summary>
        [Import]
        private SoundEnhancementDetailsView SoundManagerView { get; set; }

        [Import]
        private SoundEnhancementDetailsViewModel SoundEnhancementViewModel { get; set; }

        public SoundEnhancementDetailsDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            // Sets the dialog's AutomationId to a fixed string so UI Automation clients can locate
            // it.
            parentDialog.SetValue(AutomationProperties.AutomationIdProperty, "EnvironmentManagerNoiseReductionDialog");
        }

        protected override UserControl GetContentView()
        {
            return SoundManagerView;
        }

        protected override IAcousticAnalyzerDetailsViewModel GetContentViewModel()
        {
            return SoundEnhancementViewModel;
        }
    }
}
