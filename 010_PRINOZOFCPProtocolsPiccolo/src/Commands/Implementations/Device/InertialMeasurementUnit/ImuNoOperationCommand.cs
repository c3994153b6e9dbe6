/*
 * Sends the inertial measurement unit no-operation command. The injected factory builds a command
 * whose response type is INullResponse, and the injected processor executes it. The response is
 * dropped, and only completion or failure reaches the caller. CommandCode and CapabilityBitIndex
 * are forwarded from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

    /// <summary>Provides an implementation of the Imu no operation command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.NoOpV1 instead.")]
    public class ImuNoOperationCommand : IImuNoOperationCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither dependency field is assigned here. Any member used while they are null throws
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IImuNoOperationCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task RunImuNoOperationCommandAsync()
        {
            IPiccoloCommand<INullResponse> cmd = this._commandFactory.CreateCommand();

            // Because the method is async, a failure in the processor's task is rethrown here and
            // surfaces through the task this method returns.
            _ = await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
