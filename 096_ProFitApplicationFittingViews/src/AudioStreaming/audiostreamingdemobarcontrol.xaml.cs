namespace ProFit.Application.FittingViews.AudioStreaming
{
    /// <summary>
    /// Interaction logic for AudioStreamingDemoBarControl.xaml
    /// </summary>
    public partial class AudioStreamingDemoBarControl
    {
        /// <summary>
        /// Code-behind only loads the XAML for the demo bar.
        /// </summary>
        public AudioStreamingDemoBarControl()
        {
            InitializeComponent();
        }
    }
}
