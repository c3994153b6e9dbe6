/*
 * Presents one communications manager to the application through several service interfaces. The
 * constructor builds a side adapter for each of the manager's left and right device models and
 * subscribes to their events. Those events are re-raised here as events carrying the side that
 * fired them. GetInterface hands back this same object cast to the requested interface, while
 * GetSideInterface routes to one of the two side adapters. Fitting, audiometer and
 * remote-programming calls are forwarded to the manager, the communications UI, the controller or
 * the application singleton. Dispose reverses the subscriptions, disposes both side adapters and
 * swaps in a new empty pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using Shared.Framework.Components;

namespace ProFit.Application.MVC
{
    public class CommunicationsAdapter : ICommunicationsServiceProvider, IDisposable, IConnectionStatusServices, IFittingServices, 
        IAudiometerServices, ITimeConstantsServices
    {
        private readonly ICommunicationsController _commController;
        private readonly ICommunicationsUI _communicationsUi;
        private readonly ProFit.Framework.Communications.RemoteDeviceConnection.IRemoteDevicesInformationProvider _remoteDevicesInformationProvider;
        private readonly IBeginInvoke _beginInvoke;
        private readonly ProFit.Framework.Components.IBasicLog _log;
        /// <summary>
        /// Filled in the constructor, indexed by Side in every lookup, and replaced by a new empty
        /// pair once Dispose has disposed both adapters.
        /// </summary>
        private IReadOnlyPair<SideCommunicationsAdapter> _sideCommServices;

        /// <summary>
        /// Exported through MEF as ICommunicationsManager, so parts composed with this adapter can
        /// import the same manager it wraps.
        /// </summary>
        [Export]
        public ICommunicationsManager CommunicationsManager { get; }

        /// <summary>
        /// The adapter over one communications manager: a side adapter for each side's device model, whose connection
        /// status and initial-read events it forwards (written from the factory that calls it and from Dispose, which
        /// undoes it), and the remote devices of the cloud session the application holds, when it holds one (none while remote
        /// programming is unsupported).
        /// </summary>
        public CommunicationsAdapter(ICommunicationsManager communicationsManager, ICommunicationsController commController, ICommunicationsUI communicationsUi, IBeginInvoke beginInvoke)
        {
            CommunicationsManager = communicationsManager.ThrowIfNull("communicationsManager");
            _commController = commController;
            _communicationsUi = communicationsUi;
            _beginInvoke = beginInvoke;
            _log = BasicLogManager.GetLogger(typeof(CommunicationsAdapter));
            // Null when the application has no cloud remote session manager; StartRemoteFitting
            // passes this value to the UI either way.
            _remoteDevicesInformationProvider = AppController.Instance.CloudRemoteSessionManager is { } cloudRemoteSessionManager
                ? new ProFit.Framework.Communications.RemoteDeviceConnection.RemoteDevicesInformationProvider(cloudRemoteSessionManager) : null;
            _sideCommServices = new Pair<SideCommunicationsAdapter>(new SideCommunicationsAdapter(communicationsManager.GetDeviceModel(Side.Left)),
                new SideCommunicationsAdapter(communicationsManager.GetDeviceModel(Side.Right)));
            // Both handlers read the sender's Side, so they depend on the sender being one of
            // these side adapters.
            foreach (SideCommunicationsAdapter s in _sideCommServices)
            {
                s.InstrumentConnectionStatusChanged += SideServices_InstrumentConnectionStatusChanged;
                s.InitialReadCompleteChanged += SideServices_InitialReadCompleteChanged;
            }
        }

        public void Dispose()
        {
            foreach (SideCommunicationsAdapter s in _sideCommServices)
            {
                s.InstrumentConnectionStatusChanged -= SideServices_InstrumentConnectionStatusChanged;
                s.InitialReadCompleteChanged -= SideServices_InitialReadCompleteChanged;
                s.Dispose();
            }

            _sideCommServices = new Pair<SideCommunicationsAdapter>();
        }

        public T GetInterface<T>() where T : class
        {
            // Resolution is a plain cast, so GetInterface<IFittingServices>() returns this
            // instance itself. An interface this class does not implement throws an Exception
            // naming the type instead of returning null.
            var result = this as T;
            if (result == null)
                throw new Exception(string.Format(CultureInfo.InvariantCulture, 
                    "Interface {0} is not implemented by CommunicationsAdapter", typeof(T).Name));

            return result;
        }

        public T GetSideInterface<T>(Side side) where T : class
        {
            // Picks the side adapter for that side and leaves interface resolution to it.
            return _sideCommServices[side].GetInterface<T>();
        }

        public ISideCommunicationsServiceProvider CreateFittingInstrumentCommunicationsServiceProvider(object fittingInstrument)
        {
            // Null throws here; a non-null object that is not an IFittingInstrument reaches the
            // InvalidOperationException below.
            fittingInstrument.ThrowIfNull("fittingInstrument");
            IFittingInstrument instrument = fittingInstrument as IFittingInstrument;
            if (instrument != null)
                return new FittingInstrumentCommunicationsAdapter(_sideCommServices[instrument.Side], instrument, CommunicationsManager.GetDeviceModel(instrument.Side));

            throw new InvalidOperationException();
        }

        public CancelResult TryCancelStartFittingStateMachine()
        {
            return _communicationsUi.TryCancelStartFittingStateMachine();
        }

        /// <summary>
        /// Starts null, and Add and Remove take it by ref so they can replace it; the handler below
        /// therefore uses a null-conditional invoke.
        /// </summary>
        private WeakMulticastDelegate<InstrumentConnectionStatusChangedEventHandler> _instrumentConnectionStatusChanged;

        [WeakEvent("_instrumentConnectionStatusChanged")]
        public event InstrumentConnectionStatusChangedEventHandler InstrumentConnectionStatusChanged
        {
            add
            {
                WeakMulticastDelegate<InstrumentConnectionStatusChangedEventHandler>.Add(ref _instrumentConnectionStatusChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<InstrumentConnectionStatusChangedEventHandler>.Remove(ref _instrumentConnectionStatusChanged, value);
            }
        }
        private void SideServices_InstrumentConnectionStatusChanged(object sender, ProFit.Framework.Communications.Interfaces.InstrumentConnectionStatusEventArgs e)
        {
            // Converts the side adapter's event into this adapter's signature (its Side plus the
            // new status); nothing is raised while there are no subscribers.
            _instrumentConnectionStatusChanged?.Invoke((sender as SideCommunicationsAdapter).Side, e.NewStatus);
        }

        private WeakMulticastDelegate<InitialReadCompleteChangedEventHandler> _initialReadCompleteChanged;

        [WeakEvent("_initialReadCompleteChanged")]
        public event InitialReadCompleteChangedEventHandler InitialReadCompleteChanged
        {
            add
            {
                WeakMulticastDelegate<InitialReadCompleteChangedEventHandler>.Add(ref _initialReadCompleteChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<InitialReadCompleteChangedEventHandler>.Remove(ref _initialReadCompleteChanged, value);
            }
        }
        private void SideServices_InitialReadCompleteChanged(object sender, EventArgs e)
        {
            // Same conversion as for connection status, passing only the sender's Side.
            _initialReadCompleteChanged?.Invoke((sender as SideCommunicationsAdapter).Side);
        }

        #region IFittingServices Members

        public async Task TerminateFittingAsync(FittingSide side, bool shuttingDown)
        {
            await CommunicationsManager.TerminateFittingAsync(side, shuttingDown);
        }

        /// <summary>
        /// Checks each requested ear concurrently and returns the ears found disconnected, or
        /// None when all are still live.
        /// </summary>
        public async Task<FittingSide> VerifyIfAnySidesAreDisconnectedAsync(FittingSide sidesToCheck)
        {
            // Shared accumulator: each per-side task that finds a disconnection adds its side
            // here, and those tasks run on the thread pool at the same time.
            SideHelper disconnectedSide = new SideHelper();
            var sideCheckTasks = new List<Task>();
            // Starts one Task.Run check for each Side the iterator yields from sidesToCheck.
            foreach(var side in sidesToCheck.GetSingleDormerex2SideIterator())
                sideCheckTasks.Add(Task.Run(async () => await Task_DetermineIfSideIsDisconnectedAsync(side)));

            // Waits for every check; an exception from any of them propagates here, before live
            // disconnected mode is considered.
            await Task.WhenAll(sideCheckTasks);

            // For example, checking Left and Right with only Right failing leaves Right in the
            // accumulator, so only Right is forced into live disconnected mode and Right is
            // returned.
            if(disconnectedSide.Side != FittingSide.None)
            {
                _log.Debug($"Entering Live Disconnected Mode for side(s): {disconnectedSide.Side}");
                CommunicationsManager.ForceLiveDisconnectedMode(disconnectedSide.Side);
            }
            else
            {
                _log.Debug($"No sides were disconnected.");
            }

            return disconnectedSide.Side;

            async Task Task_DetermineIfSideIsDisconnectedAsync(Side side)
            {
                // The fitting instrument's own status service, looked up before the quick check
                // although only the slow check uses it.
                var conStatus = AppController.Instance.SessionController.FittingController.Model.FittingInstruments[
                    side].SideCommServices.GetInterface<IFittingInstrumentConnectionStatusServices>();

                var sideServices = _sideCommServices[side].GetInterface<ISideConnectionStatusServices>();
                // The quick check comes first: a side whose adapter reports it not connected or
                // not in fitting is marked at once. Only sides that pass it go on to the slower
                // verification against the hearing aid.
                if (!sideServices.IsInstrumentConnectedAndInFitting)
                {
                    _log.Debug($"Quick check for connection status of {side} returned false. Marking as disconnected.");
                    disconnectedSide.Add(side);
                }
                else if (!await conStatus.VerifyHearingAidIsConnectedInLiveFittingAsync())
                {
                    _log.Debug($"Slow check for connection status of {side} returned false. Marking as disconnected.");
                    disconnectedSide.Add(side);
                }
            }
        }
        #endregion

        #region IRemoteProgrammingServices members

        public ICloudPresetsManager CloudPresetsManager
        {
            // Read from the application singleton on every access, not cached.
            get { return AppController.Instance.CloudPresetsManager; }
        }

        public bool IsRemoteCloudProgrammingSupportedAndEnabled
        {
            // False when the application has no feature availability provider.
            get { return AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingEnabled ?? false; }
        }

        public void StartRemoteFitting()
        {
            // Both steps run in order inside InvokeNow. Non-fitting programmers are cleaned up
            // before the UI starts remote fitting with the remote devices provider, which is null
            // when there is no cloud session.
            _beginInvoke.InvokeNow(() =>
            {
                _commController.CleanupAllNonFittingProgrammers();
                _communicationsUi.StartRemoteFitting(_remoteDevicesInformationProvider, _beginInvoke);
            });
        }
        public bool IsRemoteFitting
        {
            // False when the programmer manager has no current programmer.
            get { return _commController.ProgrammerManager.CurrentProgrammer?.IsAnyRemoteFittingProgrammer ?? false; }
        }

        #endregion

        #region IAudiometerServices Members

        public IAudiometerManager GetAudiometerManager()
        {
            return CommunicationsManager.GetAudiometerManager();
        }

        #endregion

        #region ITimeConstantsServices Members

        /// <summary>
        /// Both time-constant calls return without doing anything.
        /// </summary>
        public void SetAidToFastTimeConstants(FittingSide side)
        {
        }

        public void RestoreAidToOriginalTimeConstants(FittingSide side)
        {
        }
        #endregion
    }
}
