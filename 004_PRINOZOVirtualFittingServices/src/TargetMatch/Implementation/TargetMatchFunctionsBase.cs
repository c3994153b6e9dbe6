using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Functions common to target match
    /// </summary>
    public abstract class TargetMatchFunctionsBase : ITargetMatchFunctions
    {
        /// <summary>
        /// The initial gain reduction from fogin (24 dB)
        /// </summary>
        private const int InitialGainReductionFromFoginDb = 24;

        /// <summary>
        /// The target match frequency provider
        /// </summary>
        private readonly ITargetMatchFrequencyProvider _targetMatchFrequencyProvider;

        /// <summary>
        /// The target match delta calculator
        /// </summary>
        private readonly ITargetMatchDeltaCalculator _targetMatchDeltaCalculator;

        /// <summary>
        /// The gain limit provider
        /// </summary>
        private readonly IGainLimitProvider _gainLimitProvider;

        /// <summary>
        /// The digital parameter values quantizer
        /// </summary>
        private readonly IDigitalParameterValuesQuantizer _digitalParameterValuesQuantizer;

        /// <summary>
        /// The target match parameter identifier provider
        /// </summary>
        protected readonly ITargetMatchParameterIdentifierProvider TargetMatchParameterIdentifierProvider;

        /// <summary>
        /// Gets the soft gain parameter identifier
        /// </summary>
        /// <param name="presetIndex">Memory index of preset</param>
        /// <returns>Gain at kneepoint 1 parameter identifier</returns>
        protected abstract ParameterIdentifier GetSoftGainParameterIdentifier(int presetIndex);

        /// <summary>
        /// Used for debuging. Will dump out fitting curves
        /// </summary>
        internal static bool _debugDumpingCurves;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetMatchFunctionsBase" /> class.
        /// </summary>
        /// <param name="targetMatchFrequencyProvider">The target match frequency provider.</param>
        /// <param name="targetMatchDeltaCalculator">The target match delta calculator.</param>
        /// <param name="gainLimitProvider">The gain limit provider.</param>
        /// <param name="digitalParameterValuesQuantizer">The digital parameter values quantizer.</param>
        /// <param name="targetMatchParameterIdentifierProvider">The target match parameter identifier provider.</param>
        public TargetMatchFunctionsBase(ITargetMatchFrequencyProvider targetMatchFrequencyProvider,
           ITargetMatchDeltaCalculator targetMatchDeltaCalculator,
            IGainLimitProvider gainLimitProvider,
            IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
            ITargetMatchParameterIdentifierProvider targetMatchParameterIdentifierProvider)
        {
            // Only these two dependencies are null-checked; the others are stored as given.
            _targetMatchFrequencyProvider = targetMatchFrequencyProvider.ThrowIfNull(nameof(targetMatchFrequencyProvider));
            _gainLimitProvider = gainLimitProvider.ThrowIfNull(nameof(gainLimitProvider));
            _targetMatchDeltaCalculator = targetMatchDeltaCalculator;
            _digitalParameterValuesQuantizer = digitalParameterValuesQuantizer;
            TargetMatchParameterIdentifierProvider = targetMatchParameterIdentifierProvider;
        }

        #region ITargetMatchFunctions Members

        /// <summary>
        /// Course tune of all four gains
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void CoarseTuneAllGainsMatchModerate(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            var realEarM = realEarModel.GetModeledResponse(mecoControls.ModelInputSource, new List<int>() { target[InputLevelCategory.Moderate].InputLevel }, CouplerMode.Coupled2cc, LevelUnit.DB, InputStimulusType.Pink, false);
            var inputSpectrum = realEarM[target[InputLevelCategory.Moderate].InputLevel].AdaptWithInterpolation(realEarModel.ModeledResponseSpectrumDefinition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal);
            var targetSpectrum = target[InputLevelCategory.Moderate].GetOutputSpectrum().AdaptWithInterpolation(realEarModel.ModeledResponseSpectrumDefinition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal);
            // Positive values mean the modelled response is above the target at that frequency.
            var differenceSpectrum = inputSpectrum - targetSpectrum;

            for (int channelIndex = 0; channelIndex < channelConfiguration.MecoProductChannels.Count; channelIndex++)
            {
                var currentChannel = channelConfiguration.MecoProductChannels[channelIndex];
                // The lower edge is never below 200 Hz, so only the upper part of a channel
                // reaching below 200 Hz is averaged.
                var lowerFrequency = Math.Max(currentChannel.LowFrequency, 200); // Never use a value lower than 200 Hz.
                // The mean dB difference is converted to positions and rounded away from zero. For
                // example, +5 dB at 2 dB per position gives 2.5, which rounds to 3, so the
                // position drops by 3 when the response is too high.
                var optimalChangeinDb = Convert.ToInt32(Math.Round(differenceSpectrum.GetValuesInFrequencyRange(lowerFrequency, currentChannel.HighFrequency).Average() / mecoControls.ChangeInDbPerGainPosition, 0, MidpointRounding.AwayFromZero));
                // Only enabled positions are taken, so the result can differ from the computed
                // position.
                mecoControls.AllGains[channelIndex].SetClosestEnabledPosition(mecoControls.AllGains[channelIndex].Position - optimalChangeinDb);
            }
        }

        /// <summary>
        /// Fines tune all four gains to match soft
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void FineTuneAllGainsMatchSoft(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            AdjustGainCurveToOptimal(mecoControls.ModelInputSource, target, realEarModel, channelConfiguration, InputLevelCategory.Soft, mecoControls.AllGains);
        }

        /// <summary>
        /// Fines tune all four gains to match soft
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void FineTuneSoftPullingModerateAndLoud(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            AdjustGainCurveToOptimal(mecoControls.ModelInputSource, target, realEarModel, channelConfiguration, InputLevelCategory.Soft, mecoControls.UnconstrainedGainSoft);
        }

        /// <summary>
        /// Fines tune all four gains to match moderate
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void FineTuneModeratePullingSoftAndLoud(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            AdjustGainCurveToOptimal(mecoControls.ModelInputSource, target, realEarModel, channelConfiguration, InputLevelCategory.Moderate, mecoControls.UnconstrainedGainModerate);
        }

        /// <summary>
        /// Fines tune the soft gains.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void FineTuneSoft(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            AdjustGainCurveToOptimal(mecoControls.ModelInputSource, target, realEarModel, channelConfiguration, InputLevelCategory.Soft, mecoControls.GainSoft);
        }

        /// <summary>
        /// Fines tune the moderate.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void FineTuneModerate(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            AdjustGainCurveToOptimal(mecoControls.ModelInputSource, target, realEarModel, channelConfiguration, InputLevelCategory.Moderate, mecoControls.GainModerate);
        }

        /// <summary>
        /// Fines tune the loud.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void FineTuneLoud(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration)
        {
            AdjustGainCurveToOptimal(mecoControls.ModelInputSource, target, realEarModel, channelConfiguration, InputLevelCategory.Loud, mecoControls.GainLoud);
        }

        /// <summary>
        /// Adjusts the gain curve to optimal targetted position.
        /// </summary>
        /// <param name="modelInputSource">The model input source.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="inputLevelCategory">The input level category.</param>
        /// <param name="adjustmentCollectionToMove">The adjustment collection to move.</param>
        private void AdjustGainCurveToOptimal(MecoModelInputSource modelInputSource, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration, InputLevelCategory inputLevelCategory, IReadOnlyList<IAdjustment<int>> adjustmentCollectionToMove)
        {
            var frequenciesUsedForRms = new SpectrumDefinition(_targetMatchFrequencyProvider.AllRmsFrequencies);
            var targetCurve = target[inputLevelCategory].GetOutputSpectrum().AdaptWithInterpolation(frequenciesUsedForRms, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal);
            var inputLevel = target[inputLevelCategory].InputLevel;

            // This is the number of channels in each group, rounded up. For example, 25 channels
            // give 5 and 12 channels give 3.
            int BandWitdth = (int)Math.Ceiling(channelConfiguration.MecoProductChannels.Count / 5.0);               // Band width for 25 FreqChannels is 5.
            // This builds five interleaved groups, where group k holds channels k, k+5, k+10 and
            // so on. For example, 12 channels give {0,5,10}, {1,6,11}, {2,7}, {3,8} and {4,9}.
            // Every channel lands in exactly one group, and channels moved together are always
            // five indices apart.
            int[][] Level2Arrays = Enumerable.Range(0, 5).Select(begin => Enumerable.Range(0, BandWitdth).Select(step => begin + step * 5).Where(channelIndex => channelIndex < channelConfiguration.MecoProductChannels.Count).ToArray()).ToArray();
            var responseCurve = RunModel(realEarModel, modelInputSource, inputLevel, frequenciesUsedForRms);
            bool recalculateRmsAndResponse = false;

            if (_debugDumpingCurves)
            {
                DumpCurve(channelConfiguration, "Target", targetCurve, targetCurve, frequenciesUsedForRms);
                DumpCurve(channelConfiguration, "Response before starting", responseCurve, targetCurve, frequenciesUsedForRms);
            }

            double[] RmsForChannelWidth = new double[channelConfiguration.MecoProductChannels.Count];
            int[] NextMovements = new int[channelConfiguration.MecoProductChannels.Count];
            // The two seeds make the first pass always run, since 1000000 is less than 1000001.
            // Each later pass runs only if the overall RMS strictly dropped.
            double PreviousRms = 1000001.0;
            double CurrentRms = 1000000.0;
            int[] BackupPositions = null;

            while (CurrentRms < PreviousRms)
            {
                PreviousRms = CurrentRms;
                // The snapshot is taken at the start of each pass, so the restore after the loop
                // undoes only the last pass.
                BackupPositions = adjustmentCollectionToMove.Select(adj => adj.Position).ToArray();

                foreach (var channelsInOneLevel in Level2Arrays)
                {
                    if (recalculateRmsAndResponse)
                    {
                        responseCurve = RunModel(realEarModel, modelInputSource, inputLevel, frequenciesUsedForRms);
                        recalculateRmsAndResponse = false;
                    }
                    var previousResponseCurve = responseCurve;

                    foreach (var channelIndex in channelsInOneLevel)
                    {
                        // This is the baseline RMS over the channel plus two siblings, taken from
                        // the response before this group moves. It is compared against the value
                        // after the move below.
                        RmsForChannelWidth[channelIndex] = _targetMatchDeltaCalculator.CalculateRmsForChannelWidthPlusSiblings(responseCurve, targetCurve, channelIndex, 2);
                        NextMovements[channelIndex] = _targetMatchDeltaCalculator.CalculateChannelNextMovement(responseCurve, targetCurve, channelIndex);
                        var newAdjustment = adjustmentCollectionToMove[channelIndex].Position + NextMovements[channelIndex];
                        // A zero step, or a position TrySetPosition rejects, is recorded as 0 so
                        // the checking loop below skips that channel.
                        if (NextMovements[channelIndex] != 0 && adjustmentCollectionToMove[channelIndex].TrySetPosition(newAdjustment))
                        {
                            recalculateRmsAndResponse = true;
                        }
                        else
                        {
                            NextMovements[channelIndex] = 0;
                        }
                    }

                    // The model is run once per group, after all of the group's moves, rather than
                    // once per channel.
                    if (recalculateRmsAndResponse)
                    {
                        responseCurve = RunModel(realEarModel, modelInputSource, inputLevel, frequenciesUsedForRms);
                        recalculateRmsAndResponse = false;
                    }
                    if (_debugDumpingCurves)
                    {
                        var x = RunModel(realEarModel, modelInputSource, inputLevel, frequenciesUsedForRms);
                        DumpCurve(channelConfiguration, "Response attempt for Group " + channelsInOneLevel[0].ToString(), x, targetCurve, frequenciesUsedForRms);
                    }

                    bool anyMovedSoAttemptDidSomething = false;
                    foreach (var channelIndex in channelsInOneLevel)
                    {
                        if (NextMovements[channelIndex] != 0)
                        {
                            double rms = _targetMatchDeltaCalculator.CalculateRmsForChannelWidthPlusSiblings(responseCurve, targetCurve, channelIndex, 2);
                            // A move that makes the local RMS worse is undone by subtracting the
                            // same step. An equal RMS keeps the move.
                            if (Math.Abs(RmsForChannelWidth[channelIndex]) < Math.Abs(rms))
                            {
                                RestoreAdjustmentAndSiblingsToPreviousPositions(adjustmentCollectionToMove[channelIndex], channelIndex, NextMovements[channelIndex], null);
                                // After an undo, the cached response no longer matches the
                                // positions, so the next group or the end of the pass must rerun
                                // the model.
                                recalculateRmsAndResponse = true;
                            }
                            else
                            {
                                RmsForChannelWidth[channelIndex] = rms;
                                anyMovedSoAttemptDidSomething = true;
                            }
                        }
                    }
                    // When every move in the group was undone or none was made, the positions
                    // match the response from before the group, so that curve is reused and no
                    // model run is needed.
                    if (!anyMovedSoAttemptDidSomething)
                    {
                        responseCurve = previousResponseCurve;
                        recalculateRmsAndResponse = false;
                    }
                    if (_debugDumpingCurves)
                    {
                        var x = RunModel(realEarModel, modelInputSource, inputLevel, frequenciesUsedForRms);
                        DumpCurve(channelConfiguration, "Response after Group " + channelsInOneLevel[0].ToString(), x, targetCurve, frequenciesUsedForRms);
                    }
                }

                if (recalculateRmsAndResponse)
                {
                    responseCurve = RunModel(realEarModel, modelInputSource, inputLevel, frequenciesUsedForRms);
                    recalculateRmsAndResponse = false;
                }
                CurrentRms = PRINOZO.VirtualFitting.ComponentFramework.Utils.RootMeanSquareCalculator.Calculate(new Spectrum[] { responseCurve }, new[] { targetCurve });
            }

            // If the last pass raised the RMS, every adjustment goes back to the snapshot from the
            // start of that pass. An equal RMS keeps the current positions.
            if (PreviousRms < CurrentRms)
            {
                for (int i = 0; i < adjustmentCollectionToMove.Count; i++)
                {
                    adjustmentCollectionToMove[i].Position = BackupPositions[i];
                }
            }
        }

        /// <summary>
        /// Runs the model.
        /// </summary>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="modelInputSource">The model input source.</param>
        /// <param name="inputLevel">Level of the input.</param>
        /// <param name="frequenciesUsedForRms">The frequencies used for RMS.</param>
        /// <returns>the <see cref="Spectrum" />.</returns>
        private static Spectrum RunModel(IModelingResponseService realEarModel, MecoModelInputSource modelInputSource, int inputLevel, SpectrumDefinition frequenciesUsedForRms)
        {
            return realEarModel.GetModeledResponse(modelInputSource, new List<int>() { inputLevel }, CouplerMode.Coupled2cc, LevelUnit.DB, InputStimulusType.Pink, false).First().Value.AdaptWithInterpolation(frequenciesUsedForRms, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal);
        }

        /// <summary>
        /// Restores the adjustment and siblings to previous positions.
        /// </summary>
        /// <param name="positionAdjustment">The position adjustment.</param>
        /// <param name="channelIndexToRestore">The channel index to restore.</param>
        /// <param name="adjustmentDeltaThatWasMade">The adjustment delta that was made.</param>
        /// <param name="affectedAdjustments">The affected adjustments.</param>
        private static void RestoreAdjustmentAndSiblingsToPreviousPositions(IAdjustment<int> positionAdjustment, int channelIndexToRestore, int adjustmentDeltaThatWasMade, IEnumerable<IAdjustment<int>> affectedAdjustments)
        {
            positionAdjustment.Position -= adjustmentDeltaThatWasMade;
        }

        /// <summary>
        /// Adjusts the loud gain to allow full moderate range
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void AdjustLoudToAllowFullModerateRange(IMecoControls mecoControls, IChannelConfiguration channelConfiguration)
        {
            for (var channelIndex = 0; channelIndex < channelConfiguration.MecoProductChannels.Count; channelIndex++)
            {
                // Loud is placed five positions below soft in every channel, then snapped to an
                // enabled position.
                var newLoudPosition = mecoControls.GainSoft[channelIndex].Position - 5;
                mecoControls.GainLoud[channelIndex].SetClosestEnabledPosition(newLoudPosition);
            }
        }

        /// <summary>
        /// Dump curve icludes[0]Target,[1] Soft, [2] Moderate, and[3] Loud curves.
        /// it only dumps
        /// The most important Target curve is always dumped.
        /// </summary>
        /// <returns>path for dump file</returns>
        internal static string GetDumpCurveFileName()
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DumpNG.csv");
        }

        /// <summary>
        /// Dumps the curve.
        /// </summary>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="description">The description.</param>
        /// <param name="curveToDump">The curve to dump.</param>
        /// <param name="targetCurve">The target curve.</param>
        /// <param name="frequenciesUsedForRms">The frequencies used for RMS.</param>
        private void DumpCurve(IChannelConfiguration channelConfiguration, string description, Spectrum curveToDump, Spectrum targetCurve, SpectrumDefinition frequenciesUsedForRms)
        {
            if (description == "Target")
            {
                StringBuilder strb = new StringBuilder();
                strb.Append(",");
                foreach (var frequency in frequenciesUsedForRms.Frequencies)
                {
                    strb.Append(frequency).Append(",");
                }
                strb.Append(",");
                for (var s = 0; s < channelConfiguration.MecoProductChannels.Count; s++)
                {
                    strb.Append(s).Append(",");
                }

                strb.Append("\r\n");
                System.IO.File.AppendAllText(GetDumpCurveFileName(), strb.ToString());
            }

            var strBuilder = new StringBuilder();
            strBuilder.Append(description).Append(",");
            foreach (var frequency in frequenciesUsedForRms.Frequencies)
            {
                strBuilder.Append(curveToDump[frequency]).Append(",");
            }
            if (description != "Target")
            {
                strBuilder.Append(",");
                for (int i = 0; i < channelConfiguration.MecoProductChannels.Count; i++)
                {
                    var rms = _targetMatchDeltaCalculator.CalculateRmsForChannelWidthPlusSiblings(curveToDump, targetCurve, i, 2);
                    strBuilder.Append(rms).Append(",");
                }
            }
            strBuilder.Append("\r\n");
            System.IO.File.AppendAllText(GetDumpCurveFileName(), strBuilder.ToString());
        }

        /// <summary>
        /// Prepares the instrument for fitting.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="targetMatchPurpose">The purpose to use for target match execution</param>
        public void SetupInstrumentForTargetMatching(IMecoControls mecoControls, IChannelConfiguration channelConfiguration, IVolumeControlFeature volumeControlFeature, TargetMatchPurpose targetMatchPurpose)
        {
            InitializeSoft(mecoControls, channelConfiguration);
            InitializeModerateAndLoud(mecoControls, channelConfiguration);
            SetMaxOutputsToFullOnGain(mecoControls, channelConfiguration);
            SetVolumeControlToFullOnGain(volumeControlFeature);
        }

        /// <summary>
        /// Initializes the volume control feature to full on gain.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        private static void SetVolumeControlToFullOnGain(IVolumeControlFeature volumeControlFeature)
        {
            // This takes the highest position in order and forces it enabled before selecting it,
            // so the volume control sits at full gain while matching.
            var lastPosition = volumeControlFeature.Gain.PositionMap.ToOrderedEnumerable().Last();
            lastPosition.Value.Enabled = true;
            volumeControlFeature.Gain.Position = lastPosition.Key;
        }

        /// <summary>
        /// Inits the soft gains to 24 dB.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        private static void InitializeSoft(IMecoControls mecoControls, IChannelConfiguration channelConfiguration)
        {
            // This is the top position minus the 24 dB reduction, counted in positions using
            // integer division. For example, 64 positions at 2 dB per position give 63 - 12 = 51.
            // Every channel uses the map size of channel 0.
            var offset = mecoControls.AllGains[0].PositionMap.Count - 1 - InitialGainReductionFromFoginDb / mecoControls.ChangeInDbPerGainPosition;
            for (var channelIndex = 0; channelIndex < channelConfiguration.MecoProductChannels.Count; channelIndex++)
            {
                mecoControls.AllGains[channelIndex].Position = offset;
            }
        }

        /// <summary>
        /// Inits the modeerate and loud.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        private static void InitializeModerateAndLoud(IMecoControls mecoControls, IChannelConfiguration channelConfiguration)
        {
            var offset = mecoControls.GainLoud[0].PositionMap.Count - 1 - InitialGainReductionFromFoginDb / mecoControls.ChangeInDbPerGainPosition;
            for (var channelIndex = 0; channelIndex < channelConfiguration.MecoProductChannels.Count; channelIndex++)
            {
                var loud = mecoControls.GainLoud[channelIndex];
                var moderate = mecoControls.GainModerate[channelIndex];
                // Moderate is moved first on each try because it may limit where loud can go. The
                // loop stops once loud reaches the offset or stops moving, so it cannot spin
                // forever. Moderate may be null.
                while (loud.Position != offset)
                {
                    moderate?.SetClosestEnabledPosition(offset);

                    var currentPosition = loud.Position;
                    loud.SetClosestEnabledPosition(offset);

                    // when guessing locking in the higher as an option.
                    if (loud.Position == currentPosition)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Set the max outputs to the highest enabled position possible.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public void SetMaxOutputsToFullOnGain(IMecoControls mecoControls, IChannelConfiguration channelConfiguration)
        {
            for (var channelIndex = 0; channelIndex < channelConfiguration.MecoProductChannels.Count; channelIndex++)
            {
                mecoControls.MaxOutput[channelIndex].Position = mecoControls.MaxOutput[channelIndex].PositionMap.FindMaxEnabledPosition();
            }
        }

        /// <summary>
        /// Modifies the reserve gain on the instrument when required.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="volumeControlTransactionAccess">The volume control transaction access.</param>
        /// <param name="userControlsFeature">The user controls feature.</param>
        /// <param name="originalReserveGain">The original reserve gain.</param>
        /// <param name="fittingConfigurationFeature">The fitting configuration feature.</param>
        /// <param name="changingReserveGainEvent">The changing reserve gain event.</param>
        /// <returns>True if anything changed on the instrument</returns>
        public bool AdjustForReserveGain(IMecoControls mecoControls,
            IVolumeControlFeature volumeControlFeature,
            IVolumeControlTransactionAccess volumeControlTransactionAccess,
            IUserControlsFeature userControlsFeature,
            int originalReserveGain,
            IFittingConfigurationFeature fittingConfigurationFeature,
            EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent,
            TargetMatchSynchronizationData targetMatchSyncData = null)
        {
            // The second-side path runs only when sync data already holds "ReserveGain", which the
            // first side writes, and volume is linked ear to ear. Otherwise this side is treated
            // as the first.
            if (userControlsFeature != null
                && targetMatchSyncData?.ContainsKey("ReserveGain") == true
                && (userControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.Volume)
                || userControlsFeature.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume)))
            {
                return AdjustForReserveGainForSecondSide(mecoControls, volumeControlFeature, volumeControlTransactionAccess, originalReserveGain, fittingConfigurationFeature, changingReserveGainEvent, targetMatchSyncData);
            }

            return AdjustForReserveGainForFirstSide(mecoControls, volumeControlFeature, volumeControlTransactionAccess, originalReserveGain, fittingConfigurationFeature, changingReserveGainEvent, targetMatchSyncData);
        }

        /// <summary>
        /// Modifies the reserve gain on the instrument when required for the first side.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="volumeControlTransactionAccess">The volume control transaction access.</param>
        /// <param name="originalReserveGain">The original reserve gain.</param>
        /// <param name="fittingConfigurationFeature">The fitting configuration feature.</param>
        /// <param name="changingReserveGainEvent">The changing reserve gain event.</param>
        /// <returns>True if anything changed on the instrument</returns>
        protected bool AdjustForReserveGainForFirstSide(IMecoControls mecoControls, IVolumeControlFeature volumeControlFeature, IVolumeControlTransactionAccess volumeControlTransactionAccess, int originalReserveGain, IFittingConfigurationFeature fittingConfigurationFeature, EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent, TargetMatchSynchronizationData targetMatchSyncData = null)
        {
            int desiredReserveGain = originalReserveGain;

            var volumeControlFeatureStepSize = volumeControlFeature.StepSize?.Position;
            var attenuationLimit = volumeControlFeature.AttenuationLimit?.Position;
            // A difference means the reserve gain was already changed from the instrument's
            // remaining reserve gain.
            bool ModifyReserveGainDialogAnswer = originalReserveGain != volumeControlFeature.RemainingReserveGain;   // This is necessary to come up with reserve gain when there is no instrument connected, 
                                                                                                                      // most obvious case - that volume mute is OFF and there is no changes in gain due to MECO module calculations!                                                                                                                  // By default MECO module calculations will indicate that we do not need to change our gain because of amplification of external noises.
            if (!volumeControlFeature.CanAnythingControlVolume && !ModifyReserveGainDialogAnswer)
            {
                volumeControlFeatureStepSize = GetStepSizeDefault(volumeControlFeature);
                if (volumeControlFeatureStepSize.HasValue)
                {
                    targetMatchSyncData?.SetValue("StepSize", volumeControlFeatureStepSize.Value);
                }

                attenuationLimit = GetAttenuationLimitDefault(volumeControlFeature);
                if (attenuationLimit.HasValue)
                {
                    targetMatchSyncData?.SetValue("AttenuationLimit", attenuationLimit.Value);
                }

                SetVolumeControlPositions(volumeControlFeature, volumeControlTransactionAccess, originalReserveGain, attenuationLimit, volumeControlFeatureStepSize, null);
                return false;
            }
            if (mecoControls.AffectsReserveGain != false)
            {
                desiredReserveGain = volumeControlFeature.GetDefaultReserveGain();

                volumeControlFeatureStepSize = GetStepSizeDefault(volumeControlFeature);
                if (volumeControlFeatureStepSize.HasValue)
                {
                    targetMatchSyncData?.SetValue("StepSize", volumeControlFeatureStepSize.Value);
                }

                attenuationLimit = GetAttenuationLimitDefault(volumeControlFeature);
                if (attenuationLimit.HasValue)
                {
                    targetMatchSyncData?.SetValue("AttenuationLimit", attenuationLimit.Value);
                }

                FittingFormulaName fittingFormula = mecoControls.GetCurrentFittingFormula();
                Side side = fittingConfigurationFeature.Side.Position.AsEnum();
                int remainingReserveGain = mecoControls.GetRemainingNoticeableGainFromMaximumWithConstraints(fittingFormula, side);

                // The user is asked only when the instrument cannot give the default reserve gain.
                // With no subscriber, the args keep their default answer.
                if (remainingReserveGain < desiredReserveGain)
                {
                    ChangingReserveGainEventArgs args = new ChangingReserveGainEventArgs();
                    if (changingReserveGainEvent != null)
                    {
                        changingReserveGainEvent(this, args);
                    }

                    // The answer is stored so the second ear can follow the first ear's choice.
                    targetMatchSyncData?.SetValue("ModifyReserveGainDialogAnswer", args.AllowReserveGainToChange);

                    if (args.AllowReserveGainToChange)
                    {
                        // the Maximum Stable Gain was less than the default, but the user
                        //  allows it to be changed to more closely match the prescription.
                        desiredReserveGain = volumeControlFeature.GetMaximumReserveGainPositionNotAffectingResponse(remainingReserveGain);
                    }
                }
            }

            // The first side always publishes its reserve gain. The second side takes the lower of
            // its own value and this one.
            targetMatchSyncData?.SetValue("ReserveGain", desiredReserveGain);

            return SetVolumeControlPositions(volumeControlFeature, volumeControlTransactionAccess, desiredReserveGain, attenuationLimit, volumeControlFeatureStepSize, null);
        }

        /// <summary>
        /// Modifies the reserve gain on the instrument for the second ear when required.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="volumeControlTransactionAccess">The volume control transaction access.</param>
        /// <param name="originalReserveGain">The original reserve gain.</param>
        /// <param name="fittingConfigurationFeature">The fitting configuration feature.</param>
        /// <param name="changingReserveGainEvent">The changing reserve gain event.</param>
        /// <returns>True if anything changed on the instrument</returns>
        protected bool AdjustForReserveGainForSecondSide(IMecoControls mecoControls, IVolumeControlFeature volumeControlFeature, IVolumeControlTransactionAccess volumeControlTransactionAccess, int originalReserveGain, IFittingConfigurationFeature fittingConfigurationFeature, EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent, TargetMatchSynchronizationData targetMatchSyncData = null)
        {
            int desiredReserveGain = originalReserveGain;

            int? volumeControlFeatureStepSize = volumeControlFeature.StepSize?.Position;
            int? attenuationLimit = volumeControlFeature.AttenuationLimit?.Position;
            bool ModifyReserveGainDialogAnswer = originalReserveGain != volumeControlFeature.RemainingReserveGain;   // This is necessary to come up with reserve gain when there is no instrument connected, 
                                                                                                                      // most obvious case - that volume mute is OFF and there is no changes in gain due to MECO module calculations!                                                                                                                  // By default MECO module calculations will indicate that we do not need to change our gain because of amplification of external noises.
            if (!volumeControlFeature.CanAnythingControlVolume && !ModifyReserveGainDialogAnswer)
            {
                volumeControlFeatureStepSize = GetStepSizeDefault(volumeControlFeature);
                attenuationLimit = GetAttenuationLimitDefault(volumeControlFeature);
                SetVolumeControlPositions(volumeControlFeature, volumeControlTransactionAccess, originalReserveGain, attenuationLimit, volumeControlFeatureStepSize, targetMatchSyncData);
                return false;
            }
            if (mecoControls.AffectsReserveGain)
            {
                desiredReserveGain = volumeControlFeature.GetDefaultReserveGain();

                volumeControlFeatureStepSize = GetStepSizeDefault(volumeControlFeature);
                attenuationLimit = GetAttenuationLimitDefault(volumeControlFeature);

                FittingFormulaName fittingFormula = mecoControls.GetCurrentFittingFormula();
                Side side = fittingConfigurationFeature.Side.Position.AsEnum();
                int remainingReserveGain = mecoControls.GetRemainingNoticeableGainFromMaximumWithConstraints(fittingFormula, side);
                if (remainingReserveGain < desiredReserveGain)
                {
                    ChangingReserveGainEventArgs args = new ChangingReserveGainEventArgs();
                    if (changingReserveGainEvent != null)
                    {
                        changingReserveGainEvent(this, args);
                    }

                    // This reads the first ear's stored answer. It is false when no sync data or
                    // no answer exists.
                    bool im_ModifyReserveGainDialogAnswer = targetMatchSyncData != null && targetMatchSyncData.ContainsKey("ModifyReserveGainDialogAnswer") && targetMatchSyncData.GetValue<bool>("ModifyReserveGainDialogAnswer");

                    if (args.AllowReserveGainToChange)
                    {
                        // the Maximum Stable Gain was less than the default, but the user
                        //  allows it to be changed to more closely match the prescription.
                        desiredReserveGain = volumeControlFeature.GetMaximumReserveGainPositionNotAffectingResponse(remainingReserveGain);
                    } 
                    else if (im_ModifyReserveGainDialogAnswer && targetMatchSyncData != null)
                    {
                        // During iterative target match we need to put the first instrument back to the stored position
                        desiredReserveGain = targetMatchSyncData.GetValue<int>("ReserveGain");
                        // The second ear reuses the first ear's stored reserve gain so both
                        // instruments end up at the same value.
                        return SetVolumeControlPositions(volumeControlFeature, volumeControlTransactionAccess, desiredReserveGain, attenuationLimit, volumeControlFeatureStepSize, targetMatchSyncData);
                    }
                }
            }
            else
            {
                desiredReserveGain = originalReserveGain;
            }
            return SetVolumeControlPositions(volumeControlFeature, volumeControlTransactionAccess, desiredReserveGain, attenuationLimit, volumeControlFeatureStepSize, targetMatchSyncData);
        }

        /// <summary>
        /// Sets the volume control positions.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="volumeControlTransactionAccess">The volume control transaction access.</param>
        /// <param name="desiredReserveGain">The desired reserve gain.</param>
        /// <param name="desiredAttenuationLimit">The desired attenuation limit.</param>
        /// <param name="desiredStepSize">The desired step size.</param>
        /// <returns>True if anything changes</returns>
        private static bool SetVolumeControlPositions(IVolumeControlFeature volumeControlFeature, IVolumeControlTransactionAccess volumeControlTransactionAccess, int? desiredReserveGain, int? desiredAttenuationLimit, int? desiredStepSize, TargetMatchSynchronizationData syncData)
        {
            if (desiredAttenuationLimit.HasValue)
            {
                if (syncData?.ContainsKey("AttenuationLimit") == true)
                {
                    // When merged with the other ear, the attenuation limit takes the larger
                    // value, while reserve gain and step size take the smaller. For example,
                    // reserve gains of 10 and 12 give 10.
                    desiredAttenuationLimit = Math.Max(desiredAttenuationLimit.Value, syncData.GetValue<int>("AttenuationLimit"));
                }
                // Values for adjustments this instrument lacks are dropped and passed to the
                // transaction as null.
                if (volumeControlFeature.AttenuationLimit == null)
                {
                    desiredAttenuationLimit = null;
                }
            }
            if (desiredReserveGain.HasValue)
            {
                if (syncData?.ContainsKey("ReserveGain") == true)
                {
                    desiredReserveGain = Math.Min(desiredReserveGain.Value, syncData.GetValue<int>("ReserveGain"));
                }
                if (volumeControlFeature.ReserveGain == null)
                {
                    desiredReserveGain = null;
                }
            }
            if (desiredStepSize.HasValue)
            {
                if (syncData?.ContainsKey("StepSize") == true)
                {
                    desiredStepSize = Math.Min(desiredStepSize.Value, syncData.GetValue<int>("StepSize"));
                }
                if (volumeControlFeature.StepSize == null)
                {
                    desiredStepSize = null;
                }
            }
            return volumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(desiredStepSize, desiredReserveGain, desiredAttenuationLimit, false);
        }

        /// <summary>
        /// Gets the step size default.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <returns>Best volume control step size; null if button volume control</returns>
        private static int? GetStepSizeDefault(IVolumeControlFeature volumeControlFeature)
        {
            // No step size default is given for a digital volume control range, for digital rotary
            // rules, or when there is no step size adjustment.
            if (volumeControlFeature.DigitalVolumeControlRange != null)
            {
                return null;
            }
            if (volumeControlFeature.ShouldFollowDigitalRotaryRules)
            {
                return null;
            }
            if (volumeControlFeature.StepSize == null)
            {
                return null;
            }
            // The highest enabled step size is used.
            return volumeControlFeature.StepSize.PositionMap.FindMaxEnabledPosition();
        }

        /// <summary>
        /// Gets the attentuation limit default.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <returns>Null if the instrument DB does not define attenuation limit</returns>
        private static int? GetAttenuationLimitDefault(IVolumeControlFeature volumeControlFeature)
        {
            if (volumeControlFeature.AttenuationLimit != null)
            {
                return volumeControlFeature.GetDefaultAttenuationLimit();
            }
            return null;
        }

        /// <summary>
        /// Applies the gain limits per band.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="environmentsFeature">The environments feature.</param>
        /// <param name="acousticOptionsFeature">The acoustic options feature.</param>
        /// <param name="isFrequencyTranslationTurnedOn">If true, then frequency translation is turned on.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="patientInformationFeature">The patient information feature.</param>
        /// <param name="fittingConfigurationFeature">The fitting configuration feature.</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        public virtual void ApplyGainLimitsPerBand(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, IEnvironmentsFeature environmentsFeature, IAcousticOptionsFeature acousticOptionsFeature, bool isFrequencyTranslationTurnedOn, IVolumeControlFeature volumeControlFeature, IPatientInformationFeature patientInformationFeature, IFittingConfigurationFeature fittingConfigurationFeature, IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration)
        {
            bool isAcousticPlumbingOpen = acousticOptionsFeature.IsOpen(true);
            bool includeTubing = acousticOptionsFeature.BteConnector?.Position == BteConnector.ThinTube;

            IReadOnlyDictionary<int, double> gainLimitDictionary;
            bool gainLimitApplies = _gainLimitProvider.TryGetGainLimits(hearingAidConfiguration,
                channelConfiguration.MecoFirmwareChannelCount,
                isAcousticPlumbingOpen,
                includeTubing,
                isFrequencyTranslationTurnedOn,
                out gainLimitDictionary);
            if (gainLimitApplies)
            {
                var channelPositionDictionary = CalculateAndConvertGainLimits(
                    hearingAidConfiguration,
                    mecoControls,
                    electroAcousticModel,
                    channelConfiguration,
                    gainLimitDictionary,
                    volumeControlFeature,
                    patientInformationFeature,
                    fittingConfigurationFeature,
                    isAcousticPlumbingOpen);

                ApplyGainLimits(mecoControls, channelPositionDictionary);
            }
        }
        #endregion

        /// <summary>
        /// Fine Tunes the max output curve.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="target">The target.</param>
        /// <param name="realEarModel">The real ear model.</param>
        /// <param name="eaModel">The ea model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="targetMatchPurpose">The purpose to use for target match execution</param>
        public void FineTuneMaxOutput(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IElectroAcousticModel eaModel, IChannelConfiguration channelConfiguration, TargetMatchPurpose targetMatchPurpose)
        {
            // This is the clipping allowance in dB per firmware channel, indexed by the highest
            // firmware index in the product channel. Only indexes 0 to 23 are covered.
            int[] allowedClippingAboveMaxInDB = new int[] { 6, 6, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
            var pvt = eaModel.GetComponent<IModelSpectrumProvider>();

            var mpoInputLevel = target[InputLevelCategory.MPO].InputLevel;
            var realEarM = realEarModel.GetModeledResponse(mecoControls.ModelInputSource, new List<int>() { mpoInputLevel }, CouplerMode.Coupled2cc, LevelUnit.DB, InputStimulusType.Pink, false);
            var mecoDefinition = pvt.GetMECOSpectrumDefinition();
            var inputSpectrum = realEarM[mpoInputLevel].AdaptWithInterpolation(mecoDefinition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal);
            var targetSpectrum = target[InputLevelCategory.MPO].GetOutputSpectrum().AdaptWithInterpolation(mecoDefinition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal);
            var differenceSpectrum = inputSpectrum - targetSpectrum;

            for (int channelIndex = 0; channelIndex < channelConfiguration.MecoProductChannels.Count; channelIndex++)
            {
                var currentProductChannel = channelConfiguration.MecoProductChannels[channelIndex] as ProductChannel;
                var maxSplitChannelIndex = currentProductChannel.FirmwareChannelIndexes.Max();
                // The allowance is turned into a number of positions to keep below the stable
                // maximum.
                var possibleOutputExtension = Convert.ToInt32(Math.Ceiling((double)(allowedClippingAboveMaxInDB[maxSplitChannelIndex] / mecoControls.ChangeInDbPerGainPosition)));

                var diffInChannel = differenceSpectrum.GetValuesInFrequencyRange(currentProductChannel.LowFrequency, currentProductChannel.HighFrequency);
                var measValueSum = 0.0;
                var measValueCounter = 0;
                // Only frequencies where the response is above the target are averaged. If there
                // are none, the average is 0 and the position stays as it is, unless it exceeds
                // the cap.
                foreach (double measValue in diffInChannel)
                {
                    if (measValue > 0)
                    {
                        measValueSum += measValue;
                        measValueCounter++;
                    }
                }

                var avg = (measValueCounter > 0) ? (measValueSum / measValueCounter) : 0.0;
                var targetChangeinDb = avg / mecoControls.ChangeInDbPerGainPosition;

                // Outside swap fit, the reduction is rounded up, so 1.2 positions gives 2. During
                // swap fit it rounds to nearest and gives 1.
                targetChangeinDb = targetMatchPurpose != TargetMatchPurpose.TargetMatchDuringSwapFit ? Math.Ceiling(targetChangeinDb) : Math.Round(targetChangeinDb);

                var changeinDb = Convert.ToInt32(targetChangeinDb);
                var maxOutputAdjustment = mecoControls.MaxOutput[channelIndex];
                var desiredPosition = maxOutputAdjustment.Position - changeinDb;
                // This returns the index in the ordered map, not the position key.
                var stableMaxIndex = FindMaxEnabledPosition(maxOutputAdjustment.PositionMap);

                // The position is capped at the stable maximum, less the clipping allowance except
                // during swap fit, and is never raised above the desired value.
                desiredPosition = Math.Min(targetMatchPurpose == TargetMatchPurpose.TargetMatchDuringSwapFit ? stableMaxIndex : stableMaxIndex - possibleOutputExtension, desiredPosition);
                maxOutputAdjustment.SetClosestEnabledPosition(desiredPosition);
            }
        }

        /// <summary>
        /// Target matches for music MECO.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="environmentsFeature">The environments feature.</param>
        /// <param name="acousticOptionsFeature">The acoustic options feature.</param>
        /// <param name="isFrequencyTranslationTurnedOn">If true, then frequency translation is turned on.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="target">The target.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="targetGenerationService">The target generation service.</param>
        /// <param name="targetMatchPurpose">The purpose to use for target match execution</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        public virtual void TargetMatchForMusicMeco(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, IEnvironmentsFeature environmentsFeature, IAcousticOptionsFeature acousticOptionsFeature, bool isFrequencyTranslationTurnedOn, IVolumeControlFeature volumeControlFeature, ITarget target, IChannelConfiguration channelConfiguration, ITargetGenerationService targetGenerationService, TargetMatchPurpose targetMatchPurpose, IElectroAcousticModel electroAcousticModel)
        {
            // The model input's preset is used when it has one; otherwise the normal preset is
            // used.
            var targetPreset = mecoControls.ModelInputSource.ToOptionalPresetIndex() ?? environmentsFeature.GetStarNormalPresetIndex();
            var targetInGain = GetMusicTargetIn2CCGain(targetGenerationService, targetPreset);

            var definition = new SpectrumDefinition(channelConfiguration.MecoFirmwareChannels.Select(c => c.ModelCenterFrequency));
            var (softLevels, moderateLevels, loudLevels) = GetTargetLevels(targetInGain, definition);

            var acousticTargetSoft = new double[channelConfiguration.MecoFirmwareChannels.Count];
            var acousticTargetModerate = new double[channelConfiguration.MecoFirmwareChannels.Count];
            var acousticTargetLoud = new double[channelConfiguration.MecoFirmwareChannels.Count];
            // Each product channel gets the mean of its firmware channels' levels, so all firmware
            // channels in it share one target.
            for (var productChannelIndex = 0; productChannelIndex < channelConfiguration.MecoProductChannels.Count; productChannelIndex++)
            {
                var currentProductChannel = channelConfiguration.MecoProductChannels[productChannelIndex];
                var indexStart = currentProductChannel.FirmwareChannelIndexes[0];
                var indexLength = currentProductChannel.FirmwareChannelIndexes.Count;
                var currentSoftValue = softLevels.Skip(indexStart).Take(indexLength).Average();
                var currentModerateValue = moderateLevels.Skip(indexStart).Take(indexLength).Average();
                var currentLoudValue = loudLevels.Skip(indexStart).Take(indexLength).Average();
                foreach (var firmwareChannelIndex in currentProductChannel.FirmwareChannelIndexes)
                {
                    acousticTargetSoft[firmwareChannelIndex] = currentSoftValue;
                    acousticTargetModerate[firmwareChannelIndex] = currentModerateValue;
                    acousticTargetLoud[firmwareChannelIndex] = currentLoudValue;
                }
            }

            var (digitalTargetSoft, digitalTargetModerate, digitalTargetLoud) = GetDigitalTargetLevelsFromAcousticLevels(mecoControls, electroAcousticModel, acousticTargetSoft, acousticTargetModerate, acousticTargetLoud);

            var presetToUse = mecoControls as IModelInputMecoPreset;

            for (var productChannelIndex = 0; productChannelIndex < channelConfiguration.MecoProductChannels.Count; productChannelIndex++)
            {
                var currentProductChannel = channelConfiguration.MecoProductChannels[productChannelIndex];
                var mecoIndices = new int[mecoControls.UnconstrainedGainSoft[productChannelIndex].PositionMap.OrderedPositions.Count];
                var moderateIndices = new int[mecoControls.UnconstrainedGainModerate[productChannelIndex].PositionMap.OrderedPositions.Count];
                var mpoIndices = new int[mecoControls.UnconstrainedGainLoud[productChannelIndex].PositionMap.OrderedPositions.Count];

                foreach (var firmwareChannelIndex in currentProductChannel.FirmwareChannelIndexes)
                {
                    // Each firmware channel casts one vote for the position closest to its digital
                    // loud gain.
                    var position = mecoControls.FindClosestPositionForGain(digitalTargetLoud[firmwareChannelIndex], productChannelIndex);
                    mpoIndices[position]++;
                }
                {
                    var mpoPosition = VoteOnPosition(mpoIndices);
                    mecoControls.UnconstrainedGainLoud[productChannelIndex].SetClosestEnabledPosition(mpoPosition);
                    {
                        // The kneepoint 3 gain of the channel's first firmware channel is the
                        // lower bound for the soft targets.
                        var gainAtThreshold3 = presetToUse.GainAtThresholdKneepoint3[currentProductChannel.FirmwareChannelIndexes[0]];
                        foreach (var firmwareChannelIndex in currentProductChannel.FirmwareChannelIndexes)
                        {
                            var softTarget = digitalTargetSoft[firmwareChannelIndex].LimitByLowerBound(gainAtThreshold3);
                            var position = mecoControls.FindClosestPositionForGain(softTarget, productChannelIndex);
                            mecoIndices[position]++;

                            var posMod = mecoControls.FindClosestPositionForGain(digitalTargetModerate[firmwareChannelIndex], productChannelIndex);
                            moderateIndices[posMod]++;
                        }
                        {
                            var mecoPosition = VoteOnPosition(mecoIndices);
                            {
                                var moderatePosition = VoteOnPosition(moderateIndices);

                                mecoControls.UnconstrainedGainModerate[productChannelIndex].SetClosestEnabledPosition(moderatePosition);
                                mecoControls.UnconstrainedGainSoft[productChannelIndex].SetClosestEnabledPosition(mecoPosition);
                            }
                        }
                    }
                }
            }

            // Compression ratio 3 is updated only after all channels are set.
            mecoControls.UpdateCompressionRatio3();
        }

        /// <summary>
        /// Votes on which one of the provided positions is the winner
        /// </summary>
        /// <param name="candidatePositions">The candidate for winning position.</param>
        /// <returns>Index of the position with the most votes</returns>
        private static int VoteOnPosition(int[] candidatePositions)
        {
            // vote on the highest index (lowest gain), reduces overprediction of max output
            int bestVotes = -1;
            int bestIndex = -1;
            for (int i = candidatePositions.Length - 1; i >= 0; i--)
            {
                if (candidatePositions[i] > bestVotes)
                {
                    bestIndex = i;
                    bestVotes = candidatePositions[i];
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// Gets the digital target levels from acoustic levels.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        /// <param name="acousticTargetSoft">The acoustic target soft.</param>
        /// <param name="acousticTargetModerate">The acoustic target moderate.</param>
        /// <param name="acousticTargetLoud">The acoustic target loud.</param>
        /// <returns>Digital target soft, digital target moderate, and digital target loud</returns>
        private (IReadOnlyList<double>, IReadOnlyList<double>, IReadOnlyList<double>) GetDigitalTargetLevelsFromAcousticLevels(IMecoControls mecoControls, IElectroAcousticModel electroAcousticModel, double[] acousticTargetSoft, double[] acousticTargetModerate, double[] acousticTargetLoud)
        {
            var valuePairGenerator = electroAcousticModel.GetComponent<IAcousticValuePairGenerator>();
            var softParameterId = mecoControls.ParameterIdentifierProvider.GainAtThresholdKneepoint1Parameter;
            var digitalTargetSoft = ((IEnumerable<AcousticValuePair<double>>)valuePairGenerator.GenerateAcousticValuePairFromAcoustic(electroAcousticModel, softParameterId, acousticTargetSoft)).Select(a => a.DigitalValue).ToArray();
            var digitalTargetSoftQuantized = QuantizeDigitalValues(softParameterId, digitalTargetSoft);
            var moderateParameterId = mecoControls.ParameterIdentifierProvider.GainAtThresholdKneepoint2Parameter;
            var digitalTargetModerate = ((IEnumerable<AcousticValuePair<double>>)valuePairGenerator.GenerateAcousticValuePairFromAcoustic(electroAcousticModel, moderateParameterId, acousticTargetModerate)).Select(a => a.DigitalValue).ToArray();
            var digitalTargetModerateQuantized = QuantizeDigitalValues(moderateParameterId, digitalTargetModerate);
            var loudParameterId = mecoControls.ParameterIdentifierProvider.GainAtThresholdKneepoint3Parameter;
            var digitalTargetLoud = ((IEnumerable<AcousticValuePair<double>>)valuePairGenerator.GenerateAcousticValuePairFromAcoustic(electroAcousticModel, loudParameterId, acousticTargetLoud)).Select(a => a.DigitalValue).ToArray();
            var digitalTargetLoudQuantized = QuantizeDigitalValues(loudParameterId, digitalTargetLoud);
            return (digitalTargetSoftQuantized, digitalTargetModerateQuantized, digitalTargetLoudQuantized);
        }

        /// <summary>
        /// Gets the target levels.
        /// </summary>
        /// <param name="targetInGain">The target in gain.</param>
        /// <param name="definition">The definition.</param>
        /// <returns>Soft, moderate, and loud target levels in digital units.</returns>
        private static (IReadOnlyList<double>, IReadOnlyList<double>, IReadOnlyList<double>) GetTargetLevels(ITarget targetInGain, SpectrumDefinition definition)
        {
            var softLevels = targetInGain[InputLevelCategory.Soft].GetOutputSpectrum().AdaptWithInterpolation(definition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal).Levels;
            var moderateLevels = targetInGain[InputLevelCategory.Moderate].GetOutputSpectrum().AdaptWithInterpolation(definition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal).Levels;
            var loudLevels = targetInGain[InputLevelCategory.Loud].GetOutputSpectrum().AdaptWithInterpolation(definition, InterpolationAlgorithm.Cubic, ExtrapolationMethod.Horizontal).Levels;
            return (softLevels, moderateLevels, loudLevels);
        }

        /// <summary>
        /// Applies digital parameter quantization rules to the requested target values.
        /// </summary>
        /// <param name="parameterIdentifier">The parameter identifier to use.</param>
        /// <param name="digitalTargetValues">The digital target values.</param>
        /// <returns>A quantized version of the values passed in</returns>
        private IReadOnlyList<double> QuantizeDigitalValues(ParameterIdentifier parameterIdentifier, IReadOnlyList<double> digitalTargetValues)
        {
            var digitalInstrumentValues = new DigitalInstrumentValues();
            digitalInstrumentValues.Add(parameterIdentifier, digitalTargetValues);
            // Only the first entry of the quantizer's result is used; it holds this single
            // parameter's values.
            return (IReadOnlyList<double>) _digitalParameterValuesQuantizer.QuantizeValues(digitalInstrumentValues).ElementAt(0).Value;
        }

        /// <summary>
        /// Gets the music target in2cc gain.
        /// </summary>
        /// <param name="targetGenerationService">The target generation service.</param>
        /// <param name="presetIndex">Memory index of target preset</param>
        /// <returns>ITarget containing 50/65/80 in 2cc Gain</returns>
        private static ITarget GetMusicTargetIn2CCGain(ITargetGenerationService targetGenerationService, int presetIndex)
        {
            // This builds a music target at 50, 65 and 80 dB inputs, in 2cc SPL.
            return targetGenerationService.GenerateTargetForFittingFormula(FittingFormulaName.Music, presetIndex, new List<int> { 50, 65, 80 }, CouplerMode.Coupled2cc, LevelUnit.SPL, InputStimulusType.Speech);
        }

        /// <summary>
        /// Converts the acoustic gain to digital gain.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        /// <param name="acousticGainValue">The acoustic gain value.</param>
        /// <param name="totalChannelCount">The total channel count.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>the <see cref="double" />.</returns>
        protected static double ConvertAcousticGainToDigitalGain(IMecoControls mecoControls, IElectroAcousticModel electroAcousticModel, double acousticGainValue, int totalChannelCount, int channelIndex)
        {
            var parameterIdentifier = (mecoControls as IModelInputMecoPreset).GainAtThresholdKneepoint1ParameterIdentifier;
            var acousticValues = new List<double>(totalChannelCount);
            // Every channel is zero except the one converted, so only that channel's digital value
            // is read back.
            acousticValues.AddRange(Enumerable.Repeat(0.0, totalChannelCount));
            acousticValues[channelIndex] = acousticGainValue;
            var digitalGainForEachChannel = electroAcousticModel.GetComponent<IAcousticValuePairGenerator>().GenerateAcousticValuePairFromAcoustic(electroAcousticModel, parameterIdentifier, acousticValues) as IList<AcousticValuePair<double>>;
            return digitalGainForEachChannel[channelIndex].DigitalValue;
        }

        /// <summary>
        /// Gets the maximum gain.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>the <see cref="double" />.</returns>
        protected static double GetMaxGain(IMecoControls mecoControls, int channelIndex)
        {
            return (mecoControls as IModelInputMecoPreset).GainMaximumValue[channelIndex];
        }

        /// <summary>
        /// Gets the maximum volume control gain.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <returns>the <see cref="double" />.</returns>
        protected static double GetMaxVolumeControlGain(IVolumeControlFeature volumeControlFeature)
        {
            var volumeControlTable = volumeControlFeature;
            var volumeControlGainMaximum = volumeControlFeature.Gain.PositionMap.FindMaxEnabledPosition();
            var volumeControlTableIndex = volumeControlFeature.GetGainParameterValueForPosition(volumeControlGainMaximum);
            // The gain parameter value for the top enabled position indexes the volume control
            // table.
            return volumeControlTable.VolumeControlTable[volumeControlTableIndex];
        }

        /// <summary>
        /// Gets the instrument reserve gain.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <returns>the <see cref="double" />.</returns>
        protected static double GetInstrumentReserveGain(IVolumeControlFeature volumeControlFeature)
        {
            return volumeControlFeature.ReserveGain.Position;
        }

        /// <summary>
        /// Finds the min index between the maximum gain and desired gain limit..
        /// </summary>
        /// <param name="gainAdjustment">The gain adjustment.</param>
        /// <param name="changeInDbPerGainPosition">The change in gain for a single increment in gain position.</param>
        /// <param name="maxGain">The max gain.</param>
        /// <param name="desiredGainLimit">The desired gain limit.</param>
        /// <param name="roundingFunction">The rounding function.</param>
        /// <returns>the <see cref="int" />.</returns>
        protected static int FindBestPositionBasedOnDesiredGainValue(IAdjustment<int> gainAdjustment, int changeInDbPerGainPosition, double maxGain, double desiredGainLimit, Func<double, double> roundingFunction)
        {
            // This is the distance from max gain to the limit, in positions. For example, max 40,
            // limit 30 at 2 dB per position gives 5.
            var currentChangeInGain = (maxGain - desiredGainLimit) / changeInDbPerGainPosition; //changeInDbPerPos is the "slope" of the allowedGain function
            var movementRequiredForSingleness = changeInDbPerGainPosition / 2.0; //we need to move at least a half a step

            // This compares against half the dB step. For example, a step of 2 needs a value above
            // 1 before the gain is lowered below the top enabled position.
            if (currentChangeInGain > movementRequiredForSingleness)
            {
                var rounded = (int)roundingFunction(currentChangeInGain);
                // Counting from the top of the ordered map, 5 picks the entry at Count - 6.
                return gainAdjustment.PositionMap.OrderedPositions[gainAdjustment.PositionMap.Count - rounded - 1];
            }

            return gainAdjustment.PositionMap.FindMaxEnabledPosition();
        }

        /// <summary>
        /// Converts the gain limits to adjustment positions.
        /// </summary>
        /// <param name="gainLimitsMappedToChannels">The gain limits mapped to channels.</param>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="gainLimitTranslationFunction">The gain limit translation function.</param>
        /// <returns>the <see cref="IDictionary{int, int}" />.</returns>
        private static IDictionary<int, int> ConvertGainLimitsToAdjustmentPositions(IReadOnlyDictionary<int, double> gainLimitsMappedToChannels, IMecoControls mecoControls, IVolumeControlFeature volumeControlFeature, IChannelConfiguration channelConfiguration, Func<double, int, double> gainLimitTranslationFunction)
        {
            var channelMappedAdjustmentPositions = new Dictionary<int, int>(gainLimitsMappedToChannels.Count);
            var relevantProductChannelsMappedToFirmwareChannels = GetRelevantProductChannelsMappedToFirmwareChannels(channelConfiguration, gainLimitsMappedToChannels);

            var volumeControlGainMax = GetMaxVolumeControlGain(volumeControlFeature);

            foreach (var channelGrouping in relevantProductChannelsMappedToFirmwareChannels)
            {
                // The limit is the lowest position over the product channel's firmware channels. A
                // zero limit is skipped. If every limit is zero, int.MaxValue remains, and
                // ApplyGainLimits then keeps the current position.
                var position = int.MaxValue;
                var affectedAdjustment = mecoControls.AllGains[channelGrouping.Key];
                foreach (var channelInGroup in channelGrouping.Value)
                {
                    var digitalMaxGain = GetMaxGain(mecoControls, channelInGroup);
                    var gainLimitForChannel = gainLimitsMappedToChannels[channelInGroup];
                    if (gainLimitForChannel == 0)
                    {
                        continue;
                    }

                    var digitalUntranslatedGainLimit = gainLimitTranslationFunction(gainLimitForChannel, channelInGroup);

                    position = Math.Min(FindBestPositionBasedOnDesiredGainValue(
                        affectedAdjustment,
                        mecoControls.ChangeInDbPerGainPosition,
                        digitalMaxGain,
                        digitalUntranslatedGainLimit,
                        (double valueToRound) => Math.Round(valueToRound, MidpointRounding.AwayFromZero)), position);
                }

                channelMappedAdjustmentPositions.Add(channelGrouping.Key, position);
            }

            return channelMappedAdjustmentPositions;
        }

        /// <summary>
        /// Gets the relevant product channels mapped to firmware channels.
        /// </summary>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="gainLimitsMappedToChannels">The gain limits mapped to channels.</param>
        /// <returns>Product channels Mapped to Firmware Channels</returns>
        private static IDictionary<int, IEnumerable<int>> GetRelevantProductChannelsMappedToFirmwareChannels(IChannelConfiguration channelConfiguration, IReadOnlyDictionary<int, double> gainLimitsMappedToChannels)
        {
            IDictionary<int, IEnumerable<int>> productChannelsMappedToFirmwareChannels = new Dictionary<int, IEnumerable<int>>();
            var count = channelConfiguration.MecoProductChannels.Count;
            for (var i = 0; i < count; i++)
            {
                // Where is lazy, so the stored sequence is re-filtered each time it is enumerated.
                var intersects = channelConfiguration.MecoProductChannels[i].FirmwareChannelIndexes.Where(firmwareChannel => gainLimitsMappedToChannels.Keys.Contains(firmwareChannel));
                if (intersects.Any())
                {
                    productChannelsMappedToFirmwareChannels.Add(i, intersects);
                }
            }
            return productChannelsMappedToFirmwareChannels;
        }

        /// <summary>
        /// Finds the max enabled position.
        /// </summary>
        /// <param name="posMap">The position map.</param>
        /// <returns>the <see cref="int" />.</returns>
        /// <exception cref="System.InvalidOperationException">Adjustment has no Enabled Positions.  This shouldn't happen.</exception>
        private static int FindMaxEnabledPosition(IPositionMap<int> posMap)
        {
            // This scans from the top and returns the ordinal of the first enabled entry. It
            // throws when none is enabled.
            for (int i = posMap.Count - 1; i >= 0; i--)
            {
                if (posMap[posMap.OrderedPositions[i]].Enabled)
                {
                    return i;
                }
            }
            throw new InvalidOperationException("Adjustment has no Enabled Positions.  This shouldn't happen.");
        }

        #region Conversion

        /// <summary>
        /// Calculates the and convert gain limits.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        /// <param name="channelConfiguration">The channel configuration.</param>
        /// <param name="gainLimitsMappedToChannels">The gain limits mapped to channels.</param>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="patientInformationFeature">The patient information feature.</param>
        /// <param name="fittingConfigurationFeature">The fitting configuration feature.</param>
        /// <param name="isAcousticPlumbingOpen">If false, then the acoustic plumbing is closed.</param>
        /// <returns>the <see cref="IDictionary{int, int}" />.</returns>
        private IDictionary<int, int> CalculateAndConvertGainLimits(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration, IReadOnlyDictionary<int, double> gainLimitsMappedToChannels, IVolumeControlFeature volumeControlFeature, IPatientInformationFeature patientInformationFeature, IFittingConfigurationFeature fittingConfigurationFeature, bool isAcousticPlumbingOpen)
        {
            Func<double, int, double> conversionFromAcousticToDigitalGain = (gainLimit, channelIndex) =>
            {
                var maxGainForChannel = ConvertAcousticGainToDigitalGain(
                        mecoControls, electroAcousticModel, gainLimit, channelConfiguration.MecoFirmwareChannelCount, channelIndex);
                return maxGainForChannel;
            };

            var channelPositionDictionary = ConvertGainLimitsToAdjustmentPositions(
                gainLimitsMappedToChannels,
                mecoControls,
                volumeControlFeature,
                channelConfiguration,
                conversionFromAcousticToDigitalGain);

            // Next comes the portion of the function that determines whether CROS things need to be applied ("should we turn them off?")
            IReadOnlyDictionary<int, double> crosGainLimits;
            var crosGainLimitsApply = _gainLimitProvider.TryGetCrosGainLimits(hearingAidConfiguration,
                fittingConfigurationFeature.Side.Position == HearingAidSide.Left ? patientInformationFeature.LeftAudiogram.AirConductionThresholds : patientInformationFeature.RightAudiogram.AirConductionThresholds,
                isAcousticPlumbingOpen,
                out crosGainLimits);
            if (crosGainLimitsApply)
            {
                var reserveGain = GetInstrumentReserveGain(volumeControlFeature);
                Func<double, int, double> reserveGainModule = (gainLimit, channelIndex) =>
                {
                    return gainLimit + reserveGain;
                };

                // A second pass adds the reserve gain to each CROS limit. The lower position of the two
                // passes wins per channel.
                var tempChannelMappedPositions = ConvertGainLimitsToAdjustmentPositions(crosGainLimits, mecoControls, volumeControlFeature, channelConfiguration, reserveGainModule);

                foreach (var channelIndex in tempChannelMappedPositions.Keys)
                {
                    if (channelPositionDictionary.ContainsKey(channelIndex))
                    {
                        channelPositionDictionary[channelIndex] = Math.Min(channelPositionDictionary[channelIndex], tempChannelMappedPositions[channelIndex]);
                    }
                    else
                    {
                        channelPositionDictionary.Add(channelIndex, tempChannelMappedPositions[channelIndex]);
                    }
                }
            }

            return channelPositionDictionary;
        }

        /// <summary>
        /// Applies the gain limits.
        /// </summary>
        /// <param name="mecoControls">The meco controls.</param>
        /// <param name="channelPositionMap">The channel position dictionary.</param>
        private static void ApplyGainLimits(IMecoControls mecoControls, IDictionary<int, int> channelPositionMap)
        {
            foreach (var channel in channelPositionMap.Keys)
            {
                var gainPos = mecoControls.AllGains[channel].Position;
                var channelPos = channelPositionMap[channel];
                // Limits can only lower a gain, never raise it.
                mecoControls.AllGains[channel].Position = Math.Min(gainPos, channelPos);
            }
        }
        #endregion
    }
}
