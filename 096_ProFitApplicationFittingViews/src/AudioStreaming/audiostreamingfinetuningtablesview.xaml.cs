/*
 * Code-behind for the streaming fine-tuning tables view. It only loads the XAML layout through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using ProFit.Application.FittingViews.FineTuning;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    /// <summary>
    /// Interaction logic for AudioStreamingFineTuningTablesView.xaml
    /// </summary>
    public partial class AudioStreamingFineTuningTablesView
    {
        public AudioStreamingFineTuningTablesView()
        {
            InitializeComponent();
        }
    }
}
