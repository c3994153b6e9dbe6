/*
 * Reports whether the feedback canceller on a live instrument has been initialized, and clears it
 * on the requested sides. It is flagged eager, so the base checker's
 * ClearEagerFeaturesForSidesAsync clears it ahead of the features that are not eager.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using ProFit.Application.FittingLogicCore.FeedbackCanceller;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class FBCAffectedFeature : AffectedFeatureBase
{
    private readonly IFeedbackCancellerSubroutines _fbcSubroutines;

    public FBCAffectedFeature(IReadOnlyPair<IFittingInstrument> instruments)
        : base(instruments)
    {
        // The subroutines come from the first instrument and receive the full side mask when
        // clearing.
        _fbcSubroutines = instruments.First().FittingDataManager.FBCInitializationManager.Subroutines;
    }

    public override string? FeatureDisplayName
    {
        get
        {
            // The name comes from the first supported instrument that has a hearing aid
            // controller. If none has one, the property returns null.
            IHearingAidController? hearingAidController = (from hac in SupportedInstruments
                    select hac.MarketedHearingAidController?.HearingAidController).FirstOrDefault(x => x is not null);
            return hearingAidController is null
                ? null
                : NGTranslationUtils.GetSynonym(Synonyms.FeedbackCanceller, hearingAidController, false);
        }
    }

    /// <summary>
    /// Because it is eager, ClearEagerFeaturesForSidesAsync clears it and removes it from the
    /// pending list.
    /// </summary>
    public override bool IsEager => true;

    public override AffectedFeatureType AffectedFeatureType => AffectedFeatureType.Clearance;

    public override Task ClearFeatureForSidesAsync(FittingSide sidesToClear) => _fbcSubroutines.ClearFeedbackCancellerAsync(sidesToClear);

    public override bool NeedToClearFeatureData(IFittingInstrument fittingInstrument)
    {
        // Without a live connection there is nothing on the device to clear.
        if (!fittingInstrument.CanCommunicateWithLiveInstrument)
        {
            return false;
        }

        IComponentContainer hac = fittingInstrument.MarketedHearingAidController.HearingAidController;
        // Controllers that do not support the initialization service never need clearing.
        if (!hac.IsComponentSupported<IFeedbackCancellationInitializationService>(false))
        {
            return false;
        }

        IFeedbackCancellationInitializationService initializationService = hac.GetComponent<IFeedbackCancellationInitializationService>();
        // Any initialization state other than the enum's default value counts as data to clear.
        return initializationService.DeviceInitializationState != default;
    }
}
