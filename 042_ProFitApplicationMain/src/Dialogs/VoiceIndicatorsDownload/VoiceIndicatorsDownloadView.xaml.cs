namespace ProFit.Application.Main.Dialogs.VoiceIndicatorsDownload
{
    using System.Windows;
    using System.Windows.Controls;
    using ProFit.Framework.Components;
    using Zenrovio.Shared.Framework.MVVM;

    /// <summary>
    /// Confirmation wizard for downloaded Indicator Languages
    /// </summary>
    public partial class VoiceIndicatorsDownloadView : UserControl
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="VoiceIndicatorsDownloadView"/> class.
        /// </summary>
        public VoiceIndicatorsDownloadView()
        {
            // Loads the XAML-defined layout; the view carries no logic, its behaviour comes from
            // the view model bound as its data context.
            this.InitializeComponent();
        }
    }
}
