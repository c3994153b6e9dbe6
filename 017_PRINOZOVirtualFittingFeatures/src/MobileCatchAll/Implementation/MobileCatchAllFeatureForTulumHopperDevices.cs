/*
 * Builds the Mobile Catch All parameter list for Tulum Hopper firmware by comparing the stored
 * firmware configuration version against fixed thresholds. The constructor only records the
 * version and passes the parameter value provider factory to MobileCatchAllFeatureBase. No
 * parameters are added until OnDependenciesResolved runs. That method makes two independent
 * version checks and takes its shared name lists from MobileCatchAllFeatureForTulumFaradayDevices,
 * so any change to those lists also changes what this class adds.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    /// <summary>
    /// Implementation of method to set Mobile Catch All parameters,
    /// corresponding to compatible firmware platform.
    /// </summary>
    public class MobileCatchAllFeatureForTulumHopperDevices : MobileCatchAllFeatureBase, IDependencyResolutionListener
    {
        /// <summary>
        /// Version passed in by the factory from its context; it is read only inside
        /// OnDependenciesResolved, where it decides which parameter groups are added.
        /// </summary>
        private readonly FirmwareConfigurationVersion _currentFirmwareConfigurationVersion;

        /// <summary>
        /// Stores the version without checking it; the base class receives only the provider
        /// factory, so only this class holds the version.
        /// </summary>
        public MobileCatchAllFeatureForTulumHopperDevices(
            IParameterValueProviderFactory parameterValueProviderFactory,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
                : base(parameterValueProviderFactory)
        {
            _currentFirmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// Runs both version blocks in order, adding entries through the base class's
        /// AddAllParameters and Add. The second block is an if/else, so every version adds one
        /// Contextual UI set. Only the first block can add nothing, which happens for versions
        /// below 11.0.6.2.0.
        /// </summary>
        public void OnDependenciesResolved()
        {
            #region Tulum Hopper IP6 (11.0.6.2.0) Firmware Configuration

            // Version 11.0.6.2.0 and anything ordered above it, such as 11.0.6.15.0, add the
            // shared Tulum list plus the per-index entries below.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 6, 2, 0))
            {
                // The mobile catch all feature for Tulum Hopper IP6 devices include all the Tulum IP4 params ...
                AddAllParameters(MobileCatchAllFeatureForTulumFaradayDevices.CommonParametersInTulumFaradayAndHopperIp6Firmware);

                // ... as well as all the additional IP6 params.
                this.Add("BNR_AHL_MaxAttnAboveTk", 0);
                this.Add("BNR_AHL_MaxAttnAboveTk", 1);
                this.Add("BNR_AHL_MaxAttnAboveTk", 2);
                this.Add("BNR_AHL_MaxAttnAboveTk", 3);
                this.Add("BNR_AHL_MaxAttnAboveTk", 4);
                this.Add("BNR_AHL_MaxAttnAboveTk", 5);
                // Like the group above, each name here is listed for indices 0 through 5, giving
                // six entries per name.
                this.Add("BNR_AHL_SlopeAboveTk", 0);
                this.Add("BNR_AHL_SlopeAboveTk", 1);
                this.Add("BNR_AHL_SlopeAboveTk", 2);
                this.Add("BNR_AHL_SlopeAboveTk", 3);
                this.Add("BNR_AHL_SlopeAboveTk", 4);
                this.Add("BNR_AHL_SlopeAboveTk", 5);
                this.Add("BNR_GainRuleMaxAttendB", 0);
                this.Add("BNR_GainRuleMaxAttendB", 1);
                this.Add("BNR_GainRuleMaxAttendB", 2);
                this.Add("BNR_GainRuleMaxAttendB", 3);
                this.Add("BNR_GainRuleMaxAttendB", 4);
                this.Add("BNR_GainRuleMaxAttendB", 5);
                this.Add("BNR_GainTaylorSlope", 0);
                this.Add("BNR_GainTaylorSlope", 1);
                this.Add("BNR_GainTaylorSlope", 2);
                this.Add("BNR_GainTaylorSlope", 3);
                this.Add("BNR_GainTaylorSlope", 4);
                this.Add("BNR_GainTaylorSlope", 5);
                this.Add("BNR_SNROffsetdB", 0);
                this.Add("BNR_SNROffsetdB", 1);
                this.Add("BNR_SNROffsetdB", 2);
                this.Add("BNR_SNROffsetdB", 3);
                this.Add("BNR_SNROffsetdB", 4);
                this.Add("BNR_SNROffsetdB", 5);
                this.Add("Disable_StrmE2EPhoneStreamingMode", 0);
                this.Add("Disable_StrmE2EPhoneStreamingMode", 1);
                this.Add("Disable_StrmE2EPhoneStreamingMode", 2);
                this.Add("Disable_StrmE2EPhoneStreamingMode", 3);
                this.Add("Disable_StrmE2EPhoneStreamingMode", 4);
                this.Add("Disable_StrmE2EPhoneStreamingMode", 5);
                this.Add("Disable_StrmE2EXStreamingMicMode", 0);
                this.Add("Disable_StrmE2EXStreamingMicMode", 1);
                this.Add("Disable_StrmE2EXStreamingMicMode", 2);
                this.Add("Disable_StrmE2EXStreamingMicMode", 3);
                this.Add("Disable_StrmE2EXStreamingMicMode", 4);
                this.Add("Disable_StrmE2EXStreamingMicMode", 5);
                // This is the only entry in the block added by name alone, with no index, unlike
                // the neighbouring streaming-mode names.
                this.Add("Disable_StrmE2EXStreamingMode");
                this.Add("SpeechMECGainCompressionAttackTC", 0);
                this.Add("SpeechMECGainCompressionAttackTC", 1);
                this.Add("SpeechMECGainCompressionAttackTC", 2);
                this.Add("SpeechMECGainCompressionAttackTC", 3);
                this.Add("SpeechMECGainCompressionAttackTC", 4);
                this.Add("SpeechMECGainCompressionAttackTC", 5);
                this.Add("SpeechMECGainCompressionReleaseTC", 0);
                this.Add("SpeechMECGainCompressionReleaseTC", 1);
                this.Add("SpeechMECGainCompressionReleaseTC", 2);
                this.Add("SpeechMECGainCompressionReleaseTC", 3);
                this.Add("SpeechMECGainCompressionReleaseTC", 4);
                this.Add("SpeechMECGainCompressionReleaseTC", 5);
                this.Add("SpeechMECGainExpansionTC", 0);
                this.Add("SpeechMECGainExpansionTC", 1);
                this.Add("SpeechMECGainExpansionTC", 2);
                this.Add("SpeechMECGainExpansionTC", 3);
                this.Add("SpeechMECGainExpansionTC", 4);
                this.Add("SpeechMECGainExpansionTC", 5);
                // This is the last per-index group. Eleven six-index names plus the single
                // unindexed one make 67 Add calls on top of the shared list.
                this.Add("StrmE2EPhoneMicAttn", 0);
                this.Add("StrmE2EPhoneMicAttn", 1);
                this.Add("StrmE2EPhoneMicAttn", 2);
                this.Add("StrmE2EPhoneMicAttn", 3);
                this.Add("StrmE2EPhoneMicAttn", 4);
                this.Add("StrmE2EPhoneMicAttn", 5);
            }

            #endregion

            #region Tulum Hopper IP7 (11.0.6.15.0 and above) Firmware Configuration

            // This check is independent of the first one. At 11.0.6.15.0 or later, every memory
            // block is paired with every parameter name as "block:name", so 3 blocks and 4 names
            // would give 12 identifiers, built with SelectMany and materialized with ToList before
            // AddAllParameters. Below that version, the else branch adds the same names without a
            // prefix, one identifier per name. The Tx lists follow the same rule with their own
            // blocks and names.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 6, 15, 0))
            {
                // Add all the Contextual UI parameters
                AddAllParameters(MobileCatchAllFeatureForTulumFaradayDevices.ContextualUIMemoryBlocks
                    .SelectMany(memoryBlock => MobileCatchAllFeatureForTulumFaradayDevices.ContextualUIParameterNames
                        .Select(parameter => new ParameterIdentifier(memoryBlock + ":" + parameter)))
                    .ToList());

                // Add all the Contextual UI Tx parameters
                AddAllParameters(MobileCatchAllFeatureForTulumFaradayDevices.ContextualUITxMemoryBlocks
                    .SelectMany(memoryBlock => MobileCatchAllFeatureForTulumFaradayDevices.ContextualUITxParameterNames
                        .Select(parameter => new ParameterIdentifier(memoryBlock + ":" + parameter)))
                    .ToList());
            }
            else
            {
                // Add all the legacy Contextual UI parameters
                AddAllParameters(MobileCatchAllFeatureForTulumFaradayDevices.ContextualUIParameterNames
                    .Select(s => new ParameterIdentifier(s)).ToList());

                // Add all the legacy Contextual UI Tx parameters
                AddAllParameters(MobileCatchAllFeatureForTulumFaradayDevices.ContextualUITxParameterNames
                    .Select(s => new ParameterIdentifier(s)).ToList());
            }

            #endregion
        }
    }
}
