/*
 * Creates preservation candidates for logical parameter groups and single parameters; both take
 * the source device values, target simulated factory settings, target firmware defaults, a
 * migration context and a logger, and link each candidate to the candidate that contains it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public interface ILogicalEntityPreservationCandidateFactory
    {
        /// <summary>
        /// A group candidate sits under a context candidate; the target group definition is
        /// optional and defaults to null.
        /// </summary>
        ILogicalParameterGroupPreservationCandidate CreateLogicalParameterGroupPreservationCandidate(
            ILogicalParameterGroup sourceDefinition,
            ILogicalEntityPreservationCandidate<ILogicalParameterContext> containingContextPreservationCandidate,
            DigitalInstrumentValues sourceDeviceValues,
            DigitalInstrumentValues targetSimulatedFactorySettings,
            DigitalInstrumentValues targetFirmwareDefaults,
            ILogicalParameterMigrationContext preservationContext,
            ICategorizedLogger logger,
            ILogicalParameterGroup targetDefinition = null);

        /// <summary>
        /// A parameter candidate sits under a group candidate and takes the source instantiation
        /// plus the source and target logical definitions.
        /// </summary>
        ILogicalParameterPreservationCandidate CreateLogicalParameterPreservationCandidate(
            IElementDefinition sourceParameterInstantiation,
            ILogicalEntityPreservationCandidate<ILogicalParameterGroup> containingGroupPreservationCandidate,
            DigitalInstrumentValues sourceDeviceValues,
            DigitalInstrumentValues targetSimulatedFactorySettings,
            DigitalInstrumentValues targetFirmwareDefaults,
            ILogicalParameter sourceLogicalDefinition,
            ILogicalParameter targetLogicalDefinition,
            ILogicalParameterMigrationContext preservationContext,
            ICategorizedLogger logger);
    }
}
