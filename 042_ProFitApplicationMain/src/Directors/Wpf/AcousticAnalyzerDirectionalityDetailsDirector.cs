/*
 * Supplies the directionality content for an acoustic analyzer details dialog. The two overrides
 * hand the base director a view and a view model that come from MEF property imports rather than
 * being created here. The constructor tags the parent dialog with a fixed UI Automation id so
 * automation clients can find the dialog by that id.
 */
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;
using System.Windows.Automation;
using System.Windows.Controls;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AcousticAnalyzerDirectionalityDetailsDirector : AcousticAnalyzerDetailsDirector
    {
        public AcousticAnalyzerDirectionalityDetailsDirector(Dialogs.WPFFittingDialog parentDialog) : base(parentDialog)
        {
            parentDialog.SetValue(AutomationProperties.AutomationIdProperty, "EnvironmentManagerDirectionalityDialog");
        }

        protected override UserControl GetContentView()
        {
            return DirectionalityView;
        }

        protected override IAcousticAnalyzerDetailsViewModel GetContentViewModel()
        {
            return DirectionalityViewModel;
        }

        /// <summary>
        /// Filled by MEF composition, so GetContentView returns null until this object has been
        /// composed.
        /// </summary>
        [Import]
        private AcousticAnalyzerDirectionalityDetailsView DirectionalityView { get; set; }

        [Import]
        private AcousticAnalyzerDirectionalityDetailsViewModel DirectionalityViewModel { get; set; }
    }
}
