/*
 * Carries measured real-ear data from a source hearing aid to this one during a swap fit, or wipes
 * it when the two aids are not comparable. The data moves only when the source has the feature,
 * both sides report the same optimization type, that type is AcousticModelOptimizationV3, and the
 * captured acoustic option choices compare equal. Every other case clears the destination's auto
 * real-ear measurement data and, for a V3 destination, its optimization data as well.
 * TransferMeasuredData does the copy: first the auto real-ear values, then the optimization
 * auto-fit result.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class MeasuredRealEarDataSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        public MeasuredRealEarDataSwapFitSubService(IMeasuredRealEarDataFeature measuredRealEarDataFeature,
            IAcousticOptionsFeature acousticOptionsFeature)
        {
            _measuredRealEarDataFeature = measuredRealEarDataFeature;
            _acousticOptionsFeature = acousticOptionsFeature;
        }

        /// <summary>
        /// Parameterless constructor; it assigns neither dependency field itself.
        /// </summary>
        public MeasuredRealEarDataSwapFitSubService()
        {
        }

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceMeasuredRealEarDataFeature = sourceVirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
            // Computed before the source check because the clearing path below also needs it.
            bool destinationSupportsModelOptimization = _measuredRealEarDataFeature.SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.AcousticModelOptimizationV3;
            if (sourceMeasuredRealEarDataFeature != null)
            {
                var sourceAcousticOptions = sourceVirtualHearingAid.GetComponent<IAcousticOptionsFeature>().CaptureCurrentChoices();
                var destinationAcousticOptions = _acousticOptionsFeature.CaptureCurrentChoices();
                // A mismatch here alone sends control to the clearing path, even when the
                // optimization types match.
                bool acousticOptionsAreEqual = sourceAcousticOptions.Equals(destinationAcousticOptions);

                if (sourceMeasuredRealEarDataFeature.SupportedAcousticModelOptimizationType ==
                    _measuredRealEarDataFeature.SupportedAcousticModelOptimizationType && destinationSupportsModelOptimization &&
                    acousticOptionsAreEqual)
                {
                    TransferMeasuredData(sourceMeasuredRealEarDataFeature);
                    // Returning here skips the clearing below, so clearing runs only when the
                    // transfer conditions fail.
                    return;
                }
            }

            // The null-conditional call lets a destination without the auto real-ear measurement
            // sub-feature reach this point safely. The optimization sub-feature is touched only
            // when the destination is V3.
            _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature?.ClearAllMeasuredData();
            if (destinationSupportsModelOptimization)
            {
                _measuredRealEarDataFeature.AcousticModelOptimizationSubFeature.ClearAllMeasuredData();
            }
        }

        private void TransferMeasuredData(IMeasuredRealEarDataFeature sourceFeature)
        {
            // unaided gain
            _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.UseMeasuredRealEarUnaidedGain =
                sourceFeature.AutoRealEarMeasurementSubFeature.UseMeasuredRealEarUnaidedGain;
            _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.MeasuredRealEarUnaidedGain =
                sourceFeature.AutoRealEarMeasurementSubFeature.MeasuredRealEarUnaidedGain;

            // model error
            _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.UseMeasuredModelError =
                sourceFeature.AutoRealEarMeasurementSubFeature.UseMeasuredModelError;
            _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.MeasuredModelError =
                sourceFeature.AutoRealEarMeasurementSubFeature.MeasuredModelError;

            // MO3 autofit results
            var destinationMo3 = _measuredRealEarDataFeature.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV3SubFeature;
            var sourceMo3 = sourceFeature.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV3SubFeature;
            // When either side's optimization sub-feature is not the V3 interface, only the
            // unaided gain and model error are carried over. The destination's optimization data
            // is then left as it was.
            if (destinationMo3 == null || sourceMo3 == null)
            {
                return;
            }

            if (sourceMo3.IsAutoFitDataInUse)
            {
                // Rebuilds the auto-fit result from the source feature's vent-in, vent-out,
                // residual cavity and coupler difference corrections, rather than reading a result
                // from the source sub-feature.
                destinationMo3.SetAutoFitResult(
                    new AutoFitResult(
                        sourceFeature.VentInCorrection,
                        sourceFeature.VentOutCorrection,
                        sourceFeature.ResidualCavityCorrection,
                        sourceFeature.RealEarCouplerDifferenceInsert,
                        false, false, false), true);
            }
            else
            {
                // A source with no auto-fit data in use clears the destination's, so no earlier
                // result survives the swap.
                destinationMo3.ClearAllMeasuredData();
            }
        }
    }
}
