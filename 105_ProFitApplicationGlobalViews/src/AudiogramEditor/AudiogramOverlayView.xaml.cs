using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// The message shown over the audiogram editor (written from the editor's use of it); its data
    /// context is an AudiogramOverlayViewModel.
    /// </summary>
    public partial class AudiogramOverlayView : UserControl
    {
        public AudiogramOverlayView()
        {
            InitializeComponent();
        }
    }
}
