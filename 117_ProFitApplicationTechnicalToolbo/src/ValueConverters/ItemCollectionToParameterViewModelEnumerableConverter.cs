/*
 * Fixes the element type of the generic item-collection-to-enumerable converter to
 * ParameterViewModel.
 */
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;

namespace ProFit.Application.TechnicalToolbox.ValueConverters
{
    public class ItemCollectionToParameterViewModelEnumerableConverter : ItemCollectionToEnumerableConverter<ParameterViewModel>
    {
    }
}
