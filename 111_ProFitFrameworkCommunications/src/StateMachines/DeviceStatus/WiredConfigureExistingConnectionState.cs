using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Connection;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
#pragma warning restore SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// The private state that configures a connection which already exists.
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.StateMachines.DeviceStatus.WiredDeviceState" />
    internal class WiredConfigureExistingConnectionState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {
        /// <summary>
        /// When null, the connection currently held by the device connection manager is configured
        /// instead.
        /// </summary>
        private readonly IProFitDeviceConnection _profitDeviceConnection;
        /// <summary>
        /// When null, the next state creates the firmware control instead of reusing this one.
        /// </summary>
        private readonly IFirmwareControl _firmwareControl;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredConfigureExistingConnectionState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="firmwareControl">The firmware control.</param>
        public WiredConfigureExistingConnectionState(IWiredDeviceStateMachine stateMachine, IProFitWiredDeviceConnection connection, IFirmwareControl firmwareControl)
            : base(stateMachine)
        {
            _profitDeviceConnection = connection;
            _firmwareControl = firmwareControl;
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <returns>
        /// The state that should be entered next.  A <see langword="null" /> value should be returned if no further state
        /// transitions are necessary.
        /// </returns>
        /// <exception cref="System.Exception">If an issue occurs connecting to the hearing aid.</exception>
        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Only wired connections are accepted; any other connection type becomes null and
            // throws below.
            var connection = ((_profitDeviceConnection ?? DeviceModel.DeviceConnectionManager.DeviceConnection) as IProFitWiredDeviceConnection);
            if(connection == null) throw new Exception("A connection should be established before entering this state.");
            if (connection.Protocol == null) throw new Exception("This state requires a Protocol to work.");

            // disable battery polling as soon as we have a connection
            connection.EnableBatteryStatusPolling(false);
            
            // A connection handed to this state is registered with the manager; one taken from the
            // manager is already registered.
            if (connection == _profitDeviceConnection)
            {
                await DeviceModel.DeviceConnectionManager.UpdateConnectionAsync(connection).ConfigureAwait(false);
            }

            // Live fitting mode is switched on before any firmware control or hearing aid
            // controller is created.
            await connection.Protocol.AsPiccoloProtocol().Services.Programming.Device.Audio.SetControlFlagsV1
                .SetControlFlagsAsync(true, AudSetControlFlagsV1ControlFlags.LiveFittingMode)
                .ConfigureAwait(false);

            if (_firmwareControl == null)
            {
                // FirmwareControl is not created
                return new WiredCreateFirmwareControlState(StateMachine);
            }
            try
            {
                // The firmware data must go to the device model that belongs to this machine's
                // communications manager.
                if (StateMachine.CommunicationsManager != DeviceModel.CommunicationsManager)
                {
                    throw new InvalidOperationException(
                       "Attempting to connect to wired aids on the wrong DeviceModel.");
                }
                await DeviceModel.SetDeviceDataFromDiscoveryAsync(_firmwareControl).ConfigureAwait(false);

                // Fitting types that need a hearing aid controller go on to create one; the others
                // only need discovery data.
                if (!StateMachine.CommunicationsManager.FittingType.FittingIsValidWithoutHearingAidController())
                {
                    // The fitting needs a hearing aid controller
                    return new WiredCreateHACState(StateMachine);
                }

            }
            catch (Exception ex)
            {
                // Failures are recorded on the device model rather than thrown, and the machine
                // still moves on to the delay state.
                DeviceModel.SetForFirmwareReadException(ex, false);
            }
            return new DelayBeforeNextWiredState(StateMachine);
       }
        #endregion
    }
}
