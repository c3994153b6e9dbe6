/*
 * Decides whether a connected hearing aid and a saved session's hearing aid are compatible for
 * smart copy. The extension method builds one compatibility record for each aid from its
 * configuration, firmware configuration version, fit-depth position and SCIF flag. It then passes
 * both records to a shared rule set, which gives the verdict.
 */
namespace ProFit.Application.FittingViews.SwapFit
{
    using ProFit.Framework.Components;
    using ProFit.Application.FittingLogicCore.FeatureCommandParameters;

    using PRINOZO.Common.Definition;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    using PRINOZO.VirtualFitting.HearingAid;
    using PRINOZO.VirtualFitting.Services;
    using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.TeldeLia.Definition.ProductStructures;


    public static class Extensions
    {
        public static bool IsEligibleForSmartCopy(this IVirtualHearingAid hearingAid, IVirtualHearingAid sessionHearingAid)
        {
            // A missing aid on either side leaves nothing to compare, so the answer is false
            // rather than an exception.
            if (hearingAid == null || sessionHearingAid == null)
                return false;

            // When the acoustic options feature has no fit depth, the position is passed as null;
            // a missing fitting configuration feature counts as SCIF not allowed.
            var hid = new VirtualHearingAidCompatibilityData(
                hearingAid.HearingAidConfiguration,
                hearingAid.FirmwareConfigurationVersion,
                hearingAid.GetComponent<IAcousticOptionsFeature>()
                    .FitDepth
                    ?.Position,
                hearingAid.GetComponent<IFittingConfigurationFeature>()
                    ?.IsScifAllowed ?? false);

            // Built the same way as the first record, so both aids are compared field for field.
            var sessionHid = new VirtualHearingAidCompatibilityData(
                sessionHearingAid.HearingAidConfiguration,
                sessionHearingAid.FirmwareConfigurationVersion,
                sessionHearingAid.GetComponent<IAcousticOptionsFeature>()
                    .FitDepth
                    ?.Position,
                sessionHearingAid.GetComponent<IFittingConfigurationFeature>()
                    ?.IsScifAllowed ?? false);

            return PRINOZO.App.HearingAid.CompatibilityRulesForSessionLoading.IsEligibleForSmartCopy(hid, sessionHid);
        }
    }
}
