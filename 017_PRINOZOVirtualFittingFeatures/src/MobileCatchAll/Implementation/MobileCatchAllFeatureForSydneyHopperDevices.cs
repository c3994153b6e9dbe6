/*
 * Builds the list of parameters that a mobile catch-all feature exposes for Sydney Hopper devices,
 * based on the device's firmware configuration version. The constructor only passes the parameter
 * value provider factory to the base class and stores the version. The list is filled later, in
 * OnDependenciesResolved, which runs as the IDependencyResolutionListener callback. Firmware below
 * version 11.0.4.4.0 gets no parameters from that method. Newer firmware gets a set shared with
 * Sydney Faraday devices, plus Hopper-specific parameters, mostly added once for each index from 0
 * to 5.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    public class MobileCatchAllFeatureForSydneyHopperDevices : MobileCatchAllFeatureBase, IDependencyResolutionListener
    {
        /// <summary>
        /// The version is fixed when the object is built and is read only by
        /// OnDependenciesResolved, so it cannot change which branch that method takes.
        /// </summary>
        private readonly FirmwareConfigurationVersion _currentFirmwareConfigurationVersion;
        /// <summary>
        /// No parameters are added here, so a feature that has only been constructed exposes none
        /// of this class's parameters until the dependency callback runs.
        /// </summary>
        public MobileCatchAllFeatureForSydneyHopperDevices(IParameterValueProviderFactory parameterValueProviderFactory, FirmwareConfigurationVersion firmwareConfigurationVersion)
            : base(parameterValueProviderFactory)
        {
            _currentFirmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// The parameters are added only when this callback runs, not in the constructor. Code that
        /// reads the feature's parameters before the callback sees none of the Hopper set.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // The comparison uses >=, so a device reporting exactly 11.0.4.4.0 gets the
            // parameters. A lower version skips the whole block and this method adds nothing.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 4, 4, 0))
            {
                // The shared set comes from a static member of the Faraday feature class. Editing
                // that collection changes the parameters of both device families.
                AddAllParameters(MobileCatchAllFeatureForSydneyFaradayDevices.CommonParametersInSydneyFaradayAndHopperIp7Firmware);

                // Each indexed parameter name is added once for every index from 0 through 5, so
                // adding a new indexed name here takes six calls.
                Add("ADCInputSource", 0);
                Add("ADCInputSource", 1);
                Add("ADCInputSource", 2);
                Add("ADCInputSource", 3);
                Add("ADCInputSource", 4);
                Add("ADCInputSource", 5);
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
                // This name is added through the overload without an index, unlike its phone and
                // mic siblings above, so it is registered once rather than per index.
                Add("Disable_StrmE2EXStreamingMode");
                Add("SpeechMECGainCompressionAttackTC", 0);
                Add("SpeechMECGainCompressionAttackTC", 1);
                Add("SpeechMECGainCompressionAttackTC", 2);
                Add("SpeechMECGainCompressionAttackTC", 3);
                Add("SpeechMECGainCompressionAttackTC", 4);
                Add("SpeechMECGainCompressionAttackTC", 5);
                Add("SpeechMECGainCompressionReleaseTC", 0);
                Add("SpeechMECGainCompressionReleaseTC", 1);
                Add("SpeechMECGainCompressionReleaseTC", 2);
                Add("SpeechMECGainCompressionReleaseTC", 3);
                Add("SpeechMECGainCompressionReleaseTC", 4);
                Add("SpeechMECGainCompressionReleaseTC", 5);
                Add("SpeechMECGainExpansionTC", 0);
                Add("SpeechMECGainExpansionTC", 1);
                Add("SpeechMECGainExpansionTC", 2);
                Add("SpeechMECGainExpansionTC", 3);
                Add("SpeechMECGainExpansionTC", 4);
                Add("SpeechMECGainExpansionTC", 5);
                Add("StrmE2EPhoneMicAttn", 0);
                Add("StrmE2EPhoneMicAttn", 1);
                Add("StrmE2EPhoneMicAttn", 2);
                Add("StrmE2EPhoneMicAttn", 3);
                Add("StrmE2EPhoneMicAttn", 4);
                Add("StrmE2EPhoneMicAttn", 5);
                Add("TCL_MicAttenuationLevel", 0);
                Add("TCL_MicAttenuationLevel", 1);
                Add("TCL_MicAttenuationLevel", 2);
                Add("TCL_MicAttenuationLevel", 3);
                Add("TCL_MicAttenuationLevel", 4);
                Add("TCL_MicAttenuationLevel", 5);
                Add("TelecoilEnable", 0);
                Add("TelecoilEnable", 1);
                Add("TelecoilEnable", 2);
                Add("TelecoilEnable", 3);
                Add("TelecoilEnable", 4);
                Add("TelecoilEnable", 5);
                // The four pushbutton entries also use the index-free overload, each added a
                // single time.
                Add("UI_Pushbutton2_FeatureIDExtendedPress");
                Add("UI_Pushbutton2_FeatureIDExtendedPressHold");
                Add("UI_Pushbutton2_FeatureIDExtendedPressRelease");
                Add("UI_Pushbutton2_FeatureIDShortPressRelease");
            }
        }
    }
}
