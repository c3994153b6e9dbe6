/*
 * Waits until every single side covered by a fitting side has an instrument connected and in
 * fitting, then unsubscribes and calls the supplied SideOperation with that fitting side. The
 * constructor subscribes to the initial-read and connection-status events before checking, so the
 * callback can run before construction finishes. Each event for a watched side repeats the check.
 * Subclasses can hook into binding and unbinding and can decide whether a side with no hearing aid
 * counts as ready.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    public class InstrumentIsReadyListener
    {
        private readonly SideOperation _instrumentReadyOperation;
        private readonly FittingSide _sideWaitingForReadComplete;
        private readonly ICommunicationsServiceProvider _commServices;

        public InstrumentIsReadyListener(FittingSide side, ICommunicationsServiceProvider commServices, SideOperation instrumentReady)
        {
            _sideWaitingForReadComplete = side;
            _instrumentReadyOperation = instrumentReady;
            _commServices = commServices;
            // Binding before the first check means a read that completes between the two still
            // raises an event that is handled.
            BindToCommEvents();
            CheckInstrumentReady();
        }

        private void BindToCommEvents()
        {
            OnBindToCommEvents();
            _commServices.GetInterface<IConnectionStatusServices>().InitialReadCompleteChanged += ConnectionStatusServices_InitialReadCompleteChanged;
            _commServices.GetInterface<IConnectionStatusServices>().InstrumentConnectionStatusChanged += ConnectionStatusServices_InstrumentConnectionStatusChanged;
        }

        private void UnbindFromCommEvents()
        {
            _commServices.GetInterface<IConnectionStatusServices>().InitialReadCompleteChanged -= ConnectionStatusServices_InitialReadCompleteChanged;
            _commServices.GetInterface<IConnectionStatusServices>().InstrumentConnectionStatusChanged -= ConnectionStatusServices_InstrumentConnectionStatusChanged;
            OnUnbindFromCommEvents();
        }

        protected virtual void OnBindToCommEvents() { }
        protected virtual void OnUnbindFromCommEvents() { }

        private void ConnectionStatusServices_InstrumentConnectionStatusChanged(Side side, InstrumentConnectionStatus status)
        {
            if (_sideWaitingForReadComplete.IsSideIncluded(side) && status == InstrumentConnectionStatus.Disconnected)
            {
                // A disconnect on a watched side removes all subscriptions before re-checking, so
                // only this immediate check can still fire the callback.
                UnbindFromCommEvents();
                CheckInstrumentReady();
            }
        }

        private void ConnectionStatusServices_InitialReadCompleteChanged(Side side)
        {
            if (_sideWaitingForReadComplete.IsSideIncluded(side))
            {
                CheckInstrumentReady();
            }
        }
        private void CheckInstrumentReady()
        {
            // Stops at the first side that is not ready and leaves the rest to a later event.
            foreach (Side side in new SideHelper(_sideWaitingForReadComplete).SingleDormerex2SideIterator)
            {
                if (!CheckInstrumentReady(side))
                {
                    return;
                }
            }
            // Unsubscribes before calling back so later events cannot trigger the operation again.
            UnbindFromCommEvents();
            _instrumentReadyOperation(_sideWaitingForReadComplete);
        }

        private bool CheckInstrumentReady(Side side)
        {
            if (_commServices.GetSideInterface<ISideConnectionServices>(side).VirtualHearingAid == null)
            {
                // No hearing aid on this side: whether that counts as ready is decided by TreatNullInstrumentAsReady.
                return TreatNullInstrumentAsReady;
            }

            // A present aid counts as ready only when it is both connected and in fitting.
            return _commServices.GetSideInterface<ISideConnectionStatusServices>(side).IsInstrumentConnectedAndInFitting;
        }

        /// <summary>
        /// Defaults to true; a subclass returning false makes a side with no aid hold back the
        /// callback.
        /// </summary>
        protected virtual bool TreatNullInstrumentAsReady
        {
            get { return true; }
        }
    }
}
