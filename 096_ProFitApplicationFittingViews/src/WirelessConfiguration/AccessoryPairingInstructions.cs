namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  /// <summary>
  /// Pairing instructions to display for an accessory.
  /// </summary>
  public class AccessoryPairingInstructions : IAccessoryPairingInstructions
  {
    /// <summary>
    /// ImagePath is bound as the image source in the view.
    /// </summary>
    public AccessoryPairingInstructions(string name, string instructions, string imagePath)
    {
      AccessoryName = name;
      PairingInstructions = instructions;
      ImagePath = imagePath;
    }

    /// <summary>
    /// Textual display name for the accessory.
    /// </summary>
    public string AccessoryName { get; }

    /// <summary>
    /// Instructions on how to pair a bluetooth device.
    /// </summary>
    public string PairingInstructions { get; }

    /// <summary>
    /// Image for the instructions for pairing a bluetooth device.
    /// </summary>
    public string ImagePath { get; }
  }
}
