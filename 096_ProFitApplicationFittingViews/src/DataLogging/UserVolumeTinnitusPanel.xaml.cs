namespace ProFit.Application.FittingViews.DataLogging
{
    using System.Windows.Controls;

    /// <summary>
    /// This user control is a composite of all the views that feed into it that show up on
    /// each data log measurement view.
    /// </summary>
    public partial class UserVolumeTinnitusPanel : UserControl
    {
        #region Constructors

        public UserVolumeTinnitusPanel()
        {
            // This loads the XAML-defined grid of volume and stimulus panels for the right and
            // left ears.
            this.InitializeComponent();
        }
        #endregion
    }
}
