using System.Windows.Controls;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Interaction logic for IncompatibleCircuitsView.xaml
    /// </summary>
    public partial class IncompatibleCircuitsView : UserControl
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public IncompatibleCircuitsView()
        {
            // Loads the markup, which declares no content of its own.
            InitializeComponent();
        }
    }
}
