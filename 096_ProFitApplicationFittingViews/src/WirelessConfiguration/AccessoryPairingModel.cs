using ProFit.Controls.General.WPF;
using PRINOZO.VirtualFitting.Features.Accessories;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  /// <summary>
  /// One pairing slot's state for one ear, built from a live accessory or from an accessory type
  /// alone.
  /// </summary>
  public class AccessoryPairingModel
  {
    /// <summary>
    /// Creates assistant device pairing information.
    /// </summary>
    /// <param name="deviceSlotIndex"> The slot where device is stored; this index is used when unpairing the device during setup.</param>
    /// <param name="accessory">the assistant device object.</param>
    /// <param name="streamingEqualizerViewModel">An optional view model that allows presentation of a streaming equalizer adjustment change for binaural devices.</param>
    public AccessoryPairingModel(int? deviceSlotIndex, IBluetoothStreamingAccessory accessory, BinauralOptionAdjustmentCompositeViewModel streamingEqualizerViewModel)
    {
      Accessory = accessory;
      DeviceSlotIndex = deviceSlotIndex;
      // A null accessory leaves the default StreamingAccessory value, which can make the slot read
      // as unpaired.
      StreamingAccessory = accessory?.StreamingAccessory ?? default;
      StreamingEqualizerViewModel = streamingEqualizerViewModel;
    }

    /// <summary>
    /// Creates assistant device pairing information.
    /// </summary>
    /// <param name="deviceSlotIndex"> The slot where device is stored; this index is used when unpairing the device during setup.</param>
    /// <param name="accessoryType">the type of assistant device.</param>
    /// <param name="streamingEqualizerViewModel">An optional view model that allows presentation of a streaming equalizer adjustment change for binaural devices.</param>
    public AccessoryPairingModel(int? deviceSlotIndex, StreamingAccessory accessoryType, BinauralOptionAdjustmentCompositeViewModel streamingEqualizerViewModel)
    {
      // With this overload only the type is known, so Accessory is always null.
      Accessory = null;
      DeviceSlotIndex = deviceSlotIndex;
      StreamingAccessory = accessoryType;
      StreamingEqualizerViewModel = streamingEqualizerViewModel;
    }

    /// <summary>
    /// The full instance of the accessory object.
    /// </summary>
    public IBluetoothStreamingAccessory Accessory { get; }

    /// <summary>
    /// The type of accessory.
    /// </summary>
    public StreamingAccessory StreamingAccessory { get; }

    /// <summary>
    /// The slot where device is stored; this index is used when unpairing the device during setup.
    /// </summary>
    public int? DeviceSlotIndex { get; }

    /// <summary>
    /// Returns whether or not a device is paired at the current slot.
    /// </summary>
    public bool IsPaired => StreamingAccessory != StreamingAccessory.None;

    /// <summary>
    /// This can be null when streaming equalizers are not supported.
    /// </summary>
    public BinauralOptionAdjustmentCompositeViewModel StreamingEqualizerViewModel { get; }
  }
}
