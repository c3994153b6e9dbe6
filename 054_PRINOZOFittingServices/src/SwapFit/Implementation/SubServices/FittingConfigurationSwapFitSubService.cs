/*
 * Copies fitting-configuration state from a source hearing aid and then marks this aid as freshly
 * swap-fitted. When the source has the feature, it copies the formula, patient BLE blocking and
 * two flags. SCIF enablement goes through a check of both aids' compatibility, and fitting
 * progress is lowered to in progress outside receiver changes. Three closing fields are set
 * whether or not the source had the feature.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class FittingConfigurationSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
     
        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
            if (sourceFeature != null)
            {
                _fittingConfigurationFeature.FittingFormula.SwapFromAdjustment(sourceFeature.FittingFormula);
                // These are plain property assignments, not adjustment swaps.
                _fittingConfigurationFeature.IsChangedByBestFitPro = sourceFeature.IsChangedByBestFitPro;
                _fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix = sourceFeature.FirstTargetMatchAppliedToMemorySix;
                _fittingConfigurationFeature.IsPatientBleBlocked.SwapFromAdjustment(sourceFeature.IsPatientBleBlocked);

                TransferScifParametersIfApplicable(sourceFeature);

                if (!isDuringReceiverChange)
                {
                    // Progress stays as it is only when both aids are Complete. For example, a
                    // Complete source with a destination that is not Complete gives InProgress.
                    if (sourceFeature.FittingProgress != FittingProgress.Complete || _fittingConfigurationFeature.FittingProgress != FittingProgress.Complete)
                    {
                        _fittingConfigurationFeature.FittingProgress = FittingProgress.InProgress;
                    }
                }
            }

            // These three run even when the source lacks the feature: the prompt is marked as
            // having occurred, the fitting time becomes the current UTC instant, and the formula
            // conflict check is switched off.
            _fittingConfigurationFeature.AcousticOptionsPromptOccurred = true;
            _fittingConfigurationFeature.FittingTime = DateTimeOffset.UtcNow;
            _fittingConfigurationFeature.CheckForFittingFormulaConflict = false;
        }

        /// <summary>
        /// There are four outcomes. A destination without SCIF support, or one that requires
        /// branding but is not allowed, keeps its value. A source lacking SCIF sets a branded,
        /// allowed destination to true and a fully supported one to false. Any other case swaps in
        /// the source value.
        /// </summary>
        private void TransferScifParametersIfApplicable(IFittingConfigurationFeature sourceFeature)
        {
            var sourceCompatibility = sourceFeature.ScifCompatibility;
            var destCompatibility = _fittingConfigurationFeature.ScifCompatibility;

            if (destCompatibility == ScifCompatibility.Unsupported ||
                (destCompatibility == ScifCompatibility.RequiresBrandingFromSuite && _fittingConfigurationFeature.IsScifAllowed == false))
            {
                return;
            }

            bool sourceLacksScif = sourceCompatibility == ScifCompatibility.Unsupported ||
                                   (sourceCompatibility == ScifCompatibility.RequiresBrandingFromSuite && sourceFeature.IsScifAllowed == false);

            if (sourceLacksScif && destCompatibility == ScifCompatibility.RequiresBrandingFromSuite && _fittingConfigurationFeature.IsScifAllowed == true)
            {
                _fittingConfigurationFeature.IsScifEnabled.SetPositionEvenIfDisabled(true);
                return;
            }

            if (sourceLacksScif && destCompatibility == ScifCompatibility.FullySupported)
            {
                _fittingConfigurationFeature.IsScifEnabled.SetPositionEvenIfDisabled(false);
                return;
            }

            _fittingConfigurationFeature.IsScifEnabled.SwapFromAdjustment(sourceFeature.IsScifEnabled);
        }
    }
}
