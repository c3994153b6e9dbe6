/*
 * Code-behind for the memories accordion content control; its constructor only loads the
 * XAML-defined component tree.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Memories
{
    /// <summary>
    /// Interaction logic for MemoriesAccordionContent.xaml
    /// </summary>
    public partial class MemoriesAccordionContent : UserControl
    {
        public MemoriesAccordionContent()
        {
            InitializeComponent();
        }
    }
}
