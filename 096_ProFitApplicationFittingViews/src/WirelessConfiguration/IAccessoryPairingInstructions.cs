namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  /// <summary>
  /// Pairing instructions shown for one accessory or one category of accessories; the view picks the template by the
  /// implementing type (AccessoryPairingInstructions, DualRemoteSlotBasedAccessoryPairingInstructions).
  /// </summary>
  public interface IAccessoryPairingInstructions
  {
  }
}
