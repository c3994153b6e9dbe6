/*
 * Code-behind for the acoustic options user control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    public partial class AcousticOptionsView : UserControl
    {
        public AcousticOptionsView()
        {
            InitializeComponent();
        }
    }
}
