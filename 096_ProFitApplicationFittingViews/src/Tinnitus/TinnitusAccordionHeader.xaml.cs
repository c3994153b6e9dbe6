/*
 * Code-behind for the tinnitus accordion header toggle button; it only loads its XAML.
 */
using System.Windows.Controls.Primitives;

namespace ProFit.Application.FittingViews.Tinnitus
{
    public partial class TinnitusAccordionHeader:ToggleButton
    {
        public TinnitusAccordionHeader()
        {
            InitializeComponent();
        }
    }
}
