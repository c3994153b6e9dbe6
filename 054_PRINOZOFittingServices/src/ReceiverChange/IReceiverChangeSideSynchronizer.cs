/*
 * Declares a holder of an optional binaural synchronization key and a call that saves virtual
 * hearing aid state under a given key.
 */
using System;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.Fitting.Services.ReceiverChange
{
    public interface IReceiverChangeSideSynchronizer
    {
        Guid? BinauralSynchronizationKey { get; }
        void SaveVirtualHearingAidState(Guid binauralSyncKey, IVirtualHearingAidFactory virtualHearingAidFactory);
    }
}
