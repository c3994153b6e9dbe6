/*
 * Tracks the pairing state of one accessory slot across the left and right ear. A null side model
 * means that side has no slot, and a None accessory means an empty slot. Setting either side
 * through SetDeviceProperty also notifies every derived state property and PairedAccessory, so
 * bindings on those stay in step.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using PRINOZO.VirtualFitting.Features.Accessories;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  public class AccessorySlotViewModel : AccessoryItemViewModel
  {
    #region Members and Constructor

    public AccessorySlotViewModel(int slotIndex, FittingSide side, ICommand pairingCommand, ICommand unpairingCommand)
      : base(side, pairingCommand, unpairingCommand)
    {
      SlotIndex = slotIndex;
    }

    public int SlotIndex { get; }

    #endregion

    #region Properties

    /// <summary>
    /// For example, if left holds an accessory and right holds None, the slot is paired but not
    /// complete, so it is mixed. If both sides are null, it is unpaired and complete, so it is not
    /// mixed.
    /// </summary>
    public override bool IsMixedSlot => !IsUnpairedSlot && !IsSlotCompletelyPaired;

    public override bool IsUnpairedSlot => !IsPairedSlot;

    public override bool IsPairedSlot => IsPaired(LeftPairedAccessory) || IsPaired(RightPairedAccessory);

    /// <summary>
    /// A null side passes this check, so a slot with one side missing counts as complete when the
    /// other side is paired.
    /// </summary>
    public override bool IsSlotCompletelyPaired => IsPairedOrNotSupported(LeftPairedAccessory) && IsPairedOrNotSupported(RightPairedAccessory);

    #endregion

    #region Helpers

    private bool IsPaired(AccessoryPairingModel slot)
    {
      return slot != null && slot.StreamingAccessory != StreamingAccessory.None;
    }

    private bool IsPairedOrNotSupported(AccessoryPairingModel slot)
    {
      return slot == null || slot.StreamingAccessory != StreamingAccessory.None;
    }
    /// <summary>
    /// Any side other than Left returns the right model.
    /// </summary>
    public AccessoryPairingModel GetSlotViewModel(FittingSide side) => side == FittingSide.Left ? LeftPairedAccessory : RightPairedAccessory;

    public AccessoryPairingModel RightPairedAccessory
    {
      get => _rightPairedAccessory;
      set => SetDeviceProperty(ref _rightPairedAccessory, value);
    }

    public AccessoryPairingModel LeftPairedAccessory
    {
      get => _leftPairedAccessory;
      set => SetDeviceProperty(ref _leftPairedAccessory, value);
    }

    /// <summary>
    /// Uses the left model when it holds an accessory; otherwise returns the right model, which may
    /// itself be null or hold None.
    /// </summary>
    public AccessoryPairingModel PairedAccessory => LeftPairedAccessory != null && LeftPairedAccessory.StreamingAccessory != StreamingAccessory.None ? LeftPairedAccessory : RightPairedAccessory;

    protected bool SetDeviceProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
      // The derived notifications are raised whatever SetProperty returns, even when the value did
      // not change.
      var result = SetProperty(ref storage, value, propertyName);
      OnPropertyChanged(nameof(PairedAccessory));
      OnPropertyChanged(nameof(IsMixedSlot));
      OnPropertyChanged(nameof(IsUnpairedSlot));
      OnPropertyChanged(nameof(IsPairedSlot));
      OnPropertyChanged(nameof(IsSlotCompletelyPaired));
      return result;
    }

    #endregion

    #region Members

    private AccessoryPairingModel _rightPairedAccessory;
    private AccessoryPairingModel _leftPairedAccessory;

    #endregion
  }
}
