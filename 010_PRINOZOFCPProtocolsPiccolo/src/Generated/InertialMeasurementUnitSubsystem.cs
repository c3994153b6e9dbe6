/*
 * Exposes eighteen inertial-measurement-unit commands as properties, each with its own backing
 * field and its own concrete command type, all built from one command processor, one capability
 * set and one logger. Each getter passes its field by reference to ThreadSafe.LazyInit with a
 * lambda that constructs the command, so no command exists until its property is read. The class
 * keeps no state between commands. Start and stop pairs, test-mode set and read, and the two
 * control-flag setters are independent objects here, and the class enforces no call order among
 * them.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InertialMeasurementUnitSubsystem : IInertialMeasurementUnitSubsystem
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// One set reference shared by all eighteen commands below. This class never reads or
        /// changes it; it only forwards it.
        /// </summary>
        private readonly ISet<int> _inertialMeasurementUnitCapabilities;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// One nullable slot per property, written only through the ref passed to
        /// ThreadSafe.LazyInit. Adding a command means adding a field here and a matching getter,
        /// or two getters would share a slot.
        /// </summary>
        private IImuGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IImuGetControlFlagsV1Command _getControlFlagsV1Command;
        private IImuGetSleepMonitoringStatusV1Command _getSleepMonitoringStatusV1Command;
        private IImuGetStatusV1Command _getStatusV1Command;
        private IImuNoOpV1Command _noOpV1Command;
        private IImuReadTestModeDataV1Command _readTestModeDataV1Command;
        private IImuRefreshAutoSleepTimeoutV1Command _refreshAutoSleepTimeoutV1Command;
        private IImuSetControlFlagsV1Command _setControlFlagsV1Command;
        /// <summary>
        /// Kept apart from _setControlFlagsV1Command because the V1a getter needs a field of the
        /// V1a interface type. Reading one setter does not populate the other.
        /// </summary>
        private IImuSetControlFlagsV1aCommand _setControlFlagsV1aCommand;
        private IImuSetTestModeV1Command _setTestModeV1Command;
        private IImuStartRespiratoryRateOnDemandRequestV1Command _startRespiratoryRateOnDemandRequestV1Command;
        private IImuStartSensorModeRequestV1Command _startSensorModeRequestV1Command;
        private IImuStartSleepMonitoringV1Command _startSleepMonitoringV1Command;
        private IImuStartStreamV1Command _startStreamV1Command;
        private IImuStopRespiratoryRateOnDemandRequestV1Command _stopRespiratoryRateOnDemandRequestV1Command;
        private IImuStopSensorModeRequestV1Command _stopSensorModeRequestV1Command;
        private IImuStopSleepMonitoringV1Command _stopSleepMonitoringV1Command;
        private IImuStopStreamV1Command _stopStreamV1Command;

        /// <summary>
        /// Stores the arguments unchecked. Any null among them surfaces only when a getter's lambda
        /// runs and hands it to a command constructor.
        /// </summary>
        public InertialMeasurementUnitSubsystem(
            Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> inertialMeasurementUnitCapabilities,
            ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _inertialMeasurementUnitCapabilities = inertialMeasurementUnitCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// Every getter in this class follows the same shape. It gives the ref field and a factory
        /// lambda to ThreadSafe.LazyInit and returns whatever that call returns.
        /// </summary>
        public IImuGetCapabilitiesV1Command GetCapabilitiesV1
            => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new ImuGetCapabilitiesV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuGetControlFlagsV1Command GetControlFlagsV1
            => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () => new ImuGetControlFlagsV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuGetSleepMonitoringStatusV1Command GetSleepMonitoringStatusV1
            => ThreadSafe.LazyInit(ref _getSleepMonitoringStatusV1Command, () => new ImuGetSleepMonitoringStatusV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuGetStatusV1Command GetStatusV1
            => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new ImuGetStatusV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuNoOpV1Command NoOpV1
            => ThreadSafe.LazyInit(ref _noOpV1Command, () => new ImuNoOpV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        /// <summary>
        /// Independent of SetTestModeV1: this class does not require test mode to be set before
        /// this command is obtained or used.
        /// </summary>
        public IImuReadTestModeDataV1Command ReadTestModeDataV1
            => ThreadSafe.LazyInit(ref _readTestModeDataV1Command, () => new ImuReadTestModeDataV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        /// <summary>
        /// Built with the same three fields as every other command; no timeout value is supplied by
        /// this class.
        /// </summary>
        public IImuRefreshAutoSleepTimeoutV1Command RefreshAutoSleepTimeoutV1
            => ThreadSafe.LazyInit(ref _refreshAutoSleepTimeoutV1Command, () => new ImuRefreshAutoSleepTimeoutV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuSetControlFlagsV1Command SetControlFlagsV1
            => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () => new ImuSetControlFlagsV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        /// <summary>
        /// Receives exactly the same processor, set and logger as SetControlFlagsV1. Only the
        /// concrete type and backing field differ.
        /// </summary>
        public IImuSetControlFlagsV1aCommand SetControlFlagsV1a
            => ThreadSafe.LazyInit(ref _setControlFlagsV1aCommand, () => new ImuSetControlFlagsV1aCommand(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuSetTestModeV1Command SetTestModeV1
            => ThreadSafe.LazyInit(ref _setTestModeV1Command, () => new ImuSetTestModeV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        /// <summary>
        /// The start and stop commands for a respiratory-rate request are separate objects with
        /// separate fields. Nothing here ties a stop to an earlier start.
        /// </summary>
        public IImuStartRespiratoryRateOnDemandRequestV1Command StartRespiratoryRateOnDemandRequestV1
            => ThreadSafe.LazyInit(ref _startRespiratoryRateOnDemandRequestV1Command, () => new ImuStartRespiratoryRateOnDemandRequestV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuStartSensorModeRequestV1Command StartSensorModeRequestV1
            => ThreadSafe.LazyInit(ref _startSensorModeRequestV1Command, () => new ImuStartSensorModeRequestV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        /// <summary>
        /// The sleep-monitoring start, stop and status commands each get their own field. Reading
        /// one leaves the others null until they are read.
        /// </summary>
        public IImuStartSleepMonitoringV1Command StartSleepMonitoringV1
            => ThreadSafe.LazyInit(ref _startSleepMonitoringV1Command, () => new ImuStartSleepMonitoringV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuStartStreamV1Command StartStreamV1
            => ThreadSafe.LazyInit(ref _startStreamV1Command, () => new ImuStartStreamV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuStopRespiratoryRateOnDemandRequestV1Command StopRespiratoryRateOnDemandRequestV1
            => ThreadSafe.LazyInit(ref _stopRespiratoryRateOnDemandRequestV1Command, () => new ImuStopRespiratoryRateOnDemandRequestV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuStopSensorModeRequestV1Command StopSensorModeRequestV1
            => ThreadSafe.LazyInit(ref _stopSensorModeRequestV1Command, () => new ImuStopSensorModeRequestV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        public IImuStopSleepMonitoringV1Command StopSleepMonitoringV1
            => ThreadSafe.LazyInit(ref _stopSleepMonitoringV1Command, () => new ImuStopSleepMonitoringV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));

        /// <summary>
        /// Last of the eighteen getters; StopStreamV1 and StartStreamV1 are built independently of
        /// each other.
        /// </summary>
        public IImuStopStreamV1Command StopStreamV1
            => ThreadSafe.LazyInit(ref _stopStreamV1Command, () => new ImuStopStreamV1Command(
                _commandProcessor,
                _inertialMeasurementUnitCapabilities,
                _logger));
    }
}
