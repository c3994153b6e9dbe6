namespace ProFit.Application.FittingViews.RealTime
{
    using System.Windows.Controls;

    /// <summary>
    /// Provides logic for the views menu.
    /// </summary>
    public partial class ViewsMenu : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewsMenu"/> class.
        /// </summary>
        public ViewsMenu()
        {
            // Loads the XAML-defined layout; the DataContext is provided from outside.
            this.InitializeComponent();
        }
    }
}
