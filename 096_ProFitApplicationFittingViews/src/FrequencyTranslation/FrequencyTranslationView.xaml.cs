/*
 * WPF user control whose constructor only builds its visual tree from the paired XAML markup.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
    public partial class FrequencyTranslationView : UserControl
    {
        public FrequencyTranslationView()
        {
            this.InitializeComponent();
        }
    }
}
