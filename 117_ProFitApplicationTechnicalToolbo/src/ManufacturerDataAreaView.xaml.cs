/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for ManufacturerDataAreaView.xaml
    /// </summary>
    public partial class ManufacturerDataAreaView : UserControl
    {
        public ManufacturerDataAreaView()
        {
            InitializeComponent();
        }
    }
}
