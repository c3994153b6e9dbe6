using System.Windows.Controls;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Interaction logic for IncompatibleMemoriesView.xaml
    /// </summary>
    public partial class IncompatibleMemoriesView : UserControl
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public IncompatibleMemoriesView()
        {
            // Loads the markup, which declares no content of its own.
            InitializeComponent();
        }
    }
}
