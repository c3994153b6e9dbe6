/*
 * Exposes HearingAidIsLocked as a notifying property. It is true when any live instrument's device
 * model reports a lock code other than "0000". It is recomputed when a lock code changes, when the
 * undo stack changes and when an instrument's live/disconnected mode changes. A mode change also
 * rebinds, so newly available device models get subscribed. Dispose clears the flag and removes
 * all subscriptions.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;

namespace ProFit.Application.FittingLogicCore
{
    public class InstrumentHALockCodeWatch : PropertyChangedViewModel, IDisposable
    {
        private readonly Pair<IFittingInstrument> _instruments;
        private bool _hearingAidIsLocked;

        public InstrumentHALockCodeWatch(IFittingInstrument rightInstrument, IFittingInstrument leftInstrument)
        {
            // The pair is built left-first, although the constructor takes the right instrument
            // first.
            _instruments = new Pair<IFittingInstrument>(leftInstrument, rightInstrument);
            foreach (var instrument in _instruments)
            {
                instrument.LiveDisconnectedModeChanged += OnInstrumentConnectionChanged;
            }

            BindToLockCodeEvents();
            UpdateLockedStatus();
        }

        public bool HearingAidIsLocked
        {
            get => _hearingAidIsLocked;
            set => SetProperty(ref _hearingAidIsLocked, value);
        }

        private void OnInstrumentConnectionChanged(object sender, EventArgs e)
        {
            BindToLockCodeEvents();
            UpdateLockedStatus();
        }

        private void BindToLockCodeEvents()
        {
            foreach (var side in FittingSideExtensions.GetSingleDormerex2SideIterator(FittingSide.Binaural))
            {
                var deviceModel = GetDeviceModel(side);
                if (deviceModel != null)
                {
                    // Removing before adding leaves exactly one subscription per model and on the
                    // undo manager, however often rebinding runs.
                    deviceModel.HearingAidLockCodeChanged -= LockCodePositionChangeAttempted;
                    deviceModel.HearingAidLockCodeChanged += LockCodePositionChangeAttempted;
                }
            }

            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoMgr_UndoStackChanged;
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoMgr_UndoStackChanged;
        }

        private void LockCodePositionChangeAttempted(object o, EventArgs e)
        {
            UpdateLockedStatus();
        }

        private void UndoMgr_UndoStackChanged(object sender, EventArgs e)
        {
            UpdateLockedStatus();
        }

        private void UpdateLockedStatus()
        {
            var lockedStatus = false;
            foreach (Side side in SideHelper.BinauralSingleSideIterator)
            {
                // Sides that are not live are skipped. A missing instrument yields a null Source,
                // which also skips.
                if (_instruments[side]?.Source != FittingInstrumentSource.Live) continue;
                var deviceModel = GetDeviceModel(side);
                // "0000" counts as unlocked, and so does a missing device model. One locked side
                // is enough to report locked.
                if (deviceModel != null && deviceModel.HearingAidLockCode != "0000")
                {
                    lockedStatus = true;
                }
            }

            // Assigned through the property so that SetProperty handles change notification.
            HearingAidIsLocked = lockedStatus;
        }

        private IDeviceModel GetDeviceModel(Side side)
        {
            // Returns null when the instrument or its CommServices is missing.
            return _instruments[side]?.CommServices?.CommunicationsManager.GetDeviceModel(side);
        }

        public void Dispose()
        {
            // Cleared first so bindings see the unlocked state before teardown.
            HearingAidIsLocked = false;

            foreach (var side in FittingSideExtensions.GetSingleDormerex2SideIterator(FittingSide.Binaural))
            {
                _instruments[side].LiveDisconnectedModeChanged -= OnInstrumentConnectionChanged;
                var deviceModel = GetDeviceModel(side);
                if (deviceModel != null)
                {
                    deviceModel.HearingAidLockCodeChanged -= LockCodePositionChangeAttempted;
                }
                // Clearing the slot drops the reference, so GetDeviceModel returns null for this
                // side afterwards.
                _instruments[side] = null;
            }

            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoMgr_UndoStackChanged;
        }
    }
}
