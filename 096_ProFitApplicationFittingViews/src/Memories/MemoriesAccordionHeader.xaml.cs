/*
 * Code-behind for the memories accordion header, a toggle button whose constructor loads its XAML
 * markup.
 */
using System.Windows.Controls.Primitives;

namespace ProFit.Application.FittingViews.Memories
{
    public partial class MemoriesAccordionHeader : ToggleButton
    {
        public MemoriesAccordionHeader()
        {
            InitializeComponent();
        }
    }
}
