using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox.Parameters.Views
{
    /// <summary>
    /// Defines the logevent UI for the firmware parameters feature.
    /// </summary>
    public partial class FirmwareParametersSideLogView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareParametersSideLogView"/> class
        /// </summary>
        public FirmwareParametersSideLogView()
        {
            // Loads the XAML-defined content; it must run before any named element is used.
            this.InitializeComponent();
        }
    }
}
