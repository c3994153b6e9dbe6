namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    using System.Windows;
    using System.Windows.Controls;
    using Zenrovio.Shared.Framework.MVVM;

    /// <summary>
    /// Interaction logic for AudioFilesAddEditAudioFileView.xaml
    /// </summary>
    public partial class AudioFilesAddEditAudioFileView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioFilesAddEditAudioFileView" /> class.
        /// </summary>
        public AudioFilesAddEditAudioFileView()
        {
            // Loads the XAML-defined layout; all behaviour is in the bound view model.
            this.InitializeComponent();
        }
    }
}
