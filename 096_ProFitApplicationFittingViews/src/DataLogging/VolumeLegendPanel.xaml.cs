namespace ProFit.Application.FittingViews.DataLogging
{
    using System.Windows.Controls;

    /// <summary>
    /// This class is a simple view to display the indicators used for the user volume/attenuation control
    /// in data logging.
    /// </summary>
    public partial class VolumeLegendPanel : UserControl
    {
        #region Constructors

        /// <summary>
        /// The constructor to initialize the component.
        /// </summary>
        public VolumeLegendPanel()
        {
            // This builds the outer, right and left indicator polygons from XAML.
            this.InitializeComponent();
        }
        #endregion
    }
}
