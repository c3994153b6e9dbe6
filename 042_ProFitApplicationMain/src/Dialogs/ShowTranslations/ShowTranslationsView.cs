/*
 * Code-behind for the translations view; it only loads the components defined in markup.
 */
using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.ShowTranslations
{
    public partial class ShowTranslationsView : UserControl
    {
        public ShowTranslationsView()
        {
            InitializeComponent();
        }
    }
}
