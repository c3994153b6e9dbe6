/*
 * Holds the outcome a simulated run should produce and turns it into a gain spectrum. The shape
 * for each SimulatedTalnomexResultType is built with SimpleSpectrumBuilder. GetTargetGainSpectrum
 * adds a further 10 everywhere when the gain type has the feedback canceller on.
 */
#region

using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

#endregion

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class SimulatedMonauralFbcSettingsProvider
    {
        public bool RecommendingForAmo2 { get; set; }

        public SimulatedTalnomexResultType TargetResultType { get; set; }

        public int TargetVentRecommendation { get; set; }

        public Spectrum GetTargetGainSpectrum(MaxStableGainType msgType)
        {
            var shape = GetResultShape(TargetResultType);

            if (msgType.IsFeedbackCancellerOn)
            {
                // For example, LikelyStable's shape carries +10 everywhere, so with the feedback
                // canceller on the result carries +20.
                return shape + 10;
            }

            return shape;
        }

        private static Spectrum GetResultShape(SimulatedTalnomexResultType resultType)
        {
            var spectrum = new SimpleSpectrumBuilder();

            switch (resultType)
            {
                case SimulatedTalnomexResultType.LikelyStable:
                    spectrum.AddOffsetEverywhere(10);
                    break;
                case SimulatedTalnomexResultType.Marginal:
                    // Offsets of 10, 1 and -8 correspond to the LikelyStable, Marginal and
                    // HasFeedbackPotential cases respectively.
                    spectrum.AddOffsetEverywhere(1);
                    break;
                case SimulatedTalnomexResultType.HasFeedbackPotential:
                    spectrum.AddOffsetEverywhere(-8);
                    break;
                case SimulatedTalnomexResultType.NoFeedbackMeasured:
                    spectrum.AddTargetElsewhere(40);
                    break;
                case SimulatedTalnomexResultType.FeedbackInMfm:
                    // The Mfm offsets go first, so the later AddTargetElsewhere skips channels 3
                    // and 4, which are no longer zero.
                    spectrum.AddOffsetsToMfm(-5, -7).AddTargetElsewhere(5);
                    break;
                case SimulatedTalnomexResultType.Failure:
                    // Throws each time a spectrum is requested, so the simulated run fails on
                    // purpose.
                    throw new Exception("Intentional exception thrown to display failure");
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultType), "We have not implemented this result type yet");
            }
            return spectrum.Build();
        }
    }
}
