using System.Windows.Controls;

namespace ProFit.Application.FittingViews.SwapFit
{
    /// <summary>
    /// Interaction logic for TransferView.xaml
    /// </summary>
    public partial class TransferView : UserControl
    {
        /// <summary>
        /// Code-behind holding only the generated initialisation.
        /// </summary>
        public TransferView()
        {
            InitializeComponent();
        }
    }
}
