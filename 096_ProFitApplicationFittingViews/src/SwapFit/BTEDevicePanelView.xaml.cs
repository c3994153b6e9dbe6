/*
 * Code-behind for a WPF user control whose constructor only loads the layout declared in its XAML.
 * The class itself keeps no state and defines no handlers, properties or other members.
 */
using System.Windows;
using System.Windows.Controls;

using ProFit.Framework.Undo;
using System.Windows.Media.Animation;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

using PRINOZO.Fitting.Services;

using ProFit.Application.FittingViews.TableView;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Application.FittingViews.SwapFit {
    /// <summary>
    /// Interaction logic for BTEDevicePanelView.xaml
    /// </summary>
    public partial class BTEDevicePanelView : UserControl {
        public BTEDevicePanelView() {
            InitializeComponent();
        }
    }
}
