/*
 * Builds the SwapFitWizardData shared by the swap-fit steps from the imported saved-session
 * hearing aid data. The smart-copy sides are the supported sides whose current hearing aid
 * IsEligibleForSmartCopy with the saved aid for that side. Swap fit covers the sides supported
 * both now and in the saved data, minus the smart-copy sides. For example, if both sides are
 * present in both places and only Left is eligible, SwapFitSide is Right.
 */
using System.ComponentModel.Composition;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit
{
    [Export(typeof(ISwapFitWizardDataBuilder)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class SwapFitWizardDataBuilder : ISwapFitWizardDataBuilder
    {
        public SwapFitWizardData WizardData { get; }

        [ImportingConstructor]
        public SwapFitWizardDataBuilder(
            [Import("SwapFitSavedSessionHearingAidData")] IReadOnlyPair<ISavedSessionHearingAidData> savedSessionData,
            IFittingViewModelContext context)
        {
            // A side that has no saved data passes null into IsEligibleForSmartCopy through the
            // null-conditional chain.
            var smartCopySide = context.SupportedInstruments.GetTrueSide(fi =>
                fi.VirtualHearingAid.IsEligibleForSmartCopy(savedSessionData[fi.Side]?.MarketedHearingAidController?
                    .HearingAidController
                    .VirtualHearingAid));

            WizardData = new SwapFitWizardData
            {
                SavedSessionData = savedSessionData,
                SmartCopySide = smartCopySide,
                SwapFitSide =
                    context.SupportedInstruments.SupportedSide.Intersect(savedSessionData.SupportedSide)
                        .RemoveSide(smartCopySide)
            };
        }
    }
}
