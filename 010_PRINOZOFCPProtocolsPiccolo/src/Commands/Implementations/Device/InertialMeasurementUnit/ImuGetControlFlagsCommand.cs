/*
 * Reads the inertial measurement unit control flags. The injected factory builds the command, and
 * the injected processor runs it. Its task is handed back unchanged. CommandCode and
 * CapabilityBitIndex are read through from the same factory, so this class stores no values of its
 * own.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

    /// <summary>Provides an implementation of the Imu get control flags command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetControlFlagsV1 instead.")]
    public class ImuGetControlFlagsCommand : IImuGetControlFlagsCommand
    {
        #region Private Fields

        /// <summary>
        /// Nothing in this class assigns either readonly field. If one is still null when a member
        /// runs, that member throws NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IImuGetControlFlagsCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public Task<ImuControlFlags> GetControlFlagsAsync()
        {
            // The method is not async, so an exception thrown by CreateCommand reaches the caller
            // directly rather than inside the returned task.
            IPiccoloCommand<ImuControlFlags> cmd = this._commandFactory.CreateCommand();

            return this._commandProcessor.ExecuteCommandAsync(cmd);
        }

        #endregion
    }
}
