/*
 * Tracks remote control pairing for one slot across both ears and derives the unpaired, paired,
 * mixed and completely paired states from the left and right remote models. Changing either side
 * through SetDeviceProperty notifies all derived states and PairedRemote again, while the image
 * source is a separate property. PairedRemotes lists the sides that hold a remote.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.Features.Accessories;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    /// <summary>
    /// A remote pairing slot for one ear pair; a side without a slot (null) or with an empty slot
    /// (NotSupported, the None the slots are made with) counts as not paired.
    /// </summary>
    public class RemoteSlotViewModel : PropertyChangedViewModel
    {
        #region Members and Constructor

        private RemotePairingModel _RightPairingRemote;
        private RemotePairingModel _LeftPairingRemote;
        private string _remoteControlImageSource;

        /// <summary>
        /// Slot index, side and pairing command are fixed here; only the two remote models and the
        /// image source change later.
        /// </summary>
        public RemoteSlotViewModel(int slotIndex, FittingSide side, ICommand pairingCommannd)
        {
            SlotIndex = slotIndex;
            Side = side;
            PairingCommand = pairingCommannd;
        }

        public int SlotIndex { get; }
        
        public FittingSide Side { get; }
        public ICommand PairingCommand { get; }
        /// <summary>
        /// For example, if left holds a remote and right is NotSupported, the slot is neither
        /// unpaired nor complete, so it is mixed. If left holds a remote and right is null, it is
        /// complete, so it is not mixed.
        /// </summary>
        public bool IsMixedSlot => !IsUnpairedSlot && !IsSlotCompletelyPaired;

        /// <summary>
        /// A side without a slot (null) counts as unpaired here but as paired in
        /// IsPairedOrNotSupported, so such a side can be unpaired and "completely paired" at once.
        /// </summary>
        public bool IsUnpairedSlot => IsUnpairedOrNotSuppored(LeftPairedRemote) && IsUnpairedOrNotSuppored(RightPairedRemote);

        /// <summary>
        /// True when at least one side is non-null and not NotSupported.
        /// </summary>
        public bool IsPairedSlot => !IsUnpairedSlot;

        public bool IsSlotCompletelyPaired => IsPairedOrNotSupported(LeftPairedRemote) && IsPairedOrNotSupported(RightPairedRemote);

        #endregion

        #region Helpers

        private bool IsUnpairedOrNotSuppored(RemotePairingModel slot)
        {
            return slot == null || slot.RemoteAccessory == BluetoothRemoteAccessory.NotSupported;
        }

        private bool IsPairedOrNotSupported(RemotePairingModel slot)
        {
            return slot == null || slot.RemoteAccessory != BluetoothRemoteAccessory.NotSupported;
        }

        public RemotePairingModel RightPairedRemote
        {
            get => _RightPairingRemote;
            set => SetDeviceProperty(ref _RightPairingRemote, value);
        }

        public RemotePairingModel LeftPairedRemote
        {
            get => _LeftPairingRemote;
            set => SetDeviceProperty(ref _LeftPairingRemote, value);
        }

        /// <summary>
        /// Uses the left remote when it holds one; otherwise returns the right model, which may be
        /// null or NotSupported.
        /// </summary>
        public RemotePairingModel PairedRemote => LeftPairedRemote != null && LeftPairedRemote.RemoteAccessory != BluetoothRemoteAccessory.NotSupported ? LeftPairedRemote : RightPairedRemote;

        protected bool SetDeviceProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Derived notifications are raised even when SetProperty reports no change, so the
            // derived properties are announced again on every set.
            var result = SetProperty(ref storage, value, propertyName);
            OnPropertyChanged(nameof(PairedRemote));
            OnPropertyChanged(nameof(IsMixedSlot));
            OnPropertyChanged(nameof(IsUnpairedSlot));
            OnPropertyChanged(nameof(IsPairedSlot));
            OnPropertyChanged(nameof(IsSlotCompletelyPaired));
            return result;
        }
        
        /// <summary>
        /// Lazy iterator that yields left before right, giving zero to two items. The checks run at
        /// enumeration time, so each enumeration reflects the current models.
        /// </summary>
        public IEnumerable<RemotePairingModel> PairedRemotes()
        {
            if (LeftPairedRemote != null && LeftPairedRemote.RemoteAccessory != BluetoothRemoteAccessory.NotSupported)
            {
                yield return LeftPairedRemote;
            }

            if (RightPairedRemote != null && RightPairedRemote.RemoteAccessory != BluetoothRemoteAccessory.NotSupported)
            {
                yield return RightPairedRemote;
            }
        }
        #endregion

        /// <summary>
        /// Not covered by SetDeviceProperty, so setting a remote model does not notify this
        /// property.
        /// </summary>
        public string RemoteControlImageSource
        {
            get => _remoteControlImageSource; set
            {
                SetProperty(ref _remoteControlImageSource, value);
            }
        }
    }
}
