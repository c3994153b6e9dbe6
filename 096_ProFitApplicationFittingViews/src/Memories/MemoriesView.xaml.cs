/*
 * Code-behind for the memories view; it only forwards accordion size changes to the view model,
 * which derives the content panel's height from them.
 */
using System.Windows;
using System.Windows.Controls;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Memories
{
    public partial class MemoriesView
    {
        public MemoriesView()
        {
            InitializeComponent();
        }

        private void memoriesAccordion_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The pattern match skips the call while DataContext is unset or holds another type.
            if (DataContext is MemoriesViewModel viewModel)
            {
                viewModel.OnAccordionSizeChanged(e.NewSize);
            }
        }
    }
}
