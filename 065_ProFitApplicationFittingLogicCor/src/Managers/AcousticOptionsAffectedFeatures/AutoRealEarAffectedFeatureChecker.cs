/*
 * Checks real-ear measurement changes against a single watched feature, auto-fit. If auto-fit data
 * would be lost, it shows a warning dialog with fixed text, and it returns whether the user chose
 * to continue.
 */
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Windows;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class AutoRealEarAffectedFeatureChecker : AffectedFeatureCheckerBase
{
    /// <summary>
    /// Auto-fit is the only feature checked here.
    /// </summary>
    private static IReadOnlyList<IAffectedFeature> GetRealEarTargetMatchAffectedFeatures(IReadOnlyPair<IFittingInstrument> instruments) => new List<IAffectedFeature>
        {
            new AutoFitAffectedFeature(instruments),
        }; 

    protected override bool QueryUserForContinueWithFeatureInteraction(IReadOnlyList<IAffectedFeature> featuresToShow, bool isCancelUndo, FittingSide affectedSides)
    {
        // Unlike the auto-fit checker, this message does not depend on the features or sides
        // passed in.
        string message = UITranslator.GetString(ProFitStringKeys.DeleteOtherAcousticOptionsMessage);

        string caption = UITranslator.GetString(ProFitStringKeys.AutoRealEarMeasurementTitle);
        List<WPFMessageBoxButton> buttonList =
        [
            new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringKeys.ContinueButton), ButtonReturnValue = MessageBoxResult.Yes, ButtonAutomationId = "Button_Yes", IsDefault = true },
            new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringKeys.ClearSessionDataDialog_CancelButton), ButtonAutomationId = "Button_No", ButtonReturnValue = MessageBoxResult.No }
        ];
        WPFMessageBoxViewModel model = new WPFMessageBoxViewModel
                                           {
                                               MessageText = message,
                                               Result = MessageBoxResult.None,
                                               ButtonList = buttonList,
                                               WPFMessageBoxIcon = MessageBoxImage.Warning
                                           };
        // Only the Continue button, which returns Yes, lets the change proceed. Any other result
        // returns false.
        return WPFMessageBoxView.Show(caption, model, "ClearSessionDataDialog").Equals(MessageBoxResult.Yes);
    }

    public AutoRealEarAffectedFeatureChecker(IReadOnlyPair<IFittingInstrument> instruments) : base(GetRealEarTargetMatchAffectedFeatures(instruments))
    {
    }
}
