using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// The modeling data tab's view; its DataContext is the toolbox's ModelingDataViewModel.
    /// </summary>
    public partial class ModelingDataView : UserControl
    {
        public ModelingDataView()
        {
            InitializeComponent();
        }
    }
}
