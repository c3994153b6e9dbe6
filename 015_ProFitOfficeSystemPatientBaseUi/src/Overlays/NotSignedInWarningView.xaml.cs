/*
 * Code-behind for a user control that only loads its XAML content and has no logic of its own.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.Overlays
{
    /// <summary>
    /// Interaction logic for NotSignedInWarningView.xaml
    /// </summary>
    public partial class NotSignedInWarningView : UserControl
    {
        public NotSignedInWarningView()
        {
            InitializeComponent();
        }
    }
}
