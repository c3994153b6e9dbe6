/*
 * Supplies the parameter identifier for each feedback-cancellation value the feature reads or
 * writes, choosing between two naming schemes by firmware platform. On Piccolo platforms each
 * identifier has two parts, a group such as System or Characterization plus a name; otherwise it
 * is a single flat name. The platform test runs once in the constructor, and each property getter
 * builds a new ParameterIdentifier on every access.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using Newtonsoft.Json;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation
{
    public class FeedbackCancellationFeatureParameterIdentifierProvider : IFeedbackCancellationFeatureParameterIdentifierProvider
    {
        private readonly bool _isPiccolo;

        public FeedbackCancellationFeatureParameterIdentifierProvider(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Fixed for the provider's lifetime, so a provider built for one firmware
            // configuration cannot switch schemes later.
            _isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
        }

        /// <summary>
        /// On Piccolo both initialization flags sit in the System group, while every curve
        /// identifier below sits in Characterization.
        /// </summary>
        public ParameterIdentifier FbcInitializationAttempted => _isPiccolo ? new ParameterIdentifier("System", "FbcInitializationAttempted") : new ParameterIdentifier("FBCInitAttempted");
        public ParameterIdentifier FbcInitializationComplete => _isPiccolo ? new ParameterIdentifier("System", "FbcInitializationCompleted") : new ParameterIdentifier("FBCInitializationComplete");

        /// <summary>
        /// The flat names are abbreviations that do not follow from the two-part names, so the two
        /// branches of each property must be edited together.
        /// </summary>
        public ParameterIdentifier FbcMaxStableGainOmniOn => _isPiccolo ? new ParameterIdentifier("Characterization", "MaximumStableGainOmniFbcOn") : new ParameterIdentifier("FBCMSGOmniOn");
        public ParameterIdentifier FbcMaxStableGainOmniOff => _isPiccolo ? new ParameterIdentifier("Characterization", "MaximumStableGainOmniFbcOff") : new ParameterIdentifier("FBCMSGOmniOff");

        public ParameterIdentifier FbcMaxStableGainDirectionalOn => _isPiccolo ? new ParameterIdentifier("Characterization", "MaximumStableGainDirectionalFbcOn") : new ParameterIdentifier("FBCMSGDirOn");
        public ParameterIdentifier FbcMaxStableGainDirectionalOff => _isPiccolo ? new ParameterIdentifier("Characterization", "MaximumStableGainDirectionalFbcOff") : new ParameterIdentifier("FBCMSGDirOff");

        public ParameterIdentifier FbcMaxStableGainHighFrequencyDirectionalOn => _isPiccolo ? new ParameterIdentifier("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOn") : new ParameterIdentifier("FBCMSGHFDirOn");
        public ParameterIdentifier FbcMaxStableGainHighFrequencyDirectionalOff => _isPiccolo ? new ParameterIdentifier("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOff") : new ParameterIdentifier("FBCMSGHFDirOff");
    }
}
