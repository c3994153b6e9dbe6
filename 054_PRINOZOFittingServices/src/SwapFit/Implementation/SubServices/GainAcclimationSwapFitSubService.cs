/*
 * Moves gain-acclimation state from a source hearing aid onto this aid's feature. It copies the
 * enabled flag, rebuilds targets from the electro-acoustic model's ear configuration and clears
 * the first-fit flag for this ear. It then copies estimated gain, the target-match offset and the
 * filter parameters. When the source holds state data, it rebuilds the custom algorithm state
 * (and, if frequency-custom user gain ends up on, the last real-time result) from the source's
 * serialized normal-state data. It then swaps the maximum acclimation and sets the slider position
 * from it.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Parameters.LogicalModel.Extensions;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    /// <summary>
    /// Works on one ear: the destination feature's EarSide selects every ear-specific configuration
    /// read below.
    /// </summary>
    public class GainAcclimationSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IGainAcclimationFeature _gainAcclimationFeature;

        /// <summary>
        /// Supplies the source feature's serialized state, from which the previous slider change,
        /// user gains and curves are read.
        /// </summary>
        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        /// <summary>
        /// Its EarAcousticConfiguration is handed to the feature so target levels are rebuilt
        /// before the source values are copied over.
        /// </summary>
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            // Returns early, changing nothing, when the source aid has no gain-acclimation
            // component.
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IGainAcclimationFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // The enabled flag is swapped before targets are rebuilt and before any gain values
            // are copied.
            _gainAcclimationFeature.IsEnabled.SwapFromAdjustment(sourceFeature.IsEnabled);

            // This will restore the original target levels
            _gainAcclimationFeature.NewHearingInformationUpdated(_electroAcousticModel.EarAcousticConfiguration);

            // Single throws unless exactly one ratio configuration matches this ear side.
            _gainAcclimationFeature.EarAcousticConfiguration.RatioConfigurations.Single(x => x.EarSide == _gainAcclimationFeature.EarSide)
                .Firstfit = false;

            // Direct assignments rather than adjustment swaps: the destination takes the source
            // values as they are.
            _gainAcclimationFeature.EstimatedUserGain = sourceFeature.EstimatedUserGain;
            _gainAcclimationFeature.TargetLevelMatchAdjustmentInDecibelsSpl = sourceFeature.TargetLevelMatchAdjustmentInDecibelsSpl;

            _gainAcclimationFeature.FilterParameters = sourceFeature.FilterParameters;

            // Convert the normal state data to store it in the custom algorithm state data, to properly track how to move the GA slider after a Swap Fit
            if (sourceFeature.StateData != null)
            {
                // Read once and used by both branches. CheckNormalState picks an initial slider
                // position, and NormalStateData provides the gains and curves.
                var state = _serializationOrchestrator.GetFeatureState(sourceFeature);
                // Swapped before the test below, so the branch follows the destination's resulting
                // effective value, not the source's.
                _gainAcclimationFeature.IsFrequencyCustomUserGainEnabled.SwapFromAdjustment(sourceFeature.IsFrequencyCustomUserGainEnabled);
                if (_gainAcclimationFeature.IsFrequencyCustomUserGainEnabled.EffectiveValue)
                {
                    // The constrained slider change in dB recorded in the source's normal state.
                    // It is reused as the maximum and current slider change.
                    var previousDbGaSliderChange = state.StateData.NormalStateData.ConstrainedGaChangeInDb;
                    // Null gains are dropped, and each remaining key with its value cast to int
                    // becomes an IntensityDifference. For example, entries {k1: 4, k2: null} give
                    // one item for k1 with 4.
                    var previousUserGains = state.StateData.NormalStateData.InitialUserGainsInDb.Where(x => x.Value != null)
                        .Select(x => new IntensityDifference(x.Key, (int)x.Value)).ToList();
                    // First throws when no ratio configuration in the saved working state matches
                    // this ear. Its TmpCurves are filtered and converted the same way as the
                    // gains.
                    var previousTmpCurves = state.StateData.NormalStateData.WorkingState.EarAcousticConfiguration.RatioConfigurations.First(x => x.EarSide == _gainAcclimationFeature.EarSide).TmpCurves.Where(x => x.Value != null)
                        .Select(x => new IntensityDifference(x.Key, (int)x.Value)).ToList();

                    // Builds the state at Ga50, using the same previous gains list as initial,
                    // current, slider and result gains. Every ratio configuration in the saved
                    // working state gets this ear's curves list, so two saved configurations yield
                    // two entries sharing one list. The target, estimated and calculated
                    // differences are left at their defaults.
                    _gainAcclimationFeature.CustomAlgorithmStateData = new GainAcclimationFeatureState
                                                                       {
                                                                           EarSide = _gainAcclimationFeature.EarSide,
                                                                           GainAcclimationState = GainAcclimationState.Ga50,
                                                                           SliderState = new ScaledSliderState
                                                                                         {
                                                                                             ScaledPosition = state.StateData.CheckNormalState ? 1.0f : 0.5f,
                                                                                             InitialUserGainsInDb = previousUserGains,
                                                                                             UserGainsInDb = previousUserGains,
                                                                                             WorkingState = new FrequencyCustomEarAcousticConfiguration
                                                                                                            {
                                                                                                                RatioConfigurations = state.StateData.NormalStateData.WorkingState.EarAcousticConfiguration.RatioConfigurations.Select(x => new FrequencyCustomRatioConfiguration
                                                                                                                                                                                                             {
                                                                                                                                                                                                                 TmpCurves = previousTmpCurves
                                                                                                                                                                                                             }).ToList(),
                                                                                                                ActualuserGain = state.StateData.NormalStateData.WorkingState.EarAcousticConfiguration.ActualUserGain,
                                                                                                                RecdOptionSelection = state.StateData.NormalStateData.WorkingState.EarAcousticConfiguration.RecdOptionSelection.ToSharedModel()
                                                                                                            },
                                                                                             MaximumDbGaSliderChange = state.StateData.NormalStateData.ConstrainedGaChangeInDb
                                                                                         },
                                                                           CurrentResult = new RealTimeAlgorithmResult
                                                                                           {
                                                                                               DbGaSliderChange = state.StateData.NormalStateData.ConstrainedGaChangeInDb,
                                                                                               UserGainInDb = previousUserGains,
                                                                                               ActualUserGain = state.StateData.NormalStateData.WorkingState.EarAcousticConfiguration.ActualUserGain,
                                                                                               TargetTmpDifferences = default,
                                                                                               EstimatedETmpDifferences = default,
                                                                                               CalculatedTmpDifferences = default
                                                                                           },
                                                                           DbGaSliderChange = previousDbGaSliderChange,
                                                                           InitialUserGainsInDb =  previousUserGains,
                                                                           UserGainsInDb = previousUserGains
                                                                       };

                    // A single result that mirrors the current one, except that
                    // CalculatedTmpDifferences carries the previous curves instead of the default.
                    _gainAcclimationFeature.LastResults = new AutoAdjustmentRealTimeResult
                                                          {
                                                              Results = new[]
                                                                        {
                                                                            new RealTimeAlgorithmResult
                                                                            {
                                                                                // The same value as the state's DbGaSliderChange,
                                                                                // the source's ConstrainedGaChangeInDb.
                                                                                DbGaSliderChange = previousDbGaSliderChange,
                                                                                UserGainInDb = previousUserGains,
                                                                                ActualUserGain = state.StateData.NormalStateData.WorkingState.EarAcousticConfiguration.ActualUserGain,
                                                                                TargetTmpDifferences = default,
                                                                                EstimatedETmpDifferences = default,
                                                                                CalculatedTmpDifferences = previousTmpCurves
                                                                            }
                                                                        }
                                                          };
                }
                else
                {
                    // Without frequency-custom user gain, only the ear, the Ga50 state and a
                    // slider position are set; no gains, working state or results are stored.
                    _gainAcclimationFeature.CustomAlgorithmStateData = new GainAcclimationFeatureState
                                                                       {
                                                                           EarSide = _gainAcclimationFeature.EarSide,
                                                                           GainAcclimationState = GainAcclimationState.Ga50,
                                                                           SliderState = new ScaledSliderState
                                                                                         {
                                                                                             ScaledPosition = state.StateData.CheckNormalState ? 1.0f : 0.5f
                                                                                         }
                                                                       };
                }

                // Swapped before CopyPosition, so the destination Position and range passed in are
                // the values after the swap.
                _gainAcclimationFeature.MaximumGainAcclimation.SwapFromAdjustment(sourceFeature.MaximumGainAcclimation);
                // CopyPosition receives the source's effective maximum plus the destination's
                // position and range, and returns a scaled position through its out parameter.
                CopyPosition(sourceFeature.MaximumGainAcclimation.EffectiveValue, _gainAcclimationFeature.MaximumGainAcclimation.Position, _gainAcclimationFeature.MaximumGainAcclimation.MinRange, _gainAcclimationFeature.MaximumGainAcclimation.MaxRange, out float scaledPosition);
                // This replaces the 1.0 or 0.5 slider position chosen when the state was built, in
                // both branches.
                _gainAcclimationFeature.CustomAlgorithmStateData.SliderState.ScaledPosition = scaledPosition;
            }
        }
    }
}
