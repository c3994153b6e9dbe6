/*
 * Registers a set of firmware parameters for a mobile catch-all feature, but only when the
 * firmware configuration version is at or above a fixed threshold. The constructor stores the
 * version and passes the parameter value provider factory to the base class. Nothing is registered
 * until the framework calls OnDependenciesResolved. That method adds a parameter list shared with
 * the Faraday variant, then more names, most of them once for each argument 0 through 5.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    /// <summary>
    /// Implements IDependencyResolutionListener so that the parameters are added in the resolution
    /// callback rather than in the constructor.
    /// </summary>
    public class MobileCatchAllFeatureForRomeHopperDevices : MobileCatchAllFeatureBase, IDependencyResolutionListener
    {
        /// <summary>
        /// Set once in the constructor and read only by the version check in
        /// OnDependenciesResolved.
        /// </summary>
        private readonly FirmwareConfigurationVersion _currentFirmwareConfigurationVersion;

        public MobileCatchAllFeatureForRomeHopperDevices(IParameterValueProviderFactory parameterValueProviderFactory, FirmwareConfigurationVersion firmwareConfigurationVersion) : base(parameterValueProviderFactory)
        {
            _currentFirmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// Does nothing below the threshold version, so the feature then holds whatever the base
        /// class holds and nothing from this class.
        /// </summary>
        public void OnDependenciesResolved()
        {

            // Because the test is >=, version 11.0.2.6.0 itself passes.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 2, 6, 0))
            {
                // Comes from the static list on MobileCatchAllFeatureForRomeFaradayDevices, so a
                // change to that list also changes what this class registers.
                AddAllParameters(MobileCatchAllFeatureForRomeFaradayDevices.CommonParametersInRomeFaradayAndHopperIp7Firmware);

                // Each name in this group is added six times, with arguments 0 to 5; a new
                // argument value has to be added to every group by hand.
                Add("BNR_AHL_MaxAttnAboveTk", 0);
                Add("BNR_AHL_MaxAttnAboveTk", 1);
                Add("BNR_AHL_MaxAttnAboveTk", 2);
                Add("BNR_AHL_MaxAttnAboveTk", 3);
                Add("BNR_AHL_MaxAttnAboveTk", 4);
                Add("BNR_AHL_MaxAttnAboveTk", 5); 
                
                Add("BNR_AHL_SlopeAboveTk", 0);
                Add("BNR_AHL_SlopeAboveTk", 1);
                Add("BNR_AHL_SlopeAboveTk", 2);
                Add("BNR_AHL_SlopeAboveTk", 3);
                Add("BNR_AHL_SlopeAboveTk", 4);
                Add("BNR_AHL_SlopeAboveTk", 5);

                Add("BNR_GainRuleMaxAttendB", 0);
                Add("BNR_GainRuleMaxAttendB", 1);
                Add("BNR_GainRuleMaxAttendB", 2);
                Add("BNR_GainRuleMaxAttendB", 3);
                Add("BNR_GainRuleMaxAttendB", 4);
                Add("BNR_GainRuleMaxAttendB", 5);

                Add("BNR_GainTaylorSlope", 0);
                Add("BNR_GainTaylorSlope", 1);
                Add("BNR_GainTaylorSlope", 2);
                Add("BNR_GainTaylorSlope", 3);
                Add("BNR_GainTaylorSlope", 4);
                Add("BNR_GainTaylorSlope", 5);

                Add("BNR_SNROffsetdB", 0);
                Add("BNR_SNROffsetdB", 1);
                Add("BNR_SNROffsetdB", 2);
                Add("BNR_SNROffsetdB", 3);
                Add("BNR_SNROffsetdB", 4);
                Add("BNR_SNROffsetdB", 5);


                Add("Disable_StrmE2EPhoneStreamingMode", 0);
                Add("Disable_StrmE2EPhoneStreamingMode", 1);
                Add("Disable_StrmE2EPhoneStreamingMode", 2);
                Add("Disable_StrmE2EPhoneStreamingMode", 3);
                Add("Disable_StrmE2EPhoneStreamingMode", 4);
                Add("Disable_StrmE2EPhoneStreamingMode", 5);
                
                Add("Disable_StrmE2EXStreamingMicMode", 0);
                Add("Disable_StrmE2EXStreamingMicMode", 1);
                Add("Disable_StrmE2EXStreamingMicMode", 2);
                Add("Disable_StrmE2EXStreamingMicMode", 3);
                Add("Disable_StrmE2EXStreamingMicMode", 4);
                Add("Disable_StrmE2EXStreamingMicMode", 5); 
                
                // Added once, with no argument, unlike the two related names above it.
                Add("Disable_StrmE2EXStreamingMode");
                
                Add("StrmE2EPhoneMicAttn", 0);
                Add("StrmE2EPhoneMicAttn", 1);
                Add("StrmE2EPhoneMicAttn", 2);
                Add("StrmE2EPhoneMicAttn", 3);
                Add("StrmE2EPhoneMicAttn", 4);
                Add("StrmE2EPhoneMicAttn", 5);


                // These four names are each added once, with no argument.
                Add("UI_Pushbutton2_FeatureIDExtendedPress");
                Add("UI_Pushbutton2_FeatureIDExtendedPressHold");
                Add("UI_Pushbutton2_FeatureIDExtendedPressRelease");
                Add("UI_Pushbutton2_FeatureIDShortPressRelease");

            }
        }

    }
}
