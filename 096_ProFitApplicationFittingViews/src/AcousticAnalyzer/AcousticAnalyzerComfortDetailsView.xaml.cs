/*
 * Code-behind for a user control that MEF exports as a new instance per import; its constructor
 * only loads the XAML-defined layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AcousticAnalyzerComfortDetailsView : UserControl
    {
        public AcousticAnalyzerComfortDetailsView()
        {
            InitializeComponent();
        }
    }
}
