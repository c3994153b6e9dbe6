/*
 * Supplies per-environment identifiers for the three gain-at-threshold kneepoint offset
 * parameters. The names are kept as plain strings, and the environment is substituted with
 * string.Replace each time a getter is called. The result then converts to a ParameterIdentifier.
 * This provider reports no support for non-gain offset parameters, and the three getters for those
 * parameters throw NotSupportedException.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class MecoAdaptiveTuningParameterIdentifierProviderSsi : IMecoAdaptiveTuningParameterIdentifierProvider
    {
        /// <summary>
        /// Text that the name templates must contain where the environment belongs. The Piccolo
        /// provider uses the same constant.
        /// </summary>
        internal const string AdaptiveTuningEnvironmentPlaceholder = "MemoryBlockPlaceHolder";
        readonly string _offsetGtk1ParameterName;
        readonly string _offsetGtk2ParameterName;
        readonly string _offsetGtk3ParameterName;

        public MecoAdaptiveTuningParameterIdentifierProviderSsi(string offsetGtk1ParameterName, string offsetGtk2ParameterName, string offsetGtk3ParameterName)
        {
            _offsetGtk1ParameterName = offsetGtk1ParameterName;
            _offsetGtk2ParameterName = offsetGtk2ParameterName;
            _offsetGtk3ParameterName = offsetGtk3ParameterName;
        }
        /// <summary>
        /// string.Replace replaces every occurrence of the placeholder, for example
        /// "Off_MemoryBlockPlaceHolder" with "M2" gives "Off_M2". A null environment removes the
        /// placeholder instead, and a template without the placeholder is returned unchanged.
        /// </summary>
        public ParameterIdentifier GetOffsetGainAtThresholdKneepoint1Parameter(string adaptiveTuningEnvironment) => _offsetGtk1ParameterName.Replace(AdaptiveTuningEnvironmentPlaceholder, adaptiveTuningEnvironment);
        public ParameterIdentifier GetOffsetGainAtThresholdKneepoint2Parameter(string adaptiveTuningEnvironment) => _offsetGtk2ParameterName.Replace(AdaptiveTuningEnvironmentPlaceholder, adaptiveTuningEnvironment);
        public ParameterIdentifier GetOffsetGainAtThresholdKneepoint3Parameter(string adaptiveTuningEnvironment) => _offsetGtk3ParameterName.Replace(AdaptiveTuningEnvironmentPlaceholder, adaptiveTuningEnvironment);
        /// <summary>
        /// Callers should check this flag before calling the three getters below, because each of
        /// them throws.
        /// </summary>
        public bool IsNonGainOffsetParametersSupported => false;
        public ParameterIdentifier GetAdaptiveTuningCompressionRatioParameter(string adaptiveTuningEnvironment) => throw new NotSupportedException();
        public ParameterIdentifier GetCompressionRatio3UpdateEnableParameter(string adaptiveTuningEnvironment) => throw new NotSupportedException();
        public ParameterIdentifier GetGainAtThresholdKneepointsUpdateEnableParameter(string adaptiveTuningEnvironment) => throw new NotSupportedException();
    }
}
