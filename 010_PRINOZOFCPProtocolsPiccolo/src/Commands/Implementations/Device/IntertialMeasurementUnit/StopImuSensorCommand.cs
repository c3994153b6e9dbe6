/*
 * Stops an inertial measurement unit sensor for a given sensor type and mode. The injected factory
 * builds a command with an integer response from those two values. The injected processor executes
 * it, and the integer is awaited and returned to the caller. CommandCode and CapabilityBitIndex
 * come from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.IntertialMeasurementUnit
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.IntertialMeasurementUnit;

    /// <summary>Provides an implementation of the stop imu sensor command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StopSensorModeRequestV1 instead.")]
    public class StopImuSensorCommand : IStopImuSensorCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IStopImuSensorCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<int> StopImuSensorAsync(ImuSensorType type, ImuSensorMode mode)
        {
            // Type and mode are passed without checks. Validation, if any, happens in the factory.
            IPiccoloCommand<int> cmd =
                this._commandFactory.CreateCommand(type, mode);

            // Being async, the method places any exception from command creation or execution into
            // its returned task.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
