/*
 * Base view model for a Bluetooth pairing instructions dialog. The constructor loads all localized
 * title, header and bullet texts, and derived classes add one instructions entry per accessory
 * through AddInstructions. The view reads these texts and the entry list, and CloseCommand closes
 * the dialog passed in.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  public abstract class AccessoryBluetoothPairingInstructionsViewModel : PropertyChangedViewModel
  {
    #region Members and Constructor

    private readonly IWPFDialog _wpfDialog;
    private readonly string _accessoryName;
    private readonly IList<IAccessoryPairingInstructions> _instructionsPerAccessory;
    
    /// <summary>
    /// Bullets 1 and 2 insert the accessory name into their localized format strings using
    /// invariant culture. The third bullet, the header and the title are used as loaded, and the
    /// header and title come from the same key.
    /// </summary>
    protected AccessoryBluetoothPairingInstructionsViewModel(IWPFDialog dialog)
    {
      _wpfDialog = dialog;
      CloseCommand = new DelegateCommand(ExecuteClose);

      _instructionsPerAccessory = new List<IAccessoryPairingInstructions>();

      DialogTitle = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericPopupTitlePairingBluetooth);
      _accessoryName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericGuidelineRemoteControlGenericNameParis);

      HeaderText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCGenericPopupTitlePairingBluetooth);
      InstructionsText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisPopupInstruction);
      FinalInstructionsText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisPopupInstructionBody);
      InstructionsTextBullet1 = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisPopupBullet1), _accessoryName);
      InstructionsTextBullet2 = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisPopupBullet3), _accessoryName);
      InstructionsTextBullet3 = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SLCParisPopupBullet5);
    }

    /// <summary>
    /// Entries keep their insertion order. The list raises no collection change notification, so
    /// entries should be added during construction, as the derived constructors do.
    /// </summary>
    protected void AddInstructions(IAccessoryPairingInstructions instructions)
    {
      _instructionsPerAccessory.Add(instructions);
    }

    #endregion

    #region Display Properties

    public string DialogTitle { get; }

    public string HeaderText { get; }

    public string InstructionsText { get; }

    public string InstructionsTextBullet1 { get; }

    public string InstructionsTextBullet2 { get; }

    public string InstructionsTextBullet3 { get; }

    public string FinalInstructionsText { get; }

    public IEnumerable<IAccessoryPairingInstructions> InstructionsPerAccessory => _instructionsPerAccessory;

    public ICommand CloseCommand { get; }

    #endregion

    #region Behaviors

    /// <summary>
    /// A null dialog makes the command do nothing; the parameter is ignored.
    /// </summary>
    private void ExecuteClose(object parameter)
    {
      _wpfDialog?.PerformClose();
    }

    #endregion
  }
}
