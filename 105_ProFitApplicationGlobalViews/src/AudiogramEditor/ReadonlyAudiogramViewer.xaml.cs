/*
 * Shows an audiogram read-only. Bytes set on its AudiogramData property are forwarded to a
 * ReadonlyAudiogramViewModel that the control creates itself as its DataContext, and that view
 * model decodes the bytes into its curves.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.Graphing;
using ProFit.OfficeSystem.Interface;
using Zenrovio.AudiogramModule.Data;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Read-only view of an audiogram.
    /// </summary>
    public partial class ReadonlyAudiogramViewer : UserControl
    {
        /// <summary>
        /// The change callback is the only path in this class from this property into the view
        /// model.
        /// </summary>
        public static readonly DependencyProperty AudiogramDataProperty = DependencyProperty.Register(
            "AudiogramData", typeof (ReadonlyAudiogramData), typeof (ReadonlyAudiogramViewer),
            new PropertyMetadata(OnAudiogramDataChanged));

        public ReadonlyAudiogramData AudiogramData
        {
            get { return (ReadonlyAudiogramData) GetValue(AudiogramDataProperty); }
            set { SetValue(AudiogramDataProperty, value); }
        }

        private static void OnAudiogramDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var readonlyAudiogramViewer = d as ReadonlyAudiogramViewer;
            if (readonlyAudiogramViewer != null)
            {
                var viewModel = readonlyAudiogramViewer.DataContext as ReadonlyAudiogramViewModel;
                if (viewModel != null)
                {
                    // Null data, null bytes or an empty array are ignored, so the previous curves
                    // stay on screen. A format other than FormatNucleus makes the view model throw
                    // from inside this property change.
                    if (readonlyAudiogramViewer.AudiogramData != null &&
                        readonlyAudiogramViewer.AudiogramData.AudiogramByteData != null &&
                        readonlyAudiogramViewer.AudiogramData.AudiogramByteData.Length > 0)
                    {
                        viewModel.SetAudiogramData(readonlyAudiogramViewer.AudiogramData.AudiogramByteData,
                            readonlyAudiogramViewer.AudiogramData.AudiogramDataFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the ReadonlyAudiogramViewer class.
        /// </summary>
        public ReadonlyAudiogramViewer()
        {
            InitializeComponent();

            // This is set after InitializeComponent. If DataContext is later replaced by another
            // kind of object, AudiogramData changes no longer reach any view model.
            DataContext = new ReadonlyAudiogramViewModel();
        }
    }
}
