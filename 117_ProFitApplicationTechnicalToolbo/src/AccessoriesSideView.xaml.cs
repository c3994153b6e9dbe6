using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Side view for the accessories module.
    /// </summary>
    public partial class AccessoriesSideView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoriesSideView"/> class.
        /// </summary>
        public AccessoriesSideView()
        {
            // Loads the XAML layout; the bleBisRecordsListBox and bondedDevicesListBox fields stay
            // null until this call returns.
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        /// The lists' selection changes run the view model's selection commands, which refresh the remove commands.
        /// </summary>
        private void BleBisRecordsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as AccessoriesSideViewModel)?.SelectionChangedCommand?.Execute(sender);
        }

        private void BondedDevicesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as AccessoriesSideViewModel)?.BondedDevicesSelectionChangedCommand?.Execute(sender);
        }
    }
}
