/*
 * Declares a callback that receives the modeling data view model just selected.
 */
namespace ProFit.Application.FittingViews.FineTuning
{
    public delegate void ModelingDataViewModelSelectionRule(ModelingDataViewModel selectedValue);
}
