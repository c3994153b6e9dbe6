using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation
{
    /// <summary>
    /// User control position data whose value is also written, through a mapping, to parameters of other contexts.
    /// </summary>
    public interface IUserControlPositionDataWithAdditionalParameterMapping : IUserControlPositionData
    {
        event EventHandler<ParameterValueChangedEventArgs> ParameterValueChanged;

        IDictionary<string, IParameterValueProvider<string>> AdditionalParameterValueProvidersByContext { get; }

        IPositionMap<UserControlFunction> AdditionalParametersValuesMapping { get; }
    }
}
