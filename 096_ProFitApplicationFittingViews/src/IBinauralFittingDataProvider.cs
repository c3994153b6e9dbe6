/*
 * Extends event transaction management with an event for binaural fitting data changes. It also
 * adds an auto-center calculation, generic over a model spectrum type, that takes four curve
 * visibility flags and a delegate supplying the model input.
 */
using System;
using PRINOZO.Common.EAModel;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews
{
    public interface IBinauralFittingDataProvider : IEventTransactionManager
    {
        event EventHandler<BinauralFittingDataChangedEventArgs> BinauralFittingDataChanged;

        IAutoCenterResult CalculateAutoCenterStrategy<T>(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible, Func<MecoModelInputSource> getModelInput) where T : IModelSpectrums;
    }
}
