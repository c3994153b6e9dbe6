/*
 * Code-behind for the fitting report WPF user control. Its constructor does nothing but call
 * InitializeComponent, so the layout comes from the XAML and the data comes from the bindings and
 * DataContext it is given.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingViews.UserControls.ReportControl;
using PRINOZO.Fitting.HearingAid;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    /// <summary>
    /// Interaction logic for FittingReport.xaml
    /// </summary>
    public partial class FittingReport : UserControl
    {
        /// <summary>
        /// Constructor for the new FittingReport
        /// </summary>
        public FittingReport()
        {
            InitializeComponent();
        }
    }
}
