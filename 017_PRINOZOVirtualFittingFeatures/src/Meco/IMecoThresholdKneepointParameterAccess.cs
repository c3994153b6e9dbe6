using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// The threshold kneepoint parameters of the three compression segments of a preset.
    /// </summary>
    public interface IMecoThresholdKneepointParameterAccess
    {
        IParameterValueProviderCollection<IAcousticValuePair<double>> ThresholdKneepoint1ParameterValueCollection { get; }

        IParameterValueProviderCollection<IAcousticValuePair<double>> ThresholdKneepoint2ParameterValueCollection { get; }

        IParameterValueProviderCollection<IAcousticValuePair<double>> ThresholdKneepoint3ParameterValueCollection { get; }

        /// <summary>Sets the digital values of the first (soft) threshold kneepoints, one per firmware channel.</summary>
        void UpdateTK1ParameterValueCollection(IReadOnlyList<double> thresholdValues);

        void UpdateTK2ParameterValueCollection(IReadOnlyList<double> thresholdValues);

        void UpdateTK3ParameterValueCollection(IReadOnlyList<double> thresholdValues);
    }
}
