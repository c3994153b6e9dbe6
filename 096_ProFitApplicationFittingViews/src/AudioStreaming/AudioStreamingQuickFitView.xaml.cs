/*
 * Code-behind for the audio streaming quick-fit view, whose constructor only loads the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    /// <summary>
    /// Interaction logic for AudioStreamingQuickFitView.xaml
    /// </summary>
    public partial class AudioStreamingQuickFitView : UserControl
    {
        public AudioStreamingQuickFitView()
        {
            InitializeComponent();
        }
    }
}
