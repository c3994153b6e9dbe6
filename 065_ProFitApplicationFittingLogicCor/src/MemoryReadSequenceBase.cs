using System;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.ComponentFramework;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Base implementation of a memory read sequence for fitting
    /// </summary>
    public abstract class MemoryReadSequenceBase : IDisposable
    {
        ///<summary>
        /// The side that is currently being encountered in InitialReadCompleteChanged() state
        ///</summary>
        private SideHelper _ListenToCommEventsSide = new SideHelper();

        ///<summary>
        /// For sides being read, to get to the instrument
        ///</summary>
        protected abstract IFittingInstrument GetFittingInstrument(Side side);

        ///<summary>
        /// CS - for communications
        ///</summary>
        protected ICommunicationsServiceProvider CommServices { get; private set; }

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="commServices"></param>
        public MemoryReadSequenceBase(ICommunicationsServiceProvider commServices)
        {
            // Stored once and never replaced; every subscribe and unsubscribe below resolves
            // IConnectionStatusServices through this provider.
            this.CommServices = commServices;
        }

        #region State Management

        /// <summary>
        /// Called to listen for InitialReadComplete events for the passed in FittingInstrument
        /// </summary>
        protected void StartListeningForCommunicationEvents()
        {
            // Clears every tracked side and unsubscribes first, so repeated calls never add the
            // handler twice and sides from an earlier start do not linger.
            StopListeningForAllCommunicationEvents();
            foreach (Side side in SideHelper.BinauralSingleSideIterator)
            {
                IFittingInstrument instrument = GetFittingInstrument(side);
                // Only live instruments produce InitialReadComplete events worth waiting for; null
                // or non-live sides are never tracked.
                if (instrument != null && instrument.Source == FittingInstrumentSource.Live)
                {
                     _ListenToCommEventsSide.Add(side);
                }
            }

            // The handler is attached only when at least one side is tracked, so a session with no
            // live instrument never subscribes.
            if (!_ListenToCommEventsSide.IsNone)
            {
                CommServices.GetInterface<IConnectionStatusServices>().InitialReadCompleteChanged += new InitialReadCompleteChangedEventHandler(CommunicationsMgr_InitialReadCompleteChanged);
            }
        }

        ///<summary>
        /// Called to stop listening to all InitialReadComplete events
        ///</summary>
        protected void StopListeningForAllCommunicationEvents()
        {
            // Both sides are removed one at a time, leaving the tracker empty so the IsNone check
            // below always detaches the handler.
            _ListenToCommEventsSide.Remove(Side.Left);
            _ListenToCommEventsSide.Remove(Side.Right);
            if (_ListenToCommEventsSide.IsNone)
            {
                // Removing a delegate that was never added does nothing, so this is harmless when
                // StartListeningForCommunicationEvents found no live side.
                CommServices.GetInterface<IConnectionStatusServices>().InitialReadCompleteChanged -= new InitialReadCompleteChangedEventHandler(CommunicationsMgr_InitialReadCompleteChanged);
            }
        }

        ///<summary>
        /// For a single side, stop listening to InitialReadComplete events
        ///</summary>
        protected void StopListeningForCommunicationEvents(Side side)
        {
            // The handler stays attached while the other side is still tracked; it is detached
            // only once no side remains.
            _ListenToCommEventsSide.Remove(side);
            if (_ListenToCommEventsSide.IsNone)
            {
                CommServices.GetInterface<IConnectionStatusServices>().InitialReadCompleteChanged -= new InitialReadCompleteChangedEventHandler(CommunicationsMgr_InitialReadCompleteChanged);
            }
        }

        /// <summary>
        /// Event handler for CommunicationsMgr
        /// </summary>
        /// <param name="side"></param>
        private void CommunicationsMgr_InitialReadCompleteChanged(Side side)
        {
            // Called for every side that raises the event, including sides not tracked here;
            // overrides must check the side themselves.
            InitialReadCompleteChanged(side);
        }

        /// <summary>
        /// Event handler for when Initial Read State changes
        /// </summary>
        /// <param name="side"></param>
        protected virtual void InitialReadCompleteChanged(Side side)
        {            
        }

        ///<summary>determines if we slipped and missed a live read request - mostly done as a precautionary guard measure as we cannot reproduce this issue</summary>
        protected ReadPendingState GetFeatureCommandReadPendingState(Side side)
        {
            // A null instrument skips every check and falls through to Undefined.
            IFittingInstrument instrument = GetFittingInstrument(side);
            if (instrument != null)
            {
                // Non-live sources read no memory from hardware, so nothing can be pending.
                if (instrument.Source != FittingInstrumentSource.Live)
                {
                    return ReadPendingState.NoReadsPending;
                }

                // A live instrument that is not connected cannot report its read state.
                if (instrument.Source == FittingInstrumentSource.Live && !instrument.SideCommServices.GetInterface<ISideConnectionStatusServices>().InstrumentIsConnected)
                {
                    return ReadPendingState.CannotDetermine;
                }

                // Connected but unable to communicate gives the same CannotDetermine result.
                if (!instrument.CanCommunicateWithLiveInstrument)
                {
                    return ReadPendingState.CannotDetermine;
                }

                // Only reached by a live, connected instrument that can communicate.
                if (instrument.Source == FittingInstrumentSource.Live)
                {
                    return ReadPendingState.NoReadsPending;
                }
            }

            return ReadPendingState.Undefined;
        }

        #endregion

        #region IMemoryReadSequence Members

        /// <summary>
        /// Side whose instrument is being listened to for communication events
        /// </summary>
        public FittingSide SideBeingListenedToForCommunicationEvents
        {
            // Reports which sides are still tracked, moving to none as
            // StopListeningForCommunicationEvents removes them.
            get { return _ListenToCommEventsSide.Side; }
        }

        ///<summary>
        /// Cleanup resources
        ///</summary>
        public virtual void Dispose()
        {
            // Detaches the event handler so the communications service holds no reference to this
            // instance after disposal.
            StopListeningForAllCommunicationEvents();
        }
        #endregion //IMemoryReadSequence Members
    }
}
