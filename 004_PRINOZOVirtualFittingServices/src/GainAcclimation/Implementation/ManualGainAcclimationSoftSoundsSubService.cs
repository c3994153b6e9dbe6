/*
 * Shifts per-channel gains on the fitting presets whenever the manual gain acclimation experience
 * level moves between Novice, Familiar, Experienced and ExtraGain. The constructor subscribes to
 * the level's PositionChanged event. The handler filters out deserialization, Unknown and the
 * transition level, then CalculateAndApplyExperienceLevel splits a jump into single adjacent steps
 * inside one suppressor transaction. Each step gets a change spectrum from the calculator, then
 * walks the star normal preset and the other enabled fitting presets, adding one integer offset
 * per channel to soft or all gains. The rank map in _levelValuesAsInt decides which levels are
 * supported and each step's direction.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    public class ManualGainAcclimationSoftSoundsSubService : IManualGainAcclimationSubService
    {
        /// <summary>
        /// Produces the change spectrum for one step between two levels;
        /// PerformExperienceLevelTransition calls it once per step.
        /// </summary>
        [SubMembersNeedDependencies]
        private IGainAcclimationChangeCalculator _spectrumCalculator;

        /// <summary>
        /// Not assigned by the constructor, yet CalculateAndApplyExperienceLevel opens a
        /// transaction on it, so it must be set before the first level change is handled.
        /// </summary>
        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;

        private readonly IManualGainAcclimationServiceAccess _manualGainAcclimationFeature;
        /// <summary>
        /// Ranks the four adjustable levels 1 to 4. ContainsKey on it decides whether an old level
        /// is usable, and the difference of two ranks gives a step's direction; a new level missing
        /// from it would make the indexer in PerformExperienceLevelTransition throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<GainExperience, int> _levelValuesAsInt = new Dictionary<GainExperience, int>
        {
            { GainExperience.Novice,        1 },
            { GainExperience.Familiar,      2 },
            { GainExperience.Experienced,   3 },
            { GainExperience.ExtraGain,     4 }
        };
        private IChannelConfiguration _channelConfiguration;
        private IPresetConfiguration _presetConfiguration;
        private IMecoFeature _mecoFeature;
        private IEnvironmentsFeature _environmentsFeature;
        private IPresetLinkingFeature _presetLinkingFeature;
        private IPresetEnabledFeature _presetEnabledFeature;

        /// <summary>
        /// Every argument is checked with ThrowIfNull under its parameter name, and the
        /// subscription at the end means any later change of the experience level moves gains from
        /// then on.
        /// </summary>
        public ManualGainAcclimationSoftSoundsSubService(IManualGainAcclimationServiceAccess manualGainAcclimationSubFeature,
                                           IMecoFeature mecoFeature,
                                           IEnvironmentsFeature environmentsFeature, 
                                           IPresetLinkingFeature presetLinkingFeature,
                                           IPresetEnabledFeature presetEnabledFeature,
                                           IGainAcclimationChangeCalculator spectrumCalculator,
                                           IChannelConfiguration channelConfiguration,
                                           IPresetConfiguration presetConfiguration)
        {
            _manualGainAcclimationFeature = manualGainAcclimationSubFeature.ThrowIfNull("manualGainAcclimationSubFeature");
            _mecoFeature = mecoFeature.ThrowIfNull("mecoFeature");
            _environmentsFeature = environmentsFeature.ThrowIfNull("environmentsFeature");
            _presetLinkingFeature = presetLinkingFeature.ThrowIfNull("presetLinkingFeature");
            _presetEnabledFeature = presetEnabledFeature.ThrowIfNull("presetEnabledFeature");
            _spectrumCalculator = spectrumCalculator.ThrowIfNull("spectrumCalculator");
            _channelConfiguration = channelConfiguration.ThrowIfNull("channelConfiguration");
            _presetConfiguration = presetConfiguration.ThrowIfNull("presetConfiguration");

            //transition mode experience level should not be adjustable by the Audiologist
            _manualGainAcclimationFeature.ExperienceLevel.PositionChanged += ExperienceLevel_PositionChanged;
        }

        /// <summary>
        /// Entry point for every gain change in this class; changes raised while deserializing are
        /// ignored so that restoring a stored level does not shift gains.
        /// </summary>
        private void ExperienceLevel_PositionChanged(object sender, PositionChangedEventArgs<GainExperience> e)
        {
            // Unknown as the new level is skipped because it has no rank in _levelValuesAsInt.
            if (e.IsDeserializing || (StringEnumerationBase)e.NewPosition == (StringEnumerationBase)GainExperience.Unknown)
            {
                return;
            }

            // Moving into or out of TransitionFromElroto throws InvalidOperationException from
            // inside the event handler, before any gain is touched.
            if ((StringEnumerationBase)e.NewPosition == (StringEnumerationBase)GainExperience.TransitionFromElroto || 
                (StringEnumerationBase)e.OldPosition == (StringEnumerationBase)GainExperience.TransitionFromElroto)
            {
                throw new InvalidOperationException("Transition experience level is not supported");
            }

            CalculateAndApplyExperienceLevel(e.OldPosition, e.NewPosition);
        }

        /// <summary>
        /// Walks from oldPosition to newPosition one rank at a time so each step gets its own
        /// spectrum and its own soft-only decision. Example: Novice to ExtraGain runs Novice to
        /// Familiar and Familiar to Experienced in the Novice branch, then the final call does
        /// Experienced to ExtraGain. Moves between adjacent levels, or to the same level, skip
        /// every branch and reach the final call alone.
        /// </summary>
        private void CalculateAndApplyExperienceLevel(GainExperience oldPosition, GainExperience newPosition)
        {
            // All steps share one transaction on the model-changed event suppressor, opened before
            // the first gain write and disposed after the last, including when a step throws.
            using (_modelChangedEventSuppressor.BeginTransaction())
            {
                // An old level without a rank, such as Unknown, is treated as Experienced; Unknown
                // to Novice therefore goes through Familiar first.
                oldPosition = _levelValuesAsInt.ContainsKey(oldPosition) ? oldPosition : GainExperience.Experienced;

                if ((StringEnumerationBase)oldPosition == (StringEnumerationBase)GainExperience.Novice)
                {
                    if ((StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.ExtraGain)
                    {
                        var intermediatePosition = GainExperience.Familiar;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;

                        intermediatePosition = GainExperience.Experienced;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;
                    }
                    else if ((StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.Experienced)
                    {
                        var intermediatePosition = GainExperience.Familiar;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;
                    }

                }
                else if ((StringEnumerationBase)oldPosition == (StringEnumerationBase)GainExperience.Familiar)
                {
                    if ((StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.ExtraGain)
                    {
                        var intermediatePosition = GainExperience.Experienced;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;
                    }
                }
                else if ((StringEnumerationBase)oldPosition == (StringEnumerationBase)GainExperience.Experienced)
                {
                    if ((StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.Novice)
                    {
                        var intermediatePosition = GainExperience.Familiar;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;
                    }
                }
                else if ((StringEnumerationBase)oldPosition == (StringEnumerationBase)GainExperience.ExtraGain)
                {
                    if ((StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.Novice)
                    {
                        var intermediatePosition = GainExperience.Experienced;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;

                        intermediatePosition = GainExperience.Familiar;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;
                    }
                    else if ((StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.Familiar)
                    {
                        var intermediatePosition = GainExperience.Experienced;
                        PerformExperienceLevelTransition(oldPosition, intermediatePosition);
                        oldPosition = intermediatePosition;
                    }
                }

                // After the branches oldPosition is equal to newPosition or one rank away from it,
                // so this single call finishes the walk.
                PerformExperienceLevelTransition(oldPosition, newPosition);
            }
        }

        private void PerformExperienceLevelTransition(GainExperience oldPosition, GainExperience newPosition)
        {
            Spectrum positionChangeCurve = _spectrumCalculator.GetTwoDecibelGranularityPositionChangeSpectrum(oldPosition, newPosition);
            // A positive rank difference means gain is going up; Familiar (2) to Experienced (3)
            // gives 1, so true, while equal ranks give false.
            var isGainIncreasing = _levelValuesAsInt[newPosition] - _levelValuesAsInt[oldPosition] > 0;
            bool starNormalSet = false;

            // The star normal preset comes first, so when it is linked it is the one linked preset
            // that gets adjusted.
            foreach (var presetIndex in GetEnabledPresetsWithStarNormalFirst())
            {
                // Only the first linked preset in the order is adjusted and later linked ones are
                // skipped; when star normal is unlinked, the first linked preset after it claims
                // the flag instead. Unlinked presets are each adjusted.
                if (_presetLinkingFeature.FeaturePresets[presetIndex].IsPresetLinked.Position)
                {
                    if (starNormalSet)
                        continue;
                    else
                        starNormalSet = true;
                }

                // True for every step touching Novice or Familiar; because steps are adjacent,
                // only steps between Experienced and ExtraGain, in either direction, take the path
                // that moves more than soft gain.
                var adjustSoftGainOnly = (StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.Novice ||
                                         (StringEnumerationBase)newPosition == (StringEnumerationBase)GainExperience.Familiar ||
                                         (StringEnumerationBase)oldPosition == (StringEnumerationBase)GainExperience.Novice ||
                                         (StringEnumerationBase)oldPosition == (StringEnumerationBase)GainExperience.Familiar;

                PerformExperienceLevelOffsetOnPreset(presetIndex, positionChangeCurve, isGainIncreasing, adjustSoftGainOnly);
            }

        }

        /// <summary>
        /// The star normal index is added unconditionally, even if it is disabled or absent from
        /// FittingPresets. The rest are presets that are in FittingPresets, enabled and not star
        /// normal, in PresetIndexes order. AddRange runs the lazy Where at once, so the list
        /// reflects state at call time.
        /// </summary>
        private IEnumerable<int> GetEnabledPresetsWithStarNormalFirst()
        {
            List<int> decoratedPresetsIndexes = new List<int>();
            
            int starNormalIndex = _environmentsFeature.GetStarNormalPresetIndex();
            decoratedPresetsIndexes.Add(starNormalIndex);
            
            var enabledPresetsIndexes = _presetEnabledFeature.FeaturePresets.PresetIndexes
                                        .Where(i => _presetConfiguration.FittingPresets.Contains(i) && i != starNormalIndex 
                                               && _presetEnabledFeature.FeaturePresets[i].IsPresetEnabled.Position);
            decoratedPresetsIndexes.AddRange(enabledPresetsIndexes);

            return decoratedPresetsIndexes;
        }

        //Manual GA needs to show balanced increases/decreases in gain for presets 2-4
        private void PerformExperienceLevelOffsetOnPreset(int presetIndex, Spectrum positionChangeCurve, bool isGainIncreasing, bool adjustSoftGainOnly)
        {
            // Each Meco product channel receives one integer offset taken from the spectrum points
            // inside its band.
            var numberOfChannels = _channelConfiguration.MecoProductChannels.Count;
            for (int ch = 0; ch < numberOfChannels; ch++)
            {
                var lowF = _channelConfiguration.MecoProductChannels[ch].LowFrequency;
                var highF = _channelConfiguration.MecoProductChannels[ch].HighFrequency;
                
                // Band bounds are inclusive, so a frequency lying exactly on an edge shared by two
                // channels counts for both.
                var gains = positionChangeCurve.Keys.Where(freq => freq >= lowF && freq <= highF).Select(freq => positionChangeCurve[freq]);

                // Gain change per channel should be constant. If the gain change per channel is not constant (occurrs at car park), either
                // gain rises or falls. If the gain is rising, use lower value, else use the higher value. 
                var change = isGainIncreasing ? gains.Min() : gains.Max();

                // Example: a rising step whose band holds 2 and 4 gives change 2, and a falling
                // step holding -2 and -4 gives -2. A zero change leaves the channel untouched;
                // otherwise (int)change truncates toward zero and is added to the gain's position
                // index.
                if (change != 0)
                {
                    // revert to old function for music to not break bct
                    if (_mecoFeature.FeaturePresets[presetIndex].GetIsDedicatedMusicEnabled() &&
                        _environmentsFeature.FeaturePresets[presetIndex].Environment.Position == EnvironmentName.Music)
                    {
                        // Music presets with dedicated music enabled still use GainSoft alone for
                        // soft-only steps, the same object the non-music path uses.
                        if (adjustSoftGainOnly)
                        {
                            var gain = _mecoFeature.FeaturePresets[presetIndex].GainSoft[ch];
                            gain.SetClosestEnabledPosition(gain.Position + (int)change);
                        }
                        else
                        {
                            // Other steps shift both the unconstrained soft and loud gains by the
                            // same offset; both targets are computed from positions read before
                            // either setter runs.
                            var softGain = _mecoFeature.FeaturePresets[presetIndex].UnconstrainedGainSoft[ch];
                            var loudGain = _mecoFeature.FeaturePresets[presetIndex].UnconstrainedGainLoud[ch];
                            var softGainIndex = softGain.Position + (int)change;
                            var loudGainIndex = loudGain.Position + (int)change;
                            softGain.SetClosestEnabledPosition(softGainIndex);
                            loudGain.SetClosestEnabledPosition(loudGainIndex);
                        }
                    }
                    else
                    {
                        // Every other preset shifts one gain object per channel: GainSoft for
                        // soft-only steps, otherwise that channel's AllGains entry.
                        var gain = adjustSoftGainOnly ? _mecoFeature.FeaturePresets[presetIndex].GainSoft[ch]
                                                      : _mecoFeature.FeaturePresets[presetIndex].AllGains[ch];
                        gain.SetClosestEnabledPosition(gain.Position + (int)change);
                    }
                }
            }
        }
    }
}
