/*
 * Code-behind for the audio streaming status control; the constructor only loads its XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    /// <summary>
    /// Interaction logic for AudioStreamingStatusControl.xaml
    /// </summary>
    public partial class AudioStreamingStatusControl : UserControl
    {
        public AudioStreamingStatusControl()
        {
            InitializeComponent();
        }
    }
}
