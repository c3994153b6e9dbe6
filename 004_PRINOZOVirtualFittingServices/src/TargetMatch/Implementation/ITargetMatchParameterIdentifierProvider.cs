using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// The gain parameters at the three threshold kneepoints (soft, moderate, loud) of a preset.
    /// </summary>
    public interface ITargetMatchParameterIdentifierProvider
    {
        ParameterIdentifier GetGainAtThresholdKneepoint1Parameter(int presetIndex);

        ParameterIdentifier GetGainAtThresholdKneepoint2Parameter(int presetIndex);

        ParameterIdentifier GetGainAtThresholdKneepoint3Parameter(int presetIndex);
    }
}
