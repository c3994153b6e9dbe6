using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// Rules class that ensures changes to MeCo and Fbcienabled gains will appropriately compress
    /// the full-on gain curves, and apply appropriate gain offsets that respect the gain step size.
    /// </summary>
    public class MecoGainCompressionRules
    {
        /// <summary>
        /// The max gain per-channel
        /// </summary>
        private readonly List<double> _maxChannelGains;

        /// <summary>
        /// The min gain per-channe
        /// </summary>
        private readonly List<double> _minChannelGains;

        /// <summary>
        /// Channel configuration object
        /// </summary>
        private readonly IChannelConfiguration _channelConfiguration;

        /// <summary>
        /// The input-level kneepoints per gain category
        /// </summary>
        private readonly ReadOnlyDictionary<MecoGainOffsetCategory, List<double>> _thresholdKneepoints;

        /// <summary>
        /// The original gain-to-kneepoint curves per gain category
        /// </summary>
        private readonly ReadOnlyDictionary<MecoGainOffsetCategory, List<double>> _originalGTKs;

        /// <summary>
        /// The working gain-to-kneepoint curves per gain category
        /// </summary>
        private readonly Dictionary<MecoGainOffsetCategory, List<double>> _runningGTKs;

        /// <summary>
        /// The allowed gain bound limit gain category
        /// </summary>
        private readonly Dictionary<MecoGainOffsetCategory, List<(double Min, double Max)>> _allowedGainBounds;

        /// <summary>
        /// The change in DB per gain position
        /// </summary>
        private readonly int _changeInDbPerGainPosition;

        /// <summary>
        /// The maximum permitted compression for the device
        /// </summary>
        private readonly double _maxCompressionRatio;

        /// <summary>
        /// Constructor for the <see cref="MecoGainCompressionRules"/> class.
        /// </summary>
        /// <param name="gainsPositionMap">The gains position map</param>
        /// <param name="changeInDbPerGainPosition">The change in DB per gain position</param>
        /// <param name="maxCompressionRatio">The maximum compression ratio permitted</param>
        /// <param name="destinationParameterValues">The paramter values corresponding to desitnation hearing instrument</param>
        /// <param name="mecoParameterIdProvider">THe MeCo parameter id provider</param>
        /// <param name="channelConfiguration">The channel configuration</param>
        /// <param name="maxChannelGains">The max channel gains</param>
        public MecoGainCompressionRules(IPositionMap<int> gainsPositionMap, int changeInDbPerGainPosition,
            double maxCompressionRatio, DigitalInstrumentValues destinationParameterValues,
            IMecoControlsParameterIdentifierProvider mecoParameterIdProvider, 
            IChannelConfiguration channelConfiguration, IEnumerable<double> maxChannelGains)
        {
            _channelConfiguration = channelConfiguration.ThrowIfNull(nameof(channelConfiguration));
            _changeInDbPerGainPosition = changeInDbPerGainPosition;
            _maxCompressionRatio = maxCompressionRatio;
            // Uses the first and last of OrderedPositions, so the span assumes positions are
            // ordered ascending; an empty map throws here.
            int positionMapRange = gainsPositionMap.OrderedPositions.Last() - gainsPositionMap.OrderedPositions.First();
            _maxChannelGains = maxChannelGains.ToList();
            // Minimum gain per channel is the maximum less the span of the position map in dB.
            // Example: positions 0..20 at 2 dB per step with a maximum of 50 give a minimum of 50
            // - 40 = 10.
            _minChannelGains = new List<double>(maxChannelGains).Select(x => x - (positionMapRange * changeInDbPerGainPosition)).ToList();
            // Each category starts with a (0, 0) bound per channel; the bounds are recomputed per
            // channel by UpdateAllowedGainBounds before any of them is read in ApplyMecoChanges.
            var initialMinMaxTuple = Enumerable.Repeat(0.0, maxChannelGains.Count()).Select(x => (x, x)).ToList();
            // Each category gets its own list built from the shared template, because bounds are
            // later written per category and index.
            _allowedGainBounds = new Dictionary<MecoGainOffsetCategory, List<(double Min, double Max)>>
            {
                { MecoGainOffsetCategory.SoftGain, new List<(double Min, double Max)>(initialMinMaxTuple) },
                { MecoGainOffsetCategory.ModerateGain, new List<(double Min, double Max)>(initialMinMaxTuple) },
                { MecoGainOffsetCategory.LoudGain, new List<(double Min, double Max)>(initialMinMaxTuple) },
            };
            _thresholdKneepoints = new Dictionary<MecoGainOffsetCategory, List<double>>
            {
                {
                    MecoGainOffsetCategory.SoftGain,
                    destinationParameterValues[mecoParameterIdProvider.ThresholdKneepoint1Parameter] as List<double>
                },
                {
                    MecoGainOffsetCategory.ModerateGain,
                    destinationParameterValues[mecoParameterIdProvider.ThresholdKneepoint2Parameter] as List<double>
                },
                {
                    MecoGainOffsetCategory.LoudGain,
                    destinationParameterValues[mecoParameterIdProvider.ThresholdKneepoint3Parameter] as List<double>
                }
            }.ToReadOnlyDictionary();
            // The running curves are the lists held in destinationParameterValues, not copies, so
            // every write to _runningGTKs changes the destination parameter values directly.
            _runningGTKs = new Dictionary<MecoGainOffsetCategory, List<double>>
            {
                {
                    MecoGainOffsetCategory.SoftGain,
                    destinationParameterValues[mecoParameterIdProvider.GainAtThresholdKneepoint1Parameter] as List<double>
                },
                {
                    MecoGainOffsetCategory.ModerateGain,
                    destinationParameterValues[mecoParameterIdProvider.GainAtThresholdKneepoint2Parameter] as List<double>
                },
                {
                    MecoGainOffsetCategory.LoudGain,
                    destinationParameterValues[mecoParameterIdProvider.GainAtThresholdKneepoint3Parameter] as List<double>
                }
            };
            // The original curves are snapshotted through arrays so later writes to the running
            // lists do not alter them; offsets are always applied relative to these originals.
            double[] softGTKMirror = new double[_runningGTKs[MecoGainOffsetCategory.SoftGain].Count];
            double[] moderateGTKMirror = new double[_runningGTKs[MecoGainOffsetCategory.ModerateGain].Count];
            // The loud mirror is sized from the moderate curve, so the loud curve must not have
            // more entries than the moderate one or CopyTo throws.
            double[] loudGTKMirror = new double[_runningGTKs[MecoGainOffsetCategory.ModerateGain].Count];
            _runningGTKs[MecoGainOffsetCategory.SoftGain].CopyTo(softGTKMirror);
            _runningGTKs[MecoGainOffsetCategory.ModerateGain].CopyTo(moderateGTKMirror);
            _runningGTKs[MecoGainOffsetCategory.LoudGain].CopyTo(loudGTKMirror);
            _originalGTKs = new Dictionary<MecoGainOffsetCategory, List<double>>
            {
                {
                    MecoGainOffsetCategory.SoftGain, new List<double>(softGTKMirror)
                },
                {
                    MecoGainOffsetCategory.ModerateGain, new List<double>(moderateGTKMirror)
                },
                {
                    MecoGainOffsetCategory.LoudGain, new List<double>(loudGTKMirror)
                }
            }.ToReadOnlyDictionary();
        }

        /// <summary>
        /// Applies all the necessary MECO and TalnoMex gains changes in compliance with rules
        /// guaranteeing proper compression ratios in each instance.
        /// </summary>
        /// <param name="offsetsPerCategory">The gain offsets per the requested meco gain category</param>
        public void ApplyMecoChanges(ReadOnlyDictionary<MecoGainOffsetCategory, int[]> offsetsPerCategory)
        {
            // Offsets must be whole multiples of the step size. Example: with 2 dB per step, an
            // offset of 3 throws while 4 passes. A step size of zero throws DivideByZeroException
            // here.
            if (offsetsPerCategory.Values.Any(x => x.Any(v => v % _changeInDbPerGainPosition != 0)))
            {
                throw new ArgumentException($@"Offset values must be divisible by the gain step size of {_changeInDbPerGainPosition} in order to be applied.");
            }
            // Processing order matters: AllGains shifts every curve first, then soft and loud are
            // placed, and moderate last so it can be clamped between the already adjusted
            // neighbours.
            MecoGainOffsetCategory[] gainsCategoryToProcess =
            {
                MecoGainOffsetCategory.AllGains, MecoGainOffsetCategory.SoftGain, MecoGainOffsetCategory.LoudGain,
                MecoGainOffsetCategory.ModerateGain
            };
            List<(MecoGainOffsetCategory, int /*ChannelIndex*/, int /*OffsetValue*/)> pendingOffsetChanges =
                new List<(MecoGainOffsetCategory, int /*ChannelIndex*/, int /*OffsetValue*/)>();
            foreach (MecoGainOffsetCategory gainCategory in gainsCategoryToProcess)
            {
                // Every category in this array must be present in offsetsPerCategory or the
                // indexer throws, and each array must be indexable by every product channel index.
                int[] offsetsForCurrentCategory = offsetsPerCategory[gainCategory];
                foreach (IProductChannel productChannel in _channelConfiguration.MecoProductChannels)
                {
                    // One product channel can map to several firmware channels; each firmware
                    // channel receives the same offset as a separate pending change.
                    int offsetValueForChannel = offsetsForCurrentCategory[productChannel.Index];
                    IReadOnlyList<int> pysicalChannelIndexes = productChannel.FirmwareChannelIndexes;
                    foreach (int physicalChannelIndex in pysicalChannelIndexes)
                    {
                        pendingOffsetChanges.Add((gainCategory, physicalChannelIndex, offsetValueForChannel));
                    }
                }
            }
            List<(MecoGainOffsetCategory, int /*ChannelIndex*/, int /*OffsetValue*/)> updatedOffsetChanges = pendingOffsetChanges;
            List<(MecoGainOffsetCategory, int /*ChannelIndex*/, int /*OffsetValue*/)> pendingOffsetChangesIterationCopy;

            List<double> softLevelGTKMirror = _originalGTKs[MecoGainOffsetCategory.SoftGain];
            List<double> moderateLevelGTKMirror = _originalGTKs[MecoGainOffsetCategory.ModerateGain];
            List<double> loudLevelGTKMirror = _originalGTKs[MecoGainOffsetCategory.LoudGain];
            List<double> softLevelGTKRunning = _runningGTKs[MecoGainOffsetCategory.SoftGain];
            List<double> moderateLevelGTKRunning = _runningGTKs[MecoGainOffsetCategory.ModerateGain];
            List<double> loudLevelGTKRunning = _runningGTKs[MecoGainOffsetCategory.LoudGain];

            // We enter this loop at least once, and continue to apply changes as long
            // as any item in our change list was able to modify something that wasn't blocked
            // due to compression ratio violations.
            do
            {
                // Each pass walks a snapshot, since entries are removed from pendingOffsetChanges
                // while iterating.
                List<(MecoGainOffsetCategory, int, int)> previousChanges =
                    new List<(MecoGainOffsetCategory, int, int)>(pendingOffsetChanges);
                // The list built in the previous pass is kept so its contents can be compared with
                // what this pass produces.
                pendingOffsetChangesIterationCopy = updatedOffsetChanges;
                updatedOffsetChanges = new List<(MecoGainOffsetCategory, int /*ChannelIndex*/, int /*OffsetValue*/)>();
                foreach ((MecoGainOffsetCategory, int, int) pendingGainChange in previousChanges)
                {
                    int currentChannelIndex = pendingGainChange.Item2;
                    // Bounds depend on the current running curves, so they are refreshed before
                    // reading min and max for this channel.
                    UpdateAllowedGainBounds(currentChannelIndex);
                    double currentGainValue;
                    double appliedGainValue;
                    // AllGains has no per-category bound; NaN marks that only the channel limits
                    // apply in that branch.
                    double minGain = pendingGainChange.Item1 == MecoGainOffsetCategory.AllGains ? double.NaN : _allowedGainBounds[pendingGainChange.Item1][currentChannelIndex].Min;
                    double maxGain = pendingGainChange.Item1 == MecoGainOffsetCategory.AllGains ? double.NaN : _allowedGainBounds[pendingGainChange.Item1][currentChannelIndex].Max;
                    if (pendingGainChange.Item1 == MecoGainOffsetCategory.AllGains)
                    {
                        // For offsets that apply to all gains, there's no immediate range restrictions on kneepoint.
                        // Therefore, it's safe to lay down all changes
                        currentGainValue = softLevelGTKMirror[currentChannelIndex] + pendingGainChange.Item3;
                        // Clamped only to the channel's absolute gain limits, not to the
                        // compression bounds.
                        double allowedGainValue = currentGainValue.LimitByBound(_minChannelGains[currentChannelIndex],
                            _maxChannelGains[currentChannelIndex]);
                        // Moderate and loud move by the same difference as soft, keeping the shape
                        // of the curve while each stays inside channel limits.
                        if (allowedGainValue != softLevelGTKRunning[currentChannelIndex])
                        {
                            double difference = allowedGainValue - softLevelGTKRunning[currentChannelIndex];
                            double moderateAdjusted =
                                (moderateLevelGTKRunning[currentChannelIndex] + difference).LimitByBound(
                                    _minChannelGains[currentChannelIndex], _maxChannelGains[currentChannelIndex]);
                            double loudAdjusted =
                                (loudLevelGTKRunning[currentChannelIndex] + difference).LimitByBound(
                                    _minChannelGains[currentChannelIndex], _maxChannelGains[currentChannelIndex]);

                            softLevelGTKRunning[currentChannelIndex] = allowedGainValue;
                            moderateLevelGTKRunning[currentChannelIndex] = moderateAdjusted;
                            loudLevelGTKRunning[currentChannelIndex] = loudAdjusted;
                        }

                        appliedGainValue = softLevelGTKRunning[currentChannelIndex];
                    }
                    else if (pendingGainChange.Item1 == MecoGainOffsetCategory.SoftGain)
                    {
                        // Offsets add to the original curve, not the running one, so repeated
                        // passes do not accumulate the same offset.
                        currentGainValue = softLevelGTKMirror[currentChannelIndex] + pendingGainChange.Item3;
                        softLevelGTKRunning[currentChannelIndex] =
                            currentGainValue.LimitByBound(minGain, maxGain);

                        // Update the Running GTKs for moderate and loud if needed
                        UpdateAllowedGainBounds(currentChannelIndex);
                        (double limitedModerateGain, double limitedLoudGain) = LimitDualGainsRule(currentChannelIndex);
                        moderateLevelGTKRunning[currentChannelIndex] = limitedModerateGain;
                        loudLevelGTKRunning[currentChannelIndex] = limitedLoudGain;

                        appliedGainValue = softLevelGTKRunning[currentChannelIndex];
                    }
                    else if (pendingGainChange.Item1 == MecoGainOffsetCategory.ModerateGain)
                    {
                        currentGainValue = moderateLevelGTKMirror[currentChannelIndex] + pendingGainChange.Item3;
                        moderateLevelGTKRunning[currentChannelIndex] =
                            currentGainValue.LimitByBound(minGain, maxGain);

                        UpdateAllowedGainBounds(currentChannelIndex);
                        (double softMin, double softMax) =
                            _allowedGainBounds[MecoGainOffsetCategory.SoftGain][currentChannelIndex];
                        (double loudMin, double loudMax) =
                            _allowedGainBounds[MecoGainOffsetCategory.LoudGain][currentChannelIndex];
                        // These soft and loud values are computed but never written back, so a
                        // moderate change alters only the moderate curve.
                        double currentSoftGain = softLevelGTKRunning[currentChannelIndex].LimitByBound(softMin, softMax);
                        double currentLoudGain = loudLevelGTKRunning[currentChannelIndex].LimitByBound(loudMin, loudMax);

                        appliedGainValue = moderateLevelGTKRunning[currentChannelIndex];
                    }
                    else // Focused on loud curve
                    {
                        currentGainValue = loudLevelGTKMirror[currentChannelIndex] + pendingGainChange.Item3;
                        loudLevelGTKRunning[currentChannelIndex] =
                            currentGainValue.LimitByBound(minGain, maxGain);

                        // Update the Running GTKs for moderate and loud if needed
                        UpdateAllowedGainBounds(currentChannelIndex);
                        (double limitedModerateGain, double limitedLoudGain) = LimitDualGainsRule(currentChannelIndex);
                        moderateLevelGTKRunning[currentChannelIndex] = limitedModerateGain;
                        loudLevelGTKRunning[currentChannelIndex] = limitedLoudGain;

                        appliedGainValue = loudLevelGTKRunning[currentChannelIndex];
                    }

                    // Exact equality means clamping left the requested value intact; the change is
                    // then dropped from both lists so it is not replayed.
                    if (currentGainValue == appliedGainValue)
                    {
                        // Effective difference was 0 after clamping, no need to run another iteration
                        pendingOffsetChanges.Remove(pendingGainChange);
                        pendingOffsetChangesIterationCopy.Remove(pendingGainChange);
                        continue;
                    }

                    // The leftover is the amount clamping removed. Example: requested 42 clamped
                    // to 40 gives -2.
                    int updatedOffsetValue = Convert.ToInt32(appliedGainValue - currentGainValue);
                    updatedOffsetChanges.Add((pendingGainChange.Item1, pendingGainChange.Item2, updatedOffsetValue));
                }
            } while (!updatedOffsetChanges.SequenceEqual(pendingOffsetChangesIterationCopy)); // There is a change of list objects after the first run. We should not enter the loop the second time if we definitively know that no subsequent changes were made.

        }

        /// <summary>
        /// Updates the allowed gain limits for the gain kneepoint curves, using compression ratio
        /// limits as a bounding constraint.
        /// </summary>
        /// <param name="index">The channel index</param>
        private void UpdateAllowedGainBounds(int index)
        {
            // bounding the gains by the absolute boundaries of TalnoMex config
            double minAllowedOutputGain = _minChannelGains[index];
            double maxAllowedOutputGain = _maxChannelGains[index];
            Dictionary<MecoGainOffsetCategory, (double, double)> gainBoundingKneepointGain = new Dictionary<MecoGainOffsetCategory, (double, double)>();
            // Soft and loud ranges are both derived from the moderate curve and the maximum
            // compression ratio.
            gainBoundingKneepointGain.Add(MecoGainOffsetCategory.SoftGain, FindCompressionConstrainedRange(index, MecoGainOffsetCategory.ModerateGain, MecoGainOffsetCategory.SoftGain));
            // Moderate is bounded by the loud curve below and the soft curve above on the running
            // gains.
            gainBoundingKneepointGain.Add(MecoGainOffsetCategory.ModerateGain,
                (_runningGTKs[MecoGainOffsetCategory.LoudGain][index],
                    _runningGTKs[MecoGainOffsetCategory.SoftGain][index]));
            gainBoundingKneepointGain.Add(MecoGainOffsetCategory.LoudGain, FindCompressionConstrainedRange(index, MecoGainOffsetCategory.ModerateGain, MecoGainOffsetCategory.LoudGain));
            foreach (var gainBoundRange in gainBoundingKneepointGain)
            {
                (double KMin, double KMax) levelBoundsTuple = gainBoundRange.Value;
                // Checking that the range doesn't violate the maximum channel gain or minimum output gain.
                levelBoundsTuple.KMin = levelBoundsTuple.KMin.LimitByBound(minAllowedOutputGain, maxAllowedOutputGain);
                levelBoundsTuple.KMax = levelBoundsTuple.KMax.LimitByBound(minAllowedOutputGain, maxAllowedOutputGain);
                // The range limited to the channel gains is stored.
                _allowedGainBounds[gainBoundRange.Key][index] = levelBoundsTuple;
            }
        }

        /// <summary>
        /// This method adjusts the GT curve for loud level to try to allow the loudness of that GT curve to
        /// support its own compression without modifying its minimum permissible output gain.
        /// </summary>
        /// <param name="index">The channel index</param>
        /// <returns>The updated Moderate kneepoint and the lleveled Loud kneepoint</returns>
        private (double /*Moderate*/,double /*Loud*/)
            LimitDualGainsRule(int index)
        {
            double moderateKneepoint = _runningGTKs[MecoGainOffsetCategory.ModerateGain][index];
            double loudKneepoint = _runningGTKs[MecoGainOffsetCategory.LoudGain][index];
            // This initial value is overwritten before use.
            double softKneepoint = loudKneepoint;

            (double Min, double Max) softBounds = _allowedGainBounds[MecoGainOffsetCategory.SoftGain][index];
            (double Min, double Max) loudBounds = _allowedGainBounds[MecoGainOffsetCategory.LoudGain][index];
            // The soft and loud ranges do not overlap; the loud kneepoint is shifted by the gap
            // between them and bounds are recalculated.
            if (softBounds.Min > loudBounds.Max || softBounds.Max < loudBounds.Min)
            {
                //one gain bound is higher than another on the partially compressed curve
                //use the gain bound difference to limit partially compressed curve
                double gainBoundDiff = softBounds.Min > loudBounds.Max ? softBounds.Min - loudBounds.Max : loudBounds.Min - softBounds.Max;
                loudKneepoint = (loudKneepoint + gainBoundDiff).LimitByBound(_minChannelGains[index], _maxChannelGains[index]);
                _runningGTKs[MecoGainOffsetCategory.LoudGain][index] = loudKneepoint;
                UpdateAllowedGainBounds(index);
                (loudBounds.Min, loudBounds.Max) = _allowedGainBounds[MecoGainOffsetCategory.LoudGain][index];
            }
            // The overlap of the soft and loud ranges, from the larger minimum to the smaller
            // maximum, is the window the moderate kneepoint is clamped into.
            double updatedSoftKneepoint = Math.Max(softBounds.Min, loudBounds.Min);
            double updatedLoudKneepoint = Math.Min(softBounds.Max, loudBounds.Max);
            softKneepoint = updatedSoftKneepoint;
            // 523865 TalnoMex DI - gain kneepoint in loudness occasionally overrides requested compression ratio
            moderateKneepoint = moderateKneepoint.LimitByBound(softKneepoint, updatedLoudKneepoint);
            // Returns the possibly shifted loud kneepoint along with the clamped moderate one.
            return (moderateKneepoint, loudKneepoint);
        }

        /// <summary>
        /// Finds the kneepoint range needed to support the specified compression ratio per-curve
        /// </summary>
        /// <param name="index">The channel index</param>
        /// <param name="limitingLevel">The limiting level for limting the curve's bounds</param>
        /// <param name="limitedLevel">The kneepoint for which the bounds are being calculated</param>
        /// <returns>The limited kneepoint low bounds (inclusive), and the limitedknee point upper bounds (exclusive)</returns>
        /// <exception cref="ArgumentException">Thrown when an illegal argument is provided</exception>
        private (double /*LowKneepointBounds*/, double /*HighKneepointBounds*/) FindCompressionConstrainedRange(int index,
            MecoGainOffsetCategory limitingLevel, MecoGainOffsetCategory limitedLevel)
        {
            // Only pairs involving moderate are valid: soft with moderate or moderate with loud.
            if (limitedLevel == limitingLevel ||
                limitedLevel != MecoGainOffsetCategory.ModerateGain && limitingLevel != MecoGainOffsetCategory.ModerateGain)
            {
                throw new ArgumentException(
                    @"Limited input level category cannot be the same as the limiting category, and at least one level msut be moderate.");
            }
            double softKneepoint = _thresholdKneepoints[MecoGainOffsetCategory.SoftGain][index];
            double moderateKneepoint = _thresholdKneepoints[MecoGainOffsetCategory.ModerateGain][index];
            double loudKneepoint = _thresholdKneepoints[MecoGainOffsetCategory.LoudGain][index];
            // Distances between input kneepoints are absolute, so kneepoint order does not change
            // the sign.
            double softMidDiff = Math.Abs(moderateKneepoint - softKneepoint);
            double midLoudDiff = Math.Abs(loudKneepoint - moderateKneepoint);
            double softOutputGain = _runningGTKs[MecoGainOffsetCategory.SoftGain][index];
            double moderateOutputGain = _runningGTKs[MecoGainOffsetCategory.ModerateGain][index];
            double loudOutputGain = _runningGTKs[MecoGainOffsetCategory.LoudGain][index];

            if (limitedLevel == MecoGainOffsetCategory.SoftGain)
            {
                //modify lower bound of soft output gain
                double kLBound = moderateOutputGain + softMidDiff - (softMidDiff/1);
                double kHBound = moderateOutputGain + softMidDiff - (softMidDiff/_maxCompressionRatio);
                return (kLBound, kHBound);
            }

            if (limitedLevel == MecoGainOffsetCategory.LoudGain)
            {
                //modify upper bound of loud output gain
                double kLBound = moderateOutputGain - midLoudDiff + (midLoudDiff/_maxCompressionRatio);
                double kHBound = moderateOutputGain - midLoudDiff + (midLoudDiff/1);
                return (kLBound, kHBound);
            }

            if (limitingLevel == MecoGainOffsetCategory.SoftGain)
            {
                //modify bounds of moderate output gain, when soft gain is limiting
                double kLBound = softOutputGain - softMidDiff + (softMidDiff/_maxCompressionRatio);
                double kHBound = softOutputGain - softMidDiff + (softMidDiff/1);
                return (kLBound, kHBound);
            }

            // modify the bounds of moderate output gain, when it is being limited by loud output gain
            double kLLBound = loudOutputGain + midLoudDiff - (midLoudDiff/1);
            double kLHBound = loudOutputGain + midLoudDiff - (midLoudDiff/_maxCompressionRatio);
            return (kLLBound, kLHBound);
        }
    }
}
