namespace ProFit.Application.FittingViews.Memories
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MemorySelectorTabControl.xaml.
    /// </summary>
    public partial class MemorySelectorTabControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemorySelectorTabControl" /> class.
        /// </summary>
        public MemorySelectorTabControl()
        {
            // The XAML markup has to be loaded before any of its named elements are touched, so
            // nothing may go ahead of this call.
            this.InitializeComponent();
        }
    }
}
