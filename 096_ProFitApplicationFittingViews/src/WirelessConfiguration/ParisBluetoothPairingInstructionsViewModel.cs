/*
 * Builds the pairing instructions list for one accessory family, adding entries in a fixed order:
 * TV streamer, optional multi-function accessory, table microphone, optional mini remote
 * microphone, then remote control. The optional entries depend on UI configuration features, and
 * the mini microphone entry also depends on the constructor flag.
 */
using ProFit.Controls.General.WPF;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  public class ParisBluetoothPairingInstructionsViewModel : AccessoryBluetoothPairingInstructionsViewModel
  {
    /// <summary>
    /// Each path is passed unchanged as the ImagePath of one entry below.
    /// </summary>
    private const string TvStreamerImagePath = "../Images/TVS-Popup.png";
    private const string MultiFunctionAccessoryImagePath = "../Images/MFA-Popup.png";
    private const string Starlink2RemoteControlImagePath = "../Images/Starlink2Remote-Popup.png";
    private const string MiniRemoteMicImagePath = "../Images/MiniMic-Popup.png";
    private const string NuanceTableMicImagePath = "../Images/Nuance-Popup.png";

    /// <summary>
    /// The list holds three to five entries. For example, with MFA support on and
    /// isMiniRemoteMicSupported false there are four. Passing false drops the mini microphone entry
    /// even when the feature is supported.
    /// </summary>
    public ParisBluetoothPairingInstructionsViewModel(IWPFDialog dialog, bool isMiniRemoteMicSupported = true) : base(dialog)
    {
      AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisGuidelineName), 
                                                       UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericGuidelineInstructionsTVStreamer), TvStreamerImagePath));

      if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.MFASupport))
      {
        AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericGuidelineNameMFA),
                                                         UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericGuidelineInstructionsMFA), MultiFunctionAccessoryImagePath));
      }

      AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCNuanceGuidelineName), 
                                                       UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCNuanceGuidelineInstructions), NuanceTableMicImagePath));

      // Both conditions must hold; the flag is checked first, so the feature lookup is skipped
      // when the flag is false.
      if (isMiniRemoteMicSupported && UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.MiniMicSupport))
      {
        AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCMiniRemoteMicGuidelineName), 
                                                         UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCMiniRemoteMicGuidelineInstructions), MiniRemoteMicImagePath));
      }
      AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisGuidelineNameLLRC), 
                                                       UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericGuidelineInstructionsRemoteControl), Starlink2RemoteControlImagePath));
    }
  }
}
