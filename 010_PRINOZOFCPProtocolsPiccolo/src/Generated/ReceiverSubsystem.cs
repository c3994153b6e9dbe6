/*
 * Groups the receiver-side command objects of the Piccolo protocol behind one subsystem and
 * creates each command only when its property is first read. The constructor captures a protocol
 * version, a command processor, a capability set and a logger. Every command built here receives
 * the processor, the capability set and the logger. Only the sensor start and stop commands and
 * the two internal sensor-mode commands also receive the protocol version. Each property hands its
 * private backing field by reference to ThreadSafe.LazyInit along with a factory, so that LazyInit
 * can fill that field from the factory.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Implements both the public and the internal subsystem interface, so callers holding either
	/// view of one instance reach the same backing fields and therefore the same command objects.
	/// </summary>
	internal class ReceiverSubsystem : IReceiverSubsystem, IInternalReceiverSubsystem
	{
		/// <summary>
		/// Stores its four arguments without checking them, so a null argument is kept as given and
		/// only reaches a command when that command's factory runs. The set is kept as the caller's
		/// instance, not a copy.
		/// </summary>
		public ReceiverSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> receiverCapabilities, ICategorizedLogger logger)
		{
			_protocolVersion = protocolVersion;
			_commandProcessor = commandProcessor;
			_receiverCapabilities = receiverCapabilities;
			_logger = logger;
		}

		/// <summary>
		/// Passing the field by ref lets LazyInit write the created command into it. The lambda
		/// captures this instance, so the factory reads the constructor fields at the moment it
		/// runs.
		/// </summary>
		public IRicGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new RicGetCapabilitiesV1Command(_commandProcessor, _receiverCapabilities, _logger));

		/// <summary>
		/// V1 and V1a are distinct commands with distinct backing fields, so reading one property
		/// never creates the other.
		/// </summary>
		public IRicGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () => new RicGetControlFlagsV1Command(_commandProcessor, _receiverCapabilities, _logger));

		public IRicGetControlFlagsV1aCommand GetControlFlagsV1a => ThreadSafe.LazyInit(ref _getControlFlagsV1aCommand, () => new RicGetControlFlagsV1aCommand(_commandProcessor, _receiverCapabilities, _logger));

		public IRicGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new RicGetStatusV1Command(_commandProcessor, _receiverCapabilities, _logger));

		public IRicNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, () => new RicNoOpV1Command(_commandProcessor, _receiverCapabilities, _logger));

		public IRicSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () => new RicSetControlFlagsV1Command(_commandProcessor, _receiverCapabilities, _logger));

		public IRicSetControlFlagsV1aCommand SetControlFlagsV1a => ThreadSafe.LazyInit(ref _setControlFlagsV1aCommand, () => new RicSetControlFlagsV1aCommand(_commandProcessor, _receiverCapabilities, _logger));

		/// <summary>
		/// From here down, each factory also passes _protocolVersion as the first constructor
		/// argument, ahead of the processor. The commands above take only the processor, the
		/// capabilities and the logger.
		/// </summary>
		public IRicStartHeartRateSensorContinuousModeRequestV1Command StartHeartRateSensorContinuousModeRequestV1 => ThreadSafe.LazyInit(ref _startHeartRateSensorContinuousModeRequestV1Command, () => new RicStartHeartRateSensorContinuousModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IRicStartHeartRateSensorOnDemandModeRequestV1Command StartHeartRateSensorOnDemandModeRequestV1 => ThreadSafe.LazyInit(ref _startHeartRateSensorOnDemandModeRequestV1Command, () => new RicStartHeartRateSensorOnDemandModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IRicStartSpO2SensorOnDemandModeRequestV1Command StartSpO2SensorOnDemandModeRequestV1 => ThreadSafe.LazyInit(ref _startSpO2SensorOnDemandModeRequestV1Command, () => new RicStartSpO2SensorOnDemandModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IRicStartTemperatureSensorOnDemandModeRequestV1Command StartTemperatureSensorOnDemandModeRequestV1 => ThreadSafe.LazyInit(ref _startTemperatureSensorOnDemandModeRequestV1Command, () => new RicStartTemperatureSensorOnDemandModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		/// <summary>
		/// Start and stop commands for the same sensor mode are separate objects in separate
		/// fields, so creating one does not create its counterpart.
		/// </summary>
		public IRicStopHeartRateSensorContinuousModeRequestV1Command StopHeartRateSensorContinuousModeRequestV1 => ThreadSafe.LazyInit(ref _stopHeartRateSensorContinuousModeRequestV1Command, () => new RicStopHeartRateSensorContinuousModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IRicStopHeartRateSensorOnDemandModeRequestV1Command StopHeartRateSensorOnDemandModeRequestV1 => ThreadSafe.LazyInit(ref _stopHeartRateSensorOnDemandModeRequestV1Command, () => new RicStopHeartRateSensorOnDemandModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IRicStopSpO2SensorOnDemandModeRequestV1Command StopSpO2SensorOnDemandModeRequestV1 => ThreadSafe.LazyInit(ref _stopSpO2SensorOnDemandModeRequestV1Command, () => new RicStopSpO2SensorOnDemandModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IRicStopTemperatureSensorOnDemandModeRequestV1Command StopTemperatureSensorOnDemandModeRequestV1 => ThreadSafe.LazyInit(ref _stopTemperatureSensorOnDemandModeRequestV1Command, () => new RicStopTemperatureSensorOnDemandModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		/// <summary>
		/// The two internal sensor-mode commands follow the same four-argument pattern and keep
		/// their own fields, separate from the sensor-specific start and stop commands above.
		/// </summary>
		public IInternalRicStartSensorModeRequestV1Command InternalStartSensorModeRequestV1 => ThreadSafe.LazyInit(ref _internalStartSensorModeRequestV1Command, () => new InternalRicStartSensorModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		public IInternalRicStopSensorModeRequestV1Command InternalStopSensorModeRequestV1 => ThreadSafe.LazyInit(ref _internalStopSensorModeRequestV1Command, () => new InternalRicStopSensorModeRequestV1Command(_protocolVersion, _commandProcessor, _receiverCapabilities, _logger));

		/// <summary>
		/// Shared inputs set once in the constructor. Being readonly, these references cannot be
		/// reassigned afterwards, so every factory passes on the objects the subsystem was built
		/// with.
		/// </summary>
		private readonly Version _protocolVersion;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ISet<int> _receiverCapabilities;
		private readonly ICategorizedLogger _logger;

		/// <summary>
		/// A null backing field marks a command that has not been created yet. Within this class,
		/// each field is handed to LazyInit only by its own property.
		/// </summary>
		private IRicGetCapabilitiesV1Command _getCapabilitiesV1Command = null;
		private IRicGetControlFlagsV1Command _getControlFlagsV1Command = null;
		private IRicGetControlFlagsV1aCommand _getControlFlagsV1aCommand = null;
		private IRicGetStatusV1Command _getStatusV1Command = null;
		private IRicNoOpV1Command _noOpV1Command = null;
		private IRicSetControlFlagsV1Command _setControlFlagsV1Command = null;
		private IRicSetControlFlagsV1aCommand _setControlFlagsV1aCommand = null;
		private IRicStartHeartRateSensorContinuousModeRequestV1Command _startHeartRateSensorContinuousModeRequestV1Command = null;
		private IRicStartHeartRateSensorOnDemandModeRequestV1Command _startHeartRateSensorOnDemandModeRequestV1Command = null;
		private IRicStartSpO2SensorOnDemandModeRequestV1Command _startSpO2SensorOnDemandModeRequestV1Command = null;
		private IRicStartTemperatureSensorOnDemandModeRequestV1Command _startTemperatureSensorOnDemandModeRequestV1Command = null;
		private IRicStopHeartRateSensorContinuousModeRequestV1Command _stopHeartRateSensorContinuousModeRequestV1Command = null;
		private IRicStopHeartRateSensorOnDemandModeRequestV1Command _stopHeartRateSensorOnDemandModeRequestV1Command = null;
		private IRicStopSpO2SensorOnDemandModeRequestV1Command _stopSpO2SensorOnDemandModeRequestV1Command = null;
		private IRicStopTemperatureSensorOnDemandModeRequestV1Command _stopTemperatureSensorOnDemandModeRequestV1Command = null;
		/// <summary>
		/// The backing fields for the internal commands, reached through the same lazy pattern as
		/// the public ones.
		/// </summary>
		private IInternalRicStartSensorModeRequestV1Command _internalStartSensorModeRequestV1Command = null;
		private IInternalRicStopSensorModeRequestV1Command _internalStopSensorModeRequestV1Command = null;
	}
}
