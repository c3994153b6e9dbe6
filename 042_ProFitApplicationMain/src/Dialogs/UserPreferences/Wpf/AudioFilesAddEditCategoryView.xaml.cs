namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AudioFilesAddEditCategoryView.xaml
    /// </summary>
    public partial class AudioFilesAddEditCategoryView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioFilesAddEditCategoryView" /> class.
        /// </summary>
        public AudioFilesAddEditCategoryView()
        {
            // Loads the XAML-defined layout; all behaviour is in the bound view model.
            this.InitializeComponent();
        }        
    }
}
