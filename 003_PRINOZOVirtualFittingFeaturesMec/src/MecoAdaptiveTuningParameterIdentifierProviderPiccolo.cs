/*
 * Supplies parameter identifiers for adaptive-tuning gain offsets, compression ratio and
 * update-enable switches, one identifier per tuning environment. The six constructor names are
 * parsed once into identifiers. Each getter then replaces the environment placeholder, whose
 * constant is owned by MecoAdaptiveTuningParameterIdentifierProviderSsi, with the requested
 * environment. Unlike that class, this provider reports support for non-gain offset parameters, so
 * its compression-ratio and update-enable getters return identifiers instead of throwing.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class MecoAdaptiveTuningParameterIdentifierProviderPiccolo : IMecoAdaptiveTuningParameterIdentifierProvider
    {
        /// <summary>
        /// Each of these fields holds a name template that still contains the placeholder.
        /// </summary>
        readonly ParameterIdentifier _offsetGtk1ParameterName;
        readonly ParameterIdentifier _offsetGtk2ParameterName;
        readonly ParameterIdentifier _offsetGtk3ParameterName;
        readonly ParameterIdentifier _compressionRatio3ParameterName;
        readonly ParameterIdentifier _gainAtThresholdKneepointsUpdateEnableParameterName;
        readonly ParameterIdentifier _compressionRatio3UpdateEnableParameterName;
        public MecoAdaptiveTuningParameterIdentifierProviderPiccolo(string offsetGtk1ParameterName, string offsetGtk2ParameterName, string offsetGtk3ParameterName, string compressionRatio3ParameterName, string gainAtThresholdKneepointsUpdateEnableParameterName, string compressionRatio3UpdateEnableParameterName)
        {
            // Parsing happens once here, so the getters only perform the placeholder substitution.
            _offsetGtk1ParameterName = ParameterIdentifier.Parse(offsetGtk1ParameterName);
            _offsetGtk2ParameterName = ParameterIdentifier.Parse(offsetGtk2ParameterName);
            _offsetGtk3ParameterName = ParameterIdentifier.Parse(offsetGtk3ParameterName);
            _compressionRatio3ParameterName = ParameterIdentifier.Parse(compressionRatio3ParameterName);
            _gainAtThresholdKneepointsUpdateEnableParameterName = ParameterIdentifier.Parse(gainAtThresholdKneepointsUpdateEnableParameterName);
            _compressionRatio3UpdateEnableParameterName = ParameterIdentifier.Parse(compressionRatio3UpdateEnableParameterName);
        }

        /// <summary>
        /// Tells callers that the compression-ratio and update-enable getters below can be used.
        /// </summary>
        public bool IsNonGainOffsetParametersSupported => true;

        /// <summary>
        /// For example, a template "Gtk1_MemoryBlockPlaceHolder" with environment "Env2" yields the
        /// identifier for "Gtk1_Env2".
        /// </summary>
        public ParameterIdentifier GetOffsetGainAtThresholdKneepoint1Parameter(string adaptiveTuningEnvironment) => ForEnvironment(_offsetGtk1ParameterName, adaptiveTuningEnvironment);
        public ParameterIdentifier GetOffsetGainAtThresholdKneepoint2Parameter(string adaptiveTuningEnvironment) => ForEnvironment(_offsetGtk2ParameterName, adaptiveTuningEnvironment);
        public ParameterIdentifier GetOffsetGainAtThresholdKneepoint3Parameter(string adaptiveTuningEnvironment) => ForEnvironment(_offsetGtk3ParameterName, adaptiveTuningEnvironment);
        public ParameterIdentifier GetAdaptiveTuningCompressionRatioParameter(string adaptiveTuningEnvironment) => ForEnvironment(_compressionRatio3ParameterName, adaptiveTuningEnvironment);
        public ParameterIdentifier GetCompressionRatio3UpdateEnableParameter(string adaptiveTuningEnvironment) => ForEnvironment(_compressionRatio3UpdateEnableParameterName, adaptiveTuningEnvironment);
        public ParameterIdentifier GetGainAtThresholdKneepointsUpdateEnableParameter(string adaptiveTuningEnvironment) => ForEnvironment(_gainAtThresholdKneepointsUpdateEnableParameterName, adaptiveTuningEnvironment);

        /// <summary>
        /// Uses the same placeholder constant as the Ssi provider, so both providers accept the
        /// same name templates.
        /// </summary>
        private static ParameterIdentifier ForEnvironment(ParameterIdentifier parameter, string adaptiveTuningEnvironment) =>
            parameter.Replace(MecoAdaptiveTuningParameterIdentifierProviderSsi.AdaptiveTuningEnvironmentPlaceholder, adaptiveTuningEnvironment);
    }
}
