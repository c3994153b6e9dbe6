using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// Judges, per preset, whether the modeled gain comes close to the maximum stable gain, and sets the gain margin
    /// impacted settings (mid frequency management, fast compressor channel mask) from it.
    /// </summary>
    public interface IPotentialFeedbackService : IStatelessVirtualFittingService
    {
        bool DoesFeedbackPotentialExistForPreset(int presetIndex);

        bool ShouldEnableMidFrequencyManagementForPreset(int presetIndex);

        void CalculateGainMarginImpactedSettingsForPreset(int presetIndex, bool calculateMidFrequencyManagement = true, bool calculateFastCompressorChannelMask = true);

        void CalculateGainMarginImpactedSettingsForAllFittingPresets();

        int MoveChannelsBelowMaxStableGain(int presetIndex);

        Spectrum GetHighestFeedbackPotentialSpectrum(int presetIndex);

        Spectrum GetFeedbackPotentialSpectrumForMode(MaxStableGainDirectionality maxStableGainDirectionality, int presetIndex);

        Spectrum GetFeedbackPotentialSpectrumForType(MaxStableGainType msgType, int presetIndex);

        MaxStableGainType GetMaxStableGainTypeWithHighestFeedbackPotential(int presetIndex);
    }
}
