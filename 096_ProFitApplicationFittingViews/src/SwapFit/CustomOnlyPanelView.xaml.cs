/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to build the
 * elements declared in its XAML; the class holds no state and adds no handlers, properties or
 * other members.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using ProFit.Framework.Undo;
using System.Windows.Media.Animation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;


using PRINOZO.Fitting.Services;

using ProFit.Application.FittingViews.TableView;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit {
    /// <summary>
    /// Interaction logic for CustomOnlyPanelView.xaml
    /// </summary>
    public partial class CustomOnlyPanelView : UserControl {
        public CustomOnlyPanelView() {
            InitializeComponent();
        }
    }
}
