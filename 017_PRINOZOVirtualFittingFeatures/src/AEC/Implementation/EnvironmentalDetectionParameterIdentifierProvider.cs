/*
 * Supplies the parameter identifiers used for environmental detection: six gain-reduction limits
 * in the "MemoryGlobal" group, plus an optional DTMF identifier in the "System" group that is
 * switched on or off when the object is built. Each property creates a new ParameterIdentifier
 * every time it is read. EnvironmentalDetectionParameters gathers them into one list in a fixed
 * order.
 */
namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework.Data;

    public class EnvironmentalDetectionParameterIdentifierProvider : IEnvironmentalDetectionParameterIdentifierProvider
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards; it alone decides whether
        /// DtmfMinimumWolaMagnitude has a value.
        /// </summary>
        private bool _isDtmfMinimumWolaMagnitudeSupported;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentalDetectionParameterIdentifierProvider" /> class.
        /// </summary>
        /// <param name="isDtmfMinimumWolaMagnitudeSupported">Set to false if the DTMF Minimum WOLA Magnitude parameter should not be used</param>
        public EnvironmentalDetectionParameterIdentifierProvider(bool isDtmfMinimumWolaMagnitudeSupported = true)
        {
            // The argument defaults to true, so a caller that omits it gets the DTMF identifier.
            _isDtmfMinimumWolaMagnitudeSupported = isDtmfMinimumWolaMagnitudeSupported;
        }

        /// <inheritdoc/>
        public ParameterIdentifier MaximumMachineNoiseGainReductionLevel => new ParameterIdentifier("MemoryGlobal", "MaximumMachineNoiseGainReductionLevel");

        /// <inheritdoc/>
        public ParameterIdentifier MaximumWindNoiseDirectionalGainReductionLevel => new ParameterIdentifier("MemoryGlobal", "MaximumWindNoiseDirectionalGainReductionLevel");

        /// <inheritdoc/>
        public ParameterIdentifier MaximumWindNoiseOmniGainReductionLevel => new ParameterIdentifier("MemoryGlobal", "MaximumWindNoiseOmniGainReductionLevel");

        /// <inheritdoc/>
        public ParameterIdentifier MinimumMachineNoiseGainReductionLevel => new ParameterIdentifier("MemoryGlobal", "MinimumMachineNoiseGainReductionLevel");

        /// <inheritdoc/>
        public ParameterIdentifier MinimumWindNoiseDirectionalGainReductionLevel => new ParameterIdentifier("MemoryGlobal", "MinimumWindNoiseDirectionalGainReductionLevel");

        /// <inheritdoc/>
        public ParameterIdentifier MinimumWindNoiseOmniGainReductionLevel => new ParameterIdentifier("MemoryGlobal", "MinimumWindNoiseOmniGainReductionLevel");

        /// <summary>
        /// Parameter ID of the DTMF Minimum WOLA Magnitude parameter.
        /// </summary>
        public ParameterIdentifier? DtmfMinimumWolaMagnitude
        {
            get
            {
                // When the flag is false the property returns null, so callers must check HasValue
                // before reading Value.
                if (_isDtmfMinimumWolaMagnitudeSupported) {
                    return new ParameterIdentifier("System", "DtmfMinimumWolaMagnitude");
                }
                return null;
            }
        }

        /// <summary>
        /// Gets all of the environmental detection parameter identifiers.
        /// </summary>
        public IReadOnlyList<ParameterIdentifier> EnvironmentalDetectionParameters
        {
            get
            {
                // A new list is built on each read, so callers may keep or change it without
                // affecting later reads; the six gain-reduction identifiers always come first, in
                // the order written here.
                var environmentalDetectionParameters = new List<ParameterIdentifier>
                {
                    MaximumMachineNoiseGainReductionLevel,
                    MaximumWindNoiseDirectionalGainReductionLevel,
                    MaximumWindNoiseOmniGainReductionLevel,
                    MinimumMachineNoiseGainReductionLevel,
                    MinimumWindNoiseDirectionalGainReductionLevel,
                    MinimumWindNoiseOmniGainReductionLevel
                };

                // With the default flag the list has 7 entries and the DTMF identifier is last;
                // with the flag false it has 6.
                if (DtmfMinimumWolaMagnitude.HasValue)
                {
                    environmentalDetectionParameters.Add(DtmfMinimumWolaMagnitude.Value);
                }

                return environmentalDetectionParameters;
            }
        }
    }
}
