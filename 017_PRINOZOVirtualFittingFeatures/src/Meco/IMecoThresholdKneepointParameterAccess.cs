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
    }
}
