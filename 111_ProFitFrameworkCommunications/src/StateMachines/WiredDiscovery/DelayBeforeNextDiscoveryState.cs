/*
 * Holds the wired discovery machine in a waiting state while a device stays connected, and keeps
 * the bad-cable flag in the shared discovery data in step with the current connection. EnterAsync
 * subscribes to the connection's change and drop events, refreshes the data once, then waits on a
 * reset event that only a dropped connection or cancellation ends. After the wait it unsubscribes
 * and picks the next state: the disconnected state only when the programmer is Ready and the
 * connection is missing or closed, otherwise none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using PRINOZO.Common.ComponentFramework;
using ProFit.Framework.Configuration;
using PRINOZO.Common.Parameters;


namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    public class DelayBeforeNextDiscoveryState : WiredDiscoveryState
    {
        /// <summary>
        /// Created fresh on each entry and cleared on exit; the drop handler sets it through a null
        /// check, so a drop event raised after exit does nothing.
        /// </summary>
        private AsyncManualResetEvent _waitHandle;

        #region Constructor

        public DelayBeforeNextDiscoveryState(IWiredDiscoveryStateMachineWithDeviceData stateMachine)
            : base(stateMachine)
        {
        }

        #endregion

        #region Private methods

        public override async Task<IWiredDiscoveryState> EnterAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }
            // Starts unset, so the wait below blocks until a drop or cancellation.
            _waitHandle = new AsyncManualResetEvent(false);

            var currentConnection = StateMachine.CurrentConnection;
            currentConnection.ConnectionChanged += OnConnectionChanged;
            currentConnection.ConnectionDropped += OnConnectionDropped;

            UpdateDiscoveryData();

            try
            {
                // Cancellation surfaces as OperationCanceledException; it is swallowed so the
                // handlers below are still removed and the result is worked out from the token.
                await _waitHandle.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            

            // Unsubscribes from the captured connection object rather than
            // StateMachine.CurrentConnection, so the handlers come off the object they were added
            // to even if the machine's connection was replaced meanwhile.
            currentConnection.ConnectionChanged -= OnConnectionChanged;
            currentConnection.ConnectionDropped -= OnConnectionDropped;
            _waitHandle = null;

            return GetReturnValue(cancellationToken.IsCancellationRequested);
        }

        private void OnConnectionChanged(object sender, EventArgs e)
        {
            UpdateDiscoveryData();
        }

        private void OnConnectionDropped(object sender, EventArgs e)
        {
            
            _waitHandle?.Set();
        }

        private IWiredDiscoveryState GetReturnValue(bool isCancelled)
        {
            if (isCancelled)
            {
                return null;
            }

            // A programmer that is not Ready takes precedence over a closed connection, so the
            // machine gets no next state rather than the disconnected state.
            if(StateMachine.ProgrammerStateMachine.ProgrammerStatus != ProgrammerConnectionStatus.Ready)
            {
                return null;
            }
            if (StateMachine.CurrentConnection == null || StateMachine.CurrentConnection.IsClosed)
            {
                return new DiscoveredAidDisconnectedState(StateMachine);
            }

            return null;
        }

        private void UpdateDiscoveryData()
        {
            var discoveryData = StateMachine.CommunicationsManager.GetWiredAidDiscoveryData(StateMachine.Side);

            // Only data whose discovery status is Supported carries the flag; missing data leaves
            // everything untouched.
            if (discoveryData is null || discoveryData.DiscoveryStatus != AidDiscoveryStatus.Supported)
            {
                return;
            }

            // The flag is only ever raised here, never cleared: a null or false value on the
            // connection leaves the stored data as it is, and the data is written back only when
            // the stored flag is not already true.
            if (StateMachine.CurrentConnection.IsBadCableDetected.GetValueOrDefault())
            {
                if (!discoveryData.IsBadCableDetected.GetValueOrDefault())
                {
                    discoveryData.IsBadCableDetected = true;
                    StateMachine.CommunicationsManager.SetWiredAidDiscoveryData(StateMachine.Side, discoveryData);
                }
            }
        }

        #endregion
    }
}
