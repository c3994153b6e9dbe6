/*
 * Code-behind for the slot-based accessories view; the constructor only loads the markup defined
 * in the matching XAML file.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    /// <summary>
    /// Interaction logic for SlotBasedAccessoriesView.xaml
    /// </summary>
    public partial class SlotBasedAccessoriesView : UserControl
    {
        #region Constructors
        public SlotBasedAccessoriesView()
        {
            InitializeComponent();
        }
        #endregion

        private void BinauralComboBox_Loaded()
        {

        }
    }
}
