using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    /// <summary>
    /// Accessory slot indices count only the pairable accessories, and remote slot indices count
    /// only the pairable remotes, so the two index ranges are independent and bounded by
    /// AccessorySlotCount and RemoteSlotCount. GetPairedAccessoryForSlot returns Unknown for an
    /// unpaired slot rather than failing. The CheckIf methods keep what they detect in memory, so
    /// their results depend on earlier calls in the same session. Pairing changes are reported
    /// through two separate events, one for streaming accessories and one for remotes.
    /// </summary>
    public interface IBleAccessoriesSubFeature
    {
        #region Pairable Devices - Mobile Accessories

        /// <summary>
        ///     Gets the mobile accessories that can be paired with the CROS device.
        /// </summary>
        IReadOnlyList<IBluetoothStreamingAccessory> StreamingAccessories { get; }

        #endregion

        #region Pairable Devices - Remote Accessories

        /// <summary>
        ///     Gets the remote accessories that can be paired with the CROS device.
        /// </summary>
        IReadOnlyList<IBluetoothRemoteAccessory> RemoteAccessories { get; }

        #endregion

        #region Pairable Devices - Pairing Status

        /// <summary>
        ///     Gets a value indicating if the CROS device has a specific pair-able or auto-connect accessory paired.
        /// </summary>
        /// <param name="accessory">The accessory to be paired.</param>
        /// <returns>True if the accessory is paired with the CROS device.</returns>
        bool IsAccessoryPaired(StreamingAccessory accessory);

        /// <summary>
        ///     Gets the accessory that is currently paired with the slot at the given index, or <see cref="StreamingAccessory.Unknown"/> if not paired.
        /// </summary>
        /// <param name="slotIndex">The accessory slot index, relative to ordering of the pairable accessories.</param>
        /// <returns>The accessory currently paired with the slot, or <see cref="StreamingAccessory.Unknown"/> if not paired.</returns>
        StreamingAccessory GetPairedAccessoryForSlot(int slotIndex);

        /// <summary>
        ///     Gets a value indicating if the Remote Control is paired on the device.
        /// </summary>
        bool IsRemoteControlPaired { get; }

        /// <summary>
        ///     Gets a value indicating if the Nuance Table Mic is paired on the device.
        /// </summary>
        bool IsNuanceTableMicPaired { get; }

        /// <summary>
        ///     Gets the remote type that is currently paired with the SPOT.
        /// </summary>
        /// <param name="slotIndex">The accessory slot index, relative to ordering of the pairable remotes.</param>
        /// <returns>The remote type currently paired with the SPOT.</returns>
        BluetoothRemoteAccessory GetPairedRemoteForSlot(int slotIndex);

        #endregion

        #region Pairable Devices - Properties

        /// <summary>
        ///     Gets the number of accessory slots available.
        /// </summary>
        int AccessorySlotCount { get; }

        /// <summary>
        ///     Gets the number of remote slots available.
        /// </summary>
        int RemoteSlotCount { get; }

        /// <summary>
        ///     Gets a value indicating if the device supports Distinguishing of different remote control types.
        /// </summary>
        bool SupportsDistinguishingRemoteControlTypes { get; }

        #endregion

        #region Pairable Devices - Methods

        /// <summary>
        ///     Clears all pairing information from all accessory slots.
        /// </summary>
        void ClearAllStreamingAccessorySlotsPairingInfoData();

        /// <summary>
        ///     Clears the pairing information for one accessory slot.
        /// </summary>
        /// <param name="slotIndex">Accessory Slot index</param>
        void UnpairStreamingAccessorySlot(int slotIndex);

        #endregion

        #region Pairable Devices - Events

        /// <summary>
        ///     Raised when a new accessory is connected.
        /// </summary>
        event System.EventHandler<PairingStatusChangedEventArgs> StreamingAccessoryPairingStatusChanged;

        /// <summary>
        ///     Raised when a remote is connected.
        /// </summary>
        event System.EventHandler<PairingStatusChangedEventArgs> RemotePairingStatusChanged;

        #endregion

        #region Pairable Devices - Check Methods
        /// <summary>
        ///     Determines and memorizes (in-memory) if a new streaming accessory was paired.
        /// </summary>
        /// <returns>True if a newly paired streaming accessory was detected.</returns>
        bool CheckIfNewStreamingAccessoryPaired();

        /// <summary>
        ///     Determines and memorizes (in-memory) if a new remote control was paired.
        /// </summary>
        /// <returns>True if a newly paired remote control was detected.</returns>
        bool CheckIfNewRemoteControlPaired();

        /// <summary>
        ///     Determines and memorizes (in-memory) if the remote control has been replaced
        /// </summary>
        /// <returns>True if the remote control was replaced.</returns>
        bool CheckIfRemoteControlWasReplaced();

        /// <summary>
        ///     Determines and memorizes (in-memory) if the streaming accessory has been replaced
        /// </summary>
        /// <returns>True if the streaming accessory was replaced.</returns>
        bool CheckIfStreamingAccessoryWasReplaced();
        #endregion

        #region Accessory Equalizer or Tone Features

        /// <summary>
        ///     Gets the position adjustment for the Phone streaming equalizer.
        /// </summary>
        /// <remarks>This applies to streaming to any StreamingAccessory</remarks>
        IAdjustment<AccessoryEqualizerPosition> PhoneEqualizerAdjustment { get; }

        /// <summary>
        ///     Gets the position adjustment for the iPhone streaming equalizer.
        /// </summary>
        /// <remarks>Includes iPhone calls and FaceTime</remarks>
        IAdjustment<AccessoryEqualizerPosition> ApplePhoneCallStreamingEqualizerAdjustment { get; }

        /// <summary>
        ///     Gets the position adjustment for the Mini Remote Mic tone.
        /// </summary>
        IAdjustment<AccessoryEqualizerPosition> MiniRemoteMicStreamingEqualizerAdjustment { get; }

        /// <summary>
        ///     Gets the position adjustment for the Nuance streaming equalizer.
        /// </summary>
        IAdjustment<AccessoryEqualizerPosition> NuanceStreamingEqualizerAdjustment { get; }

        /// <summary>
        ///     Gets the position adjustment for the Remote Mic streaming equalizer.
        /// </summary>
        IAdjustment<AccessoryEqualizerPosition> RemoteMicStreamingEqualizerAdjustment { get; }

        /// <summary>
        ///     Gets the position adjustment for the Tv streaming equalizer.
        /// </summary>
        IAdjustment<AccessoryEqualizerPosition> TvStreamingEqualizerAdjustment { get; }
        #endregion
    }
}
