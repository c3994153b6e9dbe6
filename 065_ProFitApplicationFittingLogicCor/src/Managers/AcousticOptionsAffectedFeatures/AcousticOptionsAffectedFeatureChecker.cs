/*
 * Builds five affected-feature objects over the same instrument pair and hands them to the base
 * checker. When features are affected, it shows a warning dialog and asks the user whether to
 * continue. The dialog text names Clearance features in one sentence and puts each Recommendation
 * feature on its own line. A Cancel button is added only when at least one Clearance feature is
 * shown, so a dialog with only Recommendation features offers OK alone. The method returns true
 * only when the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

using PRINOZO.Common.Extensions.System;

using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;

using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class AcousticOptionsAffectedFeatureChecker : AffectedFeatureCheckerBase
{
    private static IReadOnlyList<IAffectedFeature> GetAcousticOptionsAffectedFeatures(
        IReadOnlyPair<IFittingInstrument> instruments)
    {
        return new List<IAffectedFeature>
        {
            new FBCAffectedFeature(instruments),
            new SelfCheckAffectedFeature(instruments),
            new AutoFitAffectedFeature(instruments),
            new AutoRealEarAffectedFeature(instruments),
            new TinnitusAffectedFeature(instruments)
        };
    }

    public AcousticOptionsAffectedFeatureChecker(IReadOnlyPair<IFittingInstrument> instruments)
        : base(GetAcousticOptionsAffectedFeatures(instruments))
    {
    }

    protected override bool QueryUserForContinueWithFeatureInteraction(
        IReadOnlyList<IAffectedFeature> featuresToShow, bool isCancelUndo, FittingSide affectedSides)
    {
        string messageText = GetDialogText(featuresToShow);

        // The acoustic-option title is used only when exactly one feature is shown and that
        // feature is the tinnitus one. Any other mix, including tinnitus with other features, gets
        // the fitting-option title.
        string messageTitle = featuresToShow.Count == 1 && featuresToShow[0] is TinnitusAffectedFeature
            ? UITranslator.GetString(sOptionChangeAcousticOptionDataWarningTitle)
            : UITranslator.GetString(sOptionChangeFittingOptionDataWarningTitle);

        List<WPFMessageBoxButton> buttons = new List<WPFMessageBoxButton>
        {
            new WPFMessageBoxButton
            {
                ButtonText = UITranslator.GetString(sOptionChangeContinueDataWarningOKButton),
                ButtonReturnValue = MessageBoxResult.OK, ButtonAutomationId = "Button_Ok",
                IsDefault = true
            }
        };

        // Without a Clearance feature there is nothing to cancel, so OK is the only button.
        // isCancelUndo picks only the wording of the Cancel button.
        if (featuresToShow.Any(x => x.AffectedFeatureType == AffectedFeatureType.Clearance))
        {
            buttons.Add(new WPFMessageBoxButton
            {
                ButtonText = isCancelUndo
                    ? UITranslator.GetString(sOptionChangeContinueUndoDataWarningCancelButton)
                    : UITranslator.GetString(sOptionChangeContinueDataWarningCancelButton),
                ButtonAutomationId = "Button_Cancel",
                ButtonReturnValue = MessageBoxResult.Cancel
            });
        }

        WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
        {
            MessageText = messageText,
            Result = MessageBoxResult.None,
            ButtonList = buttons,
            WPFMessageBoxIcon = MessageBoxImage.Warning
        };

        // Any result other than OK, including Cancel, makes the method return false.
        return WPFMessageBoxView.Show(messageTitle, viewModel, "ClearSessionDataDialog").Equals(MessageBoxResult.OK);
    }

    /// <summary>
    /// Assembles the dialog body from the features: first a Clearance sentence (singular or plural
    /// form), then the Recommendation features. A feature of any other type does not appear in the
    /// text.
    /// </summary>
    private string GetDialogText(IReadOnlyList<IAffectedFeature> featuresToShow)
    {
        StringBuilder sb = new StringBuilder();

        IEnumerable<IAffectedFeature> affectedFeatures = featuresToShow.Where(x => x.AffectedFeatureType == AffectedFeatureType.Clearance);

        if (affectedFeatures.Any())
        {
            sb.AppendLine();
            string fittingChangeBody = String.Empty;

            // With one Clearance feature, the singular format takes its name as the single
            // argument. With two or more, the plural format takes two arguments: the leading names
            // joined by commas, and the last name.
            if (affectedFeatures.Count() == 1)
            {
                string sFittingChangeDataWarningMessage1 = UITranslator.GetString(sFittingChangeDataWarningMessage1ProcessSingular);
                fittingChangeBody = String.Format(CultureInfo.CurrentCulture,
                    sFittingChangeDataWarningMessage1,
                    affectedFeatures.First().FeatureDisplayName);
            }
            else
            {
                string sFittingChangeDataWarningMessage1 = UITranslator.GetString(sFittingChangeDataWarningMessage1ProccessPlural);
                var (firstFittingProcesses, lastFittingProcess) = GetProcessNames(affectedFeatures);

                fittingChangeBody = String.Format(CultureInfo.CurrentCulture,
                    sFittingChangeDataWarningMessage1, firstFittingProcesses, lastFittingProcess);
            }

            sb.AppendLine(fittingChangeBody);
        }

        // Each Recommendation feature adds a blank line followed by its display name, in list
        // order.
        foreach (IAffectedFeature feature in featuresToShow.Where(x =>x.AffectedFeatureType == AffectedFeatureType.Recommendation))
        {
            sb.AppendLine();
            sb.AppendLine(feature.FeatureDisplayName);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Splits the names into the comma-joined leading names and the last name. For example,
    /// features A, B, C give ("A, B", "C"). Matching uses ==, which compares references for this
    /// interface, and First and Last re-run the Where query on every pass. With a single feature,
    /// that feature counts as Last, so the first string stays empty, but the caller only passes two
    /// or more.
    /// </summary>
    private (string firstFittingProcesses, string lastFittingProcess) GetProcessNames(IEnumerable<IAffectedFeature> features)
    {
        string firstProcesses = string.Empty;
        string lastProcess = string.Empty;
            
        foreach (var feature in features)
        {
            // Last is tested before First, so with A, B, C the element C goes only to lastProcess.
            if (feature == features.Last())
            {
                lastProcess = feature.FeatureDisplayName;
            }
            else if (feature == features.First())
            {
                firstProcesses = feature.FeatureDisplayName;
            }
            else
            {
                firstProcesses = FormattableString.Invariant($"{firstProcesses}, {feature.FeatureDisplayName}");
            }
        }

        return (firstProcesses, lastProcess);
    }
}
