/*
 * Starts an inertial measurement unit sensor. The sensor type, mode and sample count go unchanged
 * to the injected factory, which builds a command with an integer response. The injected processor
 * executes that command and its integer result is awaited and returned. Command code and
 * capability bit index come from the same factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.IntertialMeasurementUnit
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.IntertialMeasurementUnit;

    /// <summary>Provides an implementation of the start imu sensor command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StartSensorModeRequestV1 instead.")]
    public class StartImuSensorCommand : IStartImuSensorCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Calls made while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IStartImuSensorCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<int> StartImuSensorAsync(ImuSensorType type, ImuSensorMode mode, int numberOfSamples)
        {
            // No argument is checked here, so a zero or negative numberOfSamples reaches the
            // factory as given. Any limit is left to the factory.
            IPiccoloCommand<int> cmd =
                this._commandFactory.CreateCommand(type, mode, numberOfSamples);

            // Exceptions from the factory or the processor are delivered through the returned
            // task, because the method is async.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
