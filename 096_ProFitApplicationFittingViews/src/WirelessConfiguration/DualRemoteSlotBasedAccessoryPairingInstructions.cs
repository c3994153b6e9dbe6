namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  /// <summary>
  /// Instructions for a category of device that allows for a dual remote (i.e. double-press capable remote), and therefore may have two different
  /// remote objects to display instructions for.  The 'Remote1' and 'Remote2' values will be used to display the correct images
  /// and behavior for the remote buttons, depending on whether or not a single remote or dual remote pair is paired.
  /// </summary>
  public class DualRemoteSlotBasedAccessoryPairingInstructions : IAccessoryPairingInstructions
  {
    /// <summary>
    /// Remote1 and Remote2 hold separate instructions for the two remotes of a double-press capable
    /// pair.
    /// </summary>
    public DualRemoteSlotBasedAccessoryPairingInstructions(string categoryName, AccessoryPairingInstructions remote1PairingInstructions,
      AccessoryPairingInstructions remote2PairingInstructions)
    {
      CategoryName = categoryName;
      Remote1 = remote1PairingInstructions;
      Remote2 = remote2PairingInstructions;
    }

    /// <summary>
    /// Textual display name for the assistant device.
    /// </summary>
    public string CategoryName { get; }

    public AccessoryPairingInstructions Remote1 { get; }

    public AccessoryPairingInstructions Remote2 { get; }
  }
}
