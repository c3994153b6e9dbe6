/*
 * Decides whether a hearing aid's compatibility data matches a saved session's, for session
 * connect and for smart copy, which also needs equal CrosDeviceType values. Both public methods
 * unpack the two data objects into one private rule chain, which returns false at the first failed
 * check. The checks run in a fixed order: both configurations present, firmware versions
 * compatible, fit depth, SCIF permission, then either the same configuration id or a
 * field-by-field product match. No state is kept between calls.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    public static class CompatibilityRulesForSessionLoading
    {
        /// <summary>
        /// Passes the hearing aid's four values and the session's four, in matching order. Swapping
        /// the arguments can change the result, because some rules read only the first object's
        /// style and firmware platform.
        /// </summary>
        public static bool IsEligibleForSessionConnect(IVirtualHearingAidCompatibilityData compatibilityData, IVirtualHearingAidCompatibilityData sessionCompatibilityData)
        {
            compatibilityData.ThrowIfNull(nameof(compatibilityData));
            sessionCompatibilityData.ThrowIfNull(nameof(sessionCompatibilityData));

            return IsHearingAidCompatible(
                compatibilityData.HearingAidConfiguration,
                compatibilityData.FitDepth,
                compatibilityData.IsScifAllowed,
                compatibilityData.FirmwareConfigurationVersion,
                sessionCompatibilityData.HearingAidConfiguration,
                sessionCompatibilityData.FitDepth,
                sessionCompatibilityData.IsScifAllowed,
                sessionCompatibilityData.FirmwareConfigurationVersion);
        }

        public static bool IsEligibleForSmartCopy(IVirtualHearingAidCompatibilityData compatibilityData, IVirtualHearingAidCompatibilityData sessionCompatibilityData)
        {
            compatibilityData.ThrowIfNull(nameof(compatibilityData));
            sessionCompatibilityData.ThrowIfNull(nameof(sessionCompatibilityData));

            // The && short-circuits, so CrosDeviceType is read only after the rule chain has
            // confirmed that both configurations are non-null.
            return IsEligibleForSessionConnect(compatibilityData, sessionCompatibilityData) &&
                   compatibilityData.HearingAidConfiguration.CrosDeviceType == sessionCompatibilityData.HearingAidConfiguration.CrosDeviceType;
        }

        private static bool IsHearingAidCompatible(
            IHearingAidConfiguration hearingAidConfiguration,
            FitDepth hearingAidFitDepth,
            bool hearingAidIsScifAllowed,
            FirmwareConfigurationVersion hearingAidFirmwareConfigurationVersion,
            IHearingAidConfiguration sessionHearingAidConfiguration,
            FitDepth sessionFitDepth,
            bool sessionIsScifAllowed,
            FirmwareConfigurationVersion sessionFirmwareConfigurationVersion)
        {
            // A missing configuration on either side counts as incompatible rather than raising an
            // error.
            if (hearingAidConfiguration is null ||
                sessionHearingAidConfiguration is null)
            {
                return false;
            }

            // This check also guarantees that the hearing aid's version is non-null for the
            // platform comparison below.
            if (hearingAidFirmwareConfigurationVersion is null ||
                sessionFirmwareConfigurationVersion is null ||
                !hearingAidFirmwareConfigurationVersion.IsCompatibleWith(sessionFirmwareConfigurationVersion))
            {
                return false;
            }

            // Fit depth matters only for ProductCustom style, judged by the hearing aid's own
            // style, and only when both depths are set. A null depth on either side skips this
            // rule.
            if (hearingAidConfiguration.Style == Style.ProductCustom &&
                hearingAidFitDepth != null &&
                sessionFitDepth != null &&
                hearingAidFitDepth != sessionFitDepth)
            {
                return false;
            }

            // A SCIF mismatch is tolerated from SbpPlatform onward. For example, true versus false
            // fails on a platform ordered below SbpPlatform but passes on SbpPlatform. Only the
            // hearing aid's platform is checked.
            if (hearingAidIsScifAllowed != sessionIsScifAllowed &&
                hearingAidFirmwareConfigurationVersion.FirmwarePlatform < FirmwarePlatform.SbpPlatform)
            {
                return false;
            }

            // The same id accepts the pair without comparing product fields, but only after the
            // firmware, fit depth and SCIF rules have passed.
            if (hearingAidConfiguration.HearingAidConfigurationId == sessionHearingAidConfiguration.HearingAidConfigurationId)
            {
                return true;
            }

            if (hearingAidConfiguration.ProductProfile != sessionHearingAidConfiguration.ProductProfile ||
                hearingAidConfiguration.Tier != sessionHearingAidConfiguration.Tier ||
                hearingAidConfiguration.Style != sessionHearingAidConfiguration.Style ||
                hearingAidConfiguration.Matrix.Output != sessionHearingAidConfiguration.Matrix.Output ||
                hearingAidConfiguration.Matrix.Gain != sessionHearingAidConfiguration.Matrix.Gain ||
                hearingAidConfiguration.CircuitConfiguration.HasInwardFacingMic != sessionHearingAidConfiguration.CircuitConfiguration.HasInwardFacingMic)
            {
                return false;
            }

            // Configurations with different ids must still agree on this package as well as on the
            // fields above.
            if (hearingAidConfiguration.LegacyCircuitFeaturePackageId != sessionHearingAidConfiguration.LegacyCircuitFeaturePackageId)
            {
                return false;
            }

            return true;
        }
    }
}
