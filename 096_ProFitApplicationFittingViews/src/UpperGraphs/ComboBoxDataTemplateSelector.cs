/*
 * Chooses one of four data templates for a binaural option composite, depending on whether one
 * side or both sides are shown and whether the two sides agree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ProFit.Application.FittingViews.Memories;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    public class ComboBoxDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var binauralComposite = item as BinauralOptionAdjustmentCompositeViewModel;

            // Items that are not such composites, or that have no active adjustment, fall through
            // to the default selection at the end.
            if (binauralComposite?.ActiveAdjustment is not null)
            {
                if (binauralComposite.CurrentSide.IsSingleSide())
                {
                    // Looks for a MemoryEnvironmentViewModel in the data context of the
                    // container's parent. Only when that view model reports OneAndOut does a
                    // single side get the mixed monaural template.
                    var itemContainer = VisualTreeHelper.GetParent(container) as ContentControl;
                    if (itemContainer is not null)
                    {
                        var envViewModel = itemContainer.DataContext as MemoryEnvironmentViewModel;
                        if (envViewModel is not null
                            && envViewModel.CurrentSide is FittingSide.OneAndOut)
                        {
                            return MixedMonauralDataTemplate;
                        }
                    }

                    return MonauralDataTemplate;
                }

                // Both sides share one template only when the adjustment allows binaural display
                // and the two selected choice names are equal. Names A and A give
                // BinauralDataTemplate; A and B give MixedBinauralDataTemplate.
                if (binauralComposite.ActiveAdjustment.ShouldDisplayBinaurally
                    && binauralComposite.LeftAdjustment.SelectedChoice.Name == binauralComposite.RightAdjustment.SelectedChoice.Name)
                {
                    return BinauralDataTemplate;
                }

                return MixedBinauralDataTemplate;
            }

            return base.SelectTemplate(item, container);
        }

        public DataTemplate MonauralDataTemplate { get; set; }

        public DataTemplate MixedMonauralDataTemplate { get; set; }

        public DataTemplate BinauralDataTemplate { get; set; }

        public DataTemplate MixedBinauralDataTemplate { get; set; }
    }
}
