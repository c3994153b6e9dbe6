/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.Main.MediaPlayer
{
    /// <summary>
    /// Interaction logic for RecordingAddedView.xaml
    /// </summary>
    public partial class RecordingAddedView : UserControl
    {
        #region Constructor

        public RecordingAddedView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
