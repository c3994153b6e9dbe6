/*
 * Builds parameter identifiers for a preset's three gain-at-threshold kneepoints, picking the
 * naming scheme from the firmware configuration read once in the constructor. Non-Piccolo
 * platforms use a short code plus the preset index. Piccolo platforms use a one-based memory name
 * plus a parameter name, prefixed when the new compressor is supported.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Services.TargetMatch;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class TargetMatchParameterIdentifierProvider : ITargetMatchParameterIdentifierProvider
    {
        private readonly bool _isPiccolo;
        /// <summary>
        /// Stays empty unless the new compressor is supported, so Piccolo parameter names then
        /// carry no prefix.
        /// </summary>
        private readonly string _newCompressorPrefix = string.Empty;

        public TargetMatchParameterIdentifierProvider(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            if (firmwareConfigurationVersion.IsNewCompressorSupported)
            {
                _newCompressorPrefix = "SlowCompressor";
            }
        }

        public ParameterIdentifier GetGainAtThresholdKneepoint1Parameter(int presetIndex)
        {
            if (!_isPiccolo)
            {
                return new ParameterIdentifier("GTK1", presetIndex);
            }

            // Preset indexes are zero-based but memory names are one-based: presetIndex 0 with the
            // new compressor gives "Memory1" and "SlowCompressorGainAtThresholdKneePoint1".
            return new ParameterIdentifier("Memory" + (presetIndex + 1), _newCompressorPrefix + "GainAtThresholdKneePoint1");
        }

        public ParameterIdentifier GetGainAtThresholdKneepoint2Parameter(int presetIndex)
        {
            if (!_isPiccolo)
            {
                return new ParameterIdentifier("GTK2", presetIndex);
            }

            return new ParameterIdentifier("Memory" + (presetIndex + 1), _newCompressorPrefix + "GainAtThresholdKneePoint2");
        }

        public ParameterIdentifier GetGainAtThresholdKneepoint3Parameter(int presetIndex)
        {
            if (!_isPiccolo)
            {
                return new ParameterIdentifier("GTK3", presetIndex);
            }

            // Same scheme as kneepoint 1, differing only in the code and suffix number.
            return new ParameterIdentifier("Memory" + (presetIndex + 1), _newCompressorPrefix + "GainAtThresholdKneePoint3");
        }
    }
}
