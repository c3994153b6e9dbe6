/*
 * Code-behind for the audiogram report control; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.AudiogramReport
{
    /// <summary>
    /// Interaction logic for AudiogramReportView.xaml
    /// </summary>
    public partial class AudiogramReportView : UserControl
    {
        public AudiogramReportView()
        {
            InitializeComponent();
        }
    }
}
