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
    }
}
