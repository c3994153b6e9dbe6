/*
 * Code-behind for the tinnitus accordion content control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Tinnitus
{
    public partial class TinnitusAccordionContent : UserControl
    {
        public TinnitusAccordionContent()
        {
            InitializeComponent();
        }
    }
}
