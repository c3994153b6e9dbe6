/*
 * Extends the Tesla feedback canceller with a high-frequency directional max-stable-gain step.
 * After the base calculation, it computes 120-point and 24-point HF curves, stores them on the
 * results and folds an improvement check into outputs.Success. The 24-point curves then go to two
 * extra post-FBC parameters, or zeros when the run failed. The constructor wires CommonRetry to
 * this instance through delegates, so a retry reruns the left side.
 */
using System.Linq;
using CYNORIA.FenleRel;
using CYNORIA.FenleRel.TalnomexVersion2;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    public class TeslaFeedbackCancellerWithHighFrequency : TeslaFeedbackCancellerBase<FeedbackCancellationParametersTeslaWithHighFrequency>
    {
        public TeslaFeedbackCancellerWithHighFrequency(ICategorizedLogger logger, FeedbackCancellationModuleProcessor moduleProcessor, FittingSessionType fittingSessionType, double noiseGenerationIncrement = 5.0)
            : base(logger, moduleProcessor, fittingSessionType, noiseGenerationIncrement)
        {
            this.Retry = new CommonRetry<FeedbackCancellationParametersTeslaWithHighFrequency>();
            // ParameterAccess, Serializer and SecondAttempt are read through lambdas on every use.
            // InitialParameters and NoiseGeneratorLevelAccess are passed as the values they have
            // now, so reassigning them later does not reach the adapter.
            this.RetryAdapter = new RetryAdapter<FeedbackCancellationParametersTeslaWithHighFrequency>(
                retry: (isInitialEntryToExecute, cancellationToken) => { return ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken, Side.Left); },
                parameterAccess: () => { return ParameterAccess; },
                serializer: () => { return Serializer; },
                initialParameters: InitialParameters,
                getSecondAttempt: () => { return SecondAttempt; },
                setSecondAttempt: x => SecondAttempt = x,
                noiseGeneratorLevelAccess: NoiseGeneratorLevelAccess);
        }

        protected override ParameterIdentifier[] GetMaxStableGainParameterIdentifiers()
        {
            // The two HF directional identifiers are appended after the base identifiers, keeping
            // the base order.
            return base.GetMaxStableGainParameterIdentifiers().Concat(new[]
            {
                new ParameterIdentifier(nameof(PostFbcParameters.FBCMSGHFDirOn)),
                new ParameterIdentifier(nameof(PostFbcParameters.FBCMSGHFDirOff)),
            }).ToArray();
        }

        protected override void CalculateMaxStableGainInternal(TeslaMaxStableGainResults outputs, uint fifoOffset, int nTaps)
        {
            // The base calculation runs first; the HF call below then reads outputs fields, and
            // its check is combined with the base Success value.
            base.CalculateMaxStableGainInternal(outputs, fifoOffset, nTaps);

            // The delay passed in is the bulk delay plus the FIFO offset, not the bulk delay
            // alone.
            Talnomex.CalculateMaxStableGainHighFrequencyDirectional(
                    outputs.FrontOmniImpulseResponse, outputs.RearOmniImpulseResponse,
                    outputs.BulkDelay + fifoOffset, outputs.BetaInit, outputs.FilterCoefficientsOmni, outputs.FilterCoefficientsDirectional, outputs.SteeringVector, outputs.MvdrFront, outputs.MvdrRear, outputs.GainCompVector, outputs.WolaDbScale, nTaps,
                    out var hfFrontMaxStableGainEstimate,
                    out var hfRearMaxStableGainEstimate,
                    out var hfFrontMaxStableGainOffCurve120,
                    out var hfFrontMaxStableGainOnCurve120,
                    out var hfFrontMaxStableGainOffCurve24,
                    out var hfFrontMaxStableGainOnCurve24);

            hfFrontMaxStableGainOffCurve24.Resize(hfFrontMaxStableGainOffCurve24.Length - 1);
            hfFrontMaxStableGainOnCurve24.Resize(hfFrontMaxStableGainOnCurve24.Length - 1);
            outputs.FbcOffHfDirectionalCurve24 = hfFrontMaxStableGainOffCurve24;
            outputs.FbcOnHfDirectionalCurve24 = hfFrontMaxStableGainOnCurve24;
            outputs.FbcOffHfDirectionalCurve120 = hfFrontMaxStableGainOffCurve120;
            outputs.FbcOnHfDirectionalCurve120 = hfFrontMaxStableGainOnCurve120;

            // The improvement is computed from the same 24-point off and on arrays that were
            // stored on outputs above.
            var msgImprovement =
                Talnomex.CalculateOverallMsgImprovement(hfFrontMaxStableGainOffCurve24, hfFrontMaxStableGainOnCurve24);
            // The &= keeps an earlier failure. For example, a base Success of true with an
            // improvement of 4.9 becomes false.
            outputs.Success &= ValidateMsgDirHfImprovement(msgImprovement);
        }

        protected override void PopulateMsgParameters(TeslaMaxStableGainResults outputs)
        {
            base.PopulateMsgParameters(outputs);
            // When the run failed, each HF parameter receives 24 zeros instead of a curve.
            this.PostFbcParameters.FBCMSGHFDirOff = outputs.Success ? outputs.FbcOffHfDirectionalCurve24 : new double[24];
            this.PostFbcParameters.FBCMSGHFDirOn = outputs.Success ? outputs.FbcOnHfDirectionalCurve24 : new double[24];
        }

        private bool ValidateMsgDirHfImprovement(double msgDirHfImprovement)
        {
            // The threshold is inclusive, so an improvement of exactly 5 passes; anything lower
            // logs a warning with the value.
            var success = msgDirHfImprovement >= 5;
            if(!success) this.Logger.Warn("Validation failed for MsgDirHfImprovement. Value = {0}", msgDirHfImprovement);
            return success;
        }
    }
}
