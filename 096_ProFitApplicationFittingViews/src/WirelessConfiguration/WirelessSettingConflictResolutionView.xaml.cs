/*
 * Code-behind for the wireless setting conflict resolution view; the constructor only calls
 * InitializeComponent, which loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    /// <summary>
    /// Interaction logic for WirelessSettingConflictResolutionView.xaml
    /// </summary>
    public partial class WirelessSettingConflictResolutionView : UserControl
    {
        #region Public Constructors
        public WirelessSettingConflictResolutionView()
        {
            InitializeComponent();
        }
        #endregion // Public Constructors
    }
}
