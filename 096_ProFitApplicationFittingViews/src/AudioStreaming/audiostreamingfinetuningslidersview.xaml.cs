/*
 * Code-behind for the streaming fine-tuning sliders view. It only loads the XAML layout through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using ProFit.Application.FittingViews.FineTuning;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    /// <summary>
    /// Interaction logic for AudioStreamingFineTuningSlidersView.xaml
    /// </summary>
    public partial class AudioStreamingFineTuningSlidersView
    {
        public AudioStreamingFineTuningSlidersView()
        {
            InitializeComponent();
        }
    }
}
