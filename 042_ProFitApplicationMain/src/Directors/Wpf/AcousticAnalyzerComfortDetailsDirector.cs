/*
 * Supplies the comfort variant of the acoustic analyzer details dialog. The view and the view
 * model arrive as MEF imports, and the two overrides hand them to the base details director.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using PRINOZO.App.HearingAid;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AcousticAnalyzerComfortDetailsDirector : AcousticAnalyzerDetailsDirector
    {
        /// <summary>
        /// This is set by MEF composition, not by the constructor, so it stays null until the
        /// object has been composed.
        /// </summary>
        [Import]
        private AcousticAnalyzerComfortDetailsView ComfortView { get; set; }

        [Import]
        private AcousticAnalyzerComfortDetailsViewModel ComfortViewModel { get; set; }


        public AcousticAnalyzerComfortDetailsDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            // A way to identify view in process dump (for GCP Multi-monitor Detection)
            parentDialog.SetValue(AutomationProperties.AutomationIdProperty, "EnvironmentManagerComfortDialog");
        }
       
        protected override UserControl GetContentView()
        {
            return ComfortView;
        }

        protected override IAcousticAnalyzerDetailsViewModel GetContentViewModel()
        {
            return ComfortViewModel;
        }

    }
}
