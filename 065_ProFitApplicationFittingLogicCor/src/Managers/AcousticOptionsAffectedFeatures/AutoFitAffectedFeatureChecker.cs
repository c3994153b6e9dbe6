/*
 * Checks auto-fit changes against a single watched feature, auto real-ear measurement. If that
 * feature has data to clear, it shows a warning dialog whose text names the sides involved, and it
 * returns whether the user chose to continue.
 */
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Windows;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class AutoFitAffectedFeatureChecker : AffectedFeatureCheckerBase
{
    private readonly IReadOnlyPair<IFittingInstrument> _instruments;

    /// <summary>
    /// The list holds only the real-ear feature, so the prompt can read the first entry.
    /// </summary>
    private static IReadOnlyList<IAffectedFeature> GetAutoFitAffectedFeatures(IReadOnlyPair<IFittingInstrument> instruments) => new List<IAffectedFeature>
    {
        new AutoRealEarAffectedFeature(instruments),
    };

    public AutoFitAffectedFeatureChecker(IReadOnlyPair<IFittingInstrument> instruments) : base(GetAutoFitAffectedFeatures(instruments))
    {
        _instruments = instruments;
    }

    protected override bool QueryUserForContinueWithFeatureInteraction(IReadOnlyList<IAffectedFeature> featuresToShow, bool isCancelUndo, FittingSide affectedSides)
    {
        // The sides are recomputed from the first and only listed feature, not taken from the
        // affected sides directly.
        FittingSide clearSides = featuresToShow.First().GetSidesToClearFeatureData(affectedSides);

        // If the sides to clear equal the side GetTrueSide returns for instruments with a virtual
        // hearing aid, the message is phrased as Binaural. Otherwise it names the cleared sides,
        // using the singular or plural text.
        FittingSide trueSide = _instruments.GetTrueSide(fi => fi.VirtualHearingAid is not null);
        string message = (clearSides == trueSide ? FittingSide.Binaural : clearSides).FormatPluralSideString
            (UITranslator.GetString(ProFitStringKeys.AffectAllSidesMessage), UITranslator.GetString(ProFitStringKeys.AffectAllSideMessage), SideStringStyle.CapitalizeFirstLetter, SideStringPluralOption.Implicit);
        string caption = UITranslator.GetString(ProFitStringKeys.FittingDataLabel_FOTGAutoFit);
        // Continue maps to Yes and is the default button. Cancel maps to No.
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
        // Only Yes returns true. Cancel or any other result returns false, and the base class then
        // drops its pending list.
        return WPFMessageBoxView.Show(caption, model, "ClearSessionDataDialog").Equals(MessageBoxResult.Yes);
    }
}
