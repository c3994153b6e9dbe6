/*
 * Derives the music program's per-channel gains at three threshold kneepoints, its third
 * compression ratio and its expansion ratio for one preset. It starts from the speech (Meco)
 * values, the chosen adaptation strength and per-category offsets. The constructor creates the
 * value providers keyed by preset index. After dependencies are injected, OnDependenciesResolved
 * subscribes to Meco threshold and expansion changes. Each change copies the thresholds into the
 * music TK parameters and recomputes the gains. ApplyMusicAdaptation computes the TK2 gain first,
 * then TK1 and TK3 within bounds taken from the stored TK2 gain, and finally CR3 from the TK2–TK3
 * segment.
 */
namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel.Inputs;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
    using PRINOZO.VirtualFitting.Features.Meco;

    public class MusicAdaptationApplier : IMusicAdaptationApplier, IHasPresetIndex, IDependencyResolutionListener
    {
        /// <summary>
        /// Upper cap for the third compression ratio, applied just before CR3 is written; for
        /// example, a computed 4.2 is stored as 3.0.
        /// </summary>
        private const double MaximumCompressionRatio = 3.0;

        /// <summary>
        /// Indexed by input level category, then by firmware channel index; holds the full offset
        /// that a multiplier of 0 adds to the speech gain.
        /// </summary>
        private readonly IReadOnlyDictionary<InputLevelCategory, IReadOnlyList<double>> _musicAdaptationOffsets;

        /// <summary>
        /// Indexed by input level category, then by adaptation strength position; a multiplier m
        /// turns the offset into (1 − m) × offset.
        /// </summary>
        private readonly IReadOnlyDictionary<InputLevelCategory, IReadOnlyDictionary<int, double>> _musicAdaptationOffsetMultipliers;

        /// <summary>
        /// One collection per kneepoint gain, holding one provider per firmware channel.
        /// </summary>
        private readonly IParameterValueProviderCollection<double> _aecMusicGtk1;
        private readonly IParameterValueProviderCollection<double> _aecMusicGtk2;
        private readonly IParameterValueProviderCollection<double> _aecMusicGtk3;

        /// <summary>
        /// Each provider holds one acoustic value pair per channel; its anchored values mirror the
        /// Meco thresholds and are updated by the listeners set up in OnDependenciesResolved.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> _aecMusicTK1;
        private readonly IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> _aecMusicTK2;
        private readonly IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> _aecMusicTK3;

        /// <summary>
        /// Per-channel lists of doubles; CR3 is computed here, while ER is copied from the Meco
        /// expansion ratio.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<double>> _aecMusicCR3;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _aecMusicER;

        /// <summary>
        /// Fields marked NeedsDependency are not assigned in the constructor; they must be filled
        /// in before ApplyMusicAdaptation or OnDependenciesResolved reads them.
        /// </summary>
        [NeedsDependency]
        private readonly IMecoFeaturePreset _mecoFeaturePreset;

        [NeedsDependency]
        private readonly IModelInputMecoPreset _mecoParameterValueAccess;

        [NeedsDependency]
        private readonly IMecoThresholdKneepointParameterAccess _mecoThresholdKneepointParameterAccess;

        [NeedsDependency]
        private readonly IAdvancedEnvironmentClassificationFeaturePreset _aecFeaturePreset;

        [NeedsDependency]
        private readonly IMaximumMecoGainProvider _maximumMecoGainProvider;

        /// <summary>
        /// Used by the event-driven recomputation; the public ApplyMusicAdaptation uses the
        /// configuration its caller passes in instead.
        /// </summary>
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        public MusicAdaptationApplier(
            int presetIndex,
            IReadOnlyDictionary<InputLevelCategory, IReadOnlyList<double>> musicAdaptationOffsets,
            IReadOnlyDictionary<InputLevelCategory, IReadOnlyDictionary<int, double>> musicAdaptationOffsetMultipliers,
            IParameterValueProviderFactory parameterValueProviderFactory,
            int numberOfFirmwareChannels)
        {
            // A null factory or offset table, or a negative preset index, throws here;
            // numberOfFirmwareChannels is passed on without a check.
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));

            _musicAdaptationOffsets = musicAdaptationOffsets.ThrowIfNull(nameof(musicAdaptationOffsets));
            _musicAdaptationOffsetMultipliers = musicAdaptationOffsetMultipliers.ThrowIfNull(nameof(musicAdaptationOffsetMultipliers));

            // Every identifier pairs a parameter name with the preset index, so each preset's
            // applier works on its own parameters.
            _aecMusicGtk1 = CreateMusicGainParameterValueProviderCollection(
                new ParameterIdentifier("AECMusicGTK1", presetIndex),
                parameterValueProviderFactory,
                numberOfFirmwareChannels);

            _aecMusicGtk2 = CreateMusicGainParameterValueProviderCollection(
                new ParameterIdentifier("AECMusicGTK2", presetIndex),
                parameterValueProviderFactory,
                numberOfFirmwareChannels);

            _aecMusicGtk3 = CreateMusicGainParameterValueProviderCollection(
                new ParameterIdentifier("AECMusicGTK3", presetIndex),
                parameterValueProviderFactory,
                numberOfFirmwareChannels);

            // Thresholds, CR3 and ER are single providers that each hold the list for all
            // channels, unlike the per-channel gain collections above.
            _aecMusicTK1 = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>>(
                new ParameterIdentifier("AECMusicTK1", presetIndex));

            _aecMusicTK2 = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>>(
                new ParameterIdentifier("AECMusicTK2", presetIndex));

            _aecMusicTK3 = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>>(
                new ParameterIdentifier("AECMusicTK3", presetIndex));

            _aecMusicCR3 = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                new ParameterIdentifier("AECMusicCR3", presetIndex));

            _aecMusicER = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                new ParameterIdentifier("AECMusicER", presetIndex));
        }

        /// <summary>
        /// Builds a collection of numberOfFirmwareChannels providers. Reads go through the chain of
        /// downcasting and list translators below. Writes pass the double list back through
        /// unchanged.
        /// </summary>
        private static IParameterValueProviderCollection<double> CreateMusicGainParameterValueProviderCollection(
            ParameterIdentifier parameterIdentifier,
            IParameterValueProviderFactory parameterValueProviderFactory,
            int numberOfFirmwareChannels)
        {
            // Adding a fallback on memory gain in case the firmware uses INT8 (a single value) for the AEC music gain.
            IValueTranslator<object, IReadOnlyList<double>> musicGainFromUnknownsValueTranslator =
                SafeDowncastingValueTranslator<object, IReadOnlyList<object>>.Common
                .FollowedBy(
                    new AcousticValuePairListValueTranslator<double>(AnchoredAcousticProperty.Gain),
                    DowncastingValueTranslator<object, IReadOnlyList<double>>.Common
                    .WithFallback(
                        DowncastingValueTranslator<object, IReadOnlyList<object>>.Common
                        .FollowedBy(new ListTranslatingValueTranslator<object, double>(DowncastingValueTranslator<object, double>.Common))
                    )
                );

            return parameterValueProviderFactory.CreateParameterValueProviderCollection(
                parameterIdentifier,
                numberOfFirmwareChannels,
                musicGainFromUnknownsValueTranslator,
                PassThroughValueTranslator<IReadOnlyList<double>>.Common);
        }

        /// <summary>
        /// Also embedded in every parameter identifier created in the constructor.
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        /// Its Position is used both to choose the pass-through branch and as the key into the
        /// offset multiplier table.
        /// </summary>
        private IReadOnlyAdjustment<int> MusicGainAdaptationStrength => _aecFeaturePreset.MusicGainAdaptationStrength;

        /// <inheritdoc />
        public void ApplyMusicAdaptation(int firmwareChannelIndex, IHearingAidConfiguration hearingAidConfiguration)
        {
            // The speech gains for this channel are the starting point for every music gain
            // computed below.
            int adaptationStrength = MusicGainAdaptationStrength.Position;
            double speechGainAtTk1 = _mecoParameterValueAccess.GainAtThresholdKneepoint1[firmwareChannelIndex];
            double speechGainAtTk2 = _mecoParameterValueAccess.GainAtThresholdKneepoint2[firmwareChannelIndex];
            double speechGainAtTk3 = _mecoParameterValueAccess.GainAtThresholdKneepoint3[firmwareChannelIndex];

            const int MusicAdaptationOffTurnedOn = 1;

            // At strength position 1 or below, the music gains and CR3 are copied straight from
            // speech, with no offsets or bounds; for example, a speech TK2 gain of 20 becomes a
            // music TK2 gain of 20. The music thresholds are not touched here.
            if (adaptationStrength <= MusicAdaptationOffTurnedOn)
            {
                var speechCompressionRatio3 = _mecoParameterValueAccess.CompressionRatio3[firmwareChannelIndex];

                UpdateParameterValueProviderElement(_aecMusicGtk1, firmwareChannelIndex, speechGainAtTk1);
                UpdateParameterValueProviderElement(_aecMusicGtk2, firmwareChannelIndex, speechGainAtTk2);
                UpdateParameterValueProviderElement(_aecMusicGtk3, firmwareChannelIndex, speechGainAtTk3);
                UpdateParameterValueProviderElement(_aecMusicCR3, firmwareChannelIndex, speechCompressionRatio3);

                return;
            }

            // This channel's maximum gain caps every adapted gain in GetAdaptedMusicGain.
            double maxChannelGain = _maximumMecoGainProvider.GetMaximumMecoGainParameterValues(hearingAidConfiguration)[firmwareChannelIndex];

            // TK2 is computed first because the bounds for TK1 and TK3 are derived from its stored
            // value.
            double musicGainAtTk2 = GetAdaptedMusicGain(
                firmwareChannelIndex,
                adaptationStrength,
                InputLevelCategory.Max,
                speechGainAtTk2,
                maxChannelGain);

            UpdateParameterValueProviderElement(_aecMusicGtk2, firmwareChannelIndex, musicGainAtTk2);
            // The gain is read back so that the later bounds use the value the provider actually
            // holds, not the computed one.
            musicGainAtTk2 = _aecMusicGtk2.ParameterValue[firmwareChannelIndex];

            const double MusicSpeechGainDifferenceAtQuietAndLoudInputLevels = 5.0;

            double thresholdKneepoint1AnchoredValue = _aecMusicTK1.ParameterValue[firmwareChannelIndex].AnchoredValue;
            double thresholdKneepoint2AnchoredValue = _aecMusicTK2.ParameterValue[firmwareChannelIndex].AnchoredValue;

            // The bounds keep the TK1 gain no lower than the TK2 gain and keep the music output at
            // TK1 at least 5 below the output at TK2. For example, with TK1 at 50, TK2 at 70 and a
            // TK2 gain of 20, the TK1 gain must lie between 20 and 70 + 20 − 5 − 50 = 35, so the
            // output at TK1 is at most 85 against 90.
            double lowerBoundGainAtTk1 = musicGainAtTk2;
            double upperBoundGainAtTk1 =
                thresholdKneepoint2AnchoredValue + musicGainAtTk2 - MusicSpeechGainDifferenceAtQuietAndLoudInputLevels - thresholdKneepoint1AnchoredValue;

            double musicGainAtTk1 = GetAdaptedMusicGain(
                firmwareChannelIndex,
                adaptationStrength,
                InputLevelCategory.Quiet,
                speechGainAtTk1,
                maxChannelGain)
                .LimitByBound(lowerBoundGainAtTk1, upperBoundGainAtTk1);
            UpdateParameterValueProviderElement(_aecMusicGtk1, firmwareChannelIndex, musicGainAtTk1);
            // The stored value can differ from the clamped one, so it is read back and checked
            // against the same bounds.
            musicGainAtTk1 = _aecMusicGtk1.ParameterValue[firmwareChannelIndex];

            // Corrects the value by at most one quantum step, in one direction only.
            BringGainWithinRange(
                _aecMusicGtk1,
                firmwareChannelIndex,
                musicGainAtTk1,
                lowerBoundGainAtTk1,
                upperBoundGainAtTk1,
                maxChannelGain);

            var thresholdKneepoint3AnchoredValue = _aecMusicTK3.ParameterValue[firmwareChannelIndex].AnchoredValue;

            // The TK3 gain may not exceed the TK2 gain, and the output at TK3 must stay at least 5
            // above the output at TK2. For example, with TK2 at 70, TK3 at 90 and a TK2 gain of
            // 20, the lower bound is 20 − (90 − 70 − 5) = 5. If TK3 is less than 5 above TK2, the
            // raw lower bound would exceed the TK2 gain, so it is capped there.
            double upperBoundGainAtTk3 = musicGainAtTk2;
            double lowerBoundGainAtTk3 = (musicGainAtTk2 - (thresholdKneepoint3AnchoredValue - thresholdKneepoint2AnchoredValue - MusicSpeechGainDifferenceAtQuietAndLoudInputLevels))
                .LimitByUpperBound(upperBoundGainAtTk3);

            double musicGainAtTk3 = GetAdaptedMusicGain(
                firmwareChannelIndex,
                adaptationStrength,
                InputLevelCategory.Loud,
                speechGainAtTk3,
                maxChannelGain)
                .LimitByBound(lowerBoundGainAtTk3, upperBoundGainAtTk3);

            UpdateParameterValueProviderElement(_aecMusicGtk3, firmwareChannelIndex, musicGainAtTk3);
            musicGainAtTk3 = _aecMusicGtk3.ParameterValue[firmwareChannelIndex];

            BringGainWithinRange(
                _aecMusicGtk3,
                firmwareChannelIndex,
                musicGainAtTk3,
                lowerBoundGainAtTk3,
                upperBoundGainAtTk3,
                maxChannelGain);
            // Read again because BringGainWithinRange may have stepped the stored value; the
            // compression ratio must use the final TK3 gain.
            musicGainAtTk3 = _aecMusicGtk3.ParameterValue[firmwareChannelIndex];

            double compressionRatio3 = CompressionRatioExtensions.CalculateCompressionRatio(thresholdKneepoint2AnchoredValue, musicGainAtTk2, thresholdKneepoint3AnchoredValue, musicGainAtTk3);

            // On an infinite ratio the method throws before CR3 is written, but the TK1–TK3 gains
            // it has already written remain.
            if (double.IsInfinity(compressionRatio3))
            {
                throw new InvalidOperationException("The speech compression slope results in a speech compression ratio of infinity.");
            }

            // Ratios just under 1 snap to 1 when within 0.01; for example, 0.995 becomes 1.0,
            // while 0.98 is left unchanged.
            const double MinimumCompressionRatio = 1.0;
            const double CompressionRatioDifferenceTolerance = 0.01;

            // Check for values below 1, to account for rounding of the compression ratio and alternate ways of computing it.
            if (compressionRatio3 < MinimumCompressionRatio && Math.Abs(MinimumCompressionRatio - compressionRatio3) < CompressionRatioDifferenceTolerance)
            {
                compressionRatio3 = MinimumCompressionRatio;
            }

            compressionRatio3 = compressionRatio3.LimitByUpperBound(MaximumCompressionRatio);

            UpdateParameterValueProviderElement(_aecMusicCR3, firmwareChannelIndex, compressionRatio3);
        }

        /// <summary>
        /// Recomputes every channel using the injected configuration; the whole-collection
        /// threshold listeners call this.
        /// </summary>
        private void ApplyMusicAdaptation()
        {
            for (int firmwareChannelIndex = 0; firmwareChannelIndex < FirmwareChannelCount; firmwareChannelIndex++)
            {
                ApplyMusicAdaptation(firmwareChannelIndex, _hearingAidConfiguration);
            }
        }

        /// <summary>
        /// Adds a scaled offset to the speech gain and caps the result at the channel maximum. For
        /// example, a Loud offset of 6 and a multiplier of 0.5 turn a speech gain of 20 into 23. A
        /// multiplier of 1 leaves the speech gain unchanged. The strength position must be a key of
        /// the multiplier table for the category.
        /// </summary>
        private double GetAdaptedMusicGain(int firmwareChannelIndex, int adaptationStrength, InputLevelCategory inputLevelCategory, double speechGain, double maxChannelGain)
        {
            double musicAdaptationOffsetForInputLevelCategory = _musicAdaptationOffsets[inputLevelCategory][firmwareChannelIndex];
            var offsetMultiplierForInputLevelCategory = _musicAdaptationOffsetMultipliers[inputLevelCategory][adaptationStrength];

            var offsetDifferenceFromMaxStrength = (1 - offsetMultiplierForInputLevelCategory) * musicAdaptationOffsetForInputLevelCategory;

            return (speechGain + offsetDifferenceFromMaxStrength).LimitByUpperBound(maxChannelGain);
        }

        /// <summary>
        /// Replaces the whole music threshold list with the Meco collection's current value; used
        /// when all channels change together.
        /// </summary>
        private static void UpdateParameterValueProviderElement(
            IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> aecMusicThresholdParameterValueCollection,
            IParameterValueProviderCollection<IAcousticValuePair<double>> mecoThresholdKneepointParameterValueCollection)
        {
            aecMusicThresholdParameterValueCollection.ParameterValue = mecoThresholdKneepointParameterValueCollection.ParameterValue;
        }

        private static void UpdateParameterValueProviderElement(
            IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> parameterValueProvider,
            int index,
            double newValue)
        {
            // Sets the anchored value on the channel's pair, then assigns the list back so the
            // provider's setter runs with the change.
            var updatedValues = parameterValueProvider.ParameterValue;
            updatedValues[index].AnchoredValue = newValue;

            parameterValueProvider.ParameterValue = updatedValues;
        }

        /// <summary>
        /// The gain collections hold one provider per channel, so that channel's provider is set
        /// directly.
        /// </summary>
        private static void UpdateParameterValueProviderElement(IParameterValueProviderCollection<double> parameterValueProviderCollection, int index, double newValue)
        {
            parameterValueProviderCollection[index].ParameterValue = newValue;
        }

        private static void UpdateParameterValueProviderElement(IParameterValueProvider<IReadOnlyList<double>> parameterValueProvider, int index, double newValue)
        {
            // Need to convert the read-only list to a new array to ensure the parameter setter converts this new value to a HiAdaptJson.IntegerSequence
            var updatedValues = (parameterValueProvider.ParameterValue as IEnumerable<double>).ToArray(parameterValueProvider.ParameterValue.Count);
            updatedValues[index] = newValue;
            parameterValueProvider.ParameterValue = updatedValues;
        }

        /// <summary>
        /// If the stored gain lies within the bounds, nothing changes; otherwise it is moved one
        /// quantum step toward the violated bound.
        /// </summary>
        private static void BringGainWithinRange(
            IParameterValueProvider<IReadOnlyList<double>> parameterValueProvider,
            int firmwareChannelIndex,
            double quantizedGain,
            double lowerBound,
            double upperBound,
            double maxChannelGain)
        {
            // For example, with an upper bound of 35, a stored 36 and a quantum of 1.5, the
            // attempt is 34.5.
            if (quantizedGain > upperBound)
            {
                AdjustGainByOneQuantizedStep(parameterValueProvider, firmwareChannelIndex, quantizedGain, maxChannelGain, false);
            }
            else if (quantizedGain < lowerBound)
            {
                AdjustGainByOneQuantizedStep(parameterValueProvider, firmwareChannelIndex, quantizedGain, maxChannelGain, true);
            }
        }

        private static void AdjustGainByOneQuantizedStep(
            IParameterValueProvider<IReadOnlyList<double>> parameterValueProvider,
            int firmwareChannelIndex,
            double value,
            double maxChannelGain,
            bool adjustUp)
        {
            // The provider must also implement ISingleParameterValueQuantizer; its QuantumValue
            // supplies one step size per channel.
            var quantumValue = (parameterValueProvider as ISingleParameterValueQuantizer<IReadOnlyList<double>>).QuantumValue;

            // A quantum list shorter than the channel index cannot give a step for this channel,
            // so the method throws.
            if (quantumValue.Count <= firmwareChannelIndex)
            {
                throw new InvalidOperationException("The quantum values for an AEC Music parameter did not have the correct number of channels.");
            }

            double quantizeGainChange = quantumValue[firmwareChannelIndex];

            double updatedGain = adjustUp ? value + quantizeGainChange : value - quantizeGainChange;

            // Limit any gains with the quantum step change applied to not exceed the maximum channel gain.
            if (updatedGain < maxChannelGain)
            {
                UpdateParameterValueProviderElement(parameterValueProvider, firmwareChannelIndex, updatedGain);
            }
        }

        /// <summary>
        /// The channel count comes from the Meco TK1 collection, not from the constructor's
        /// numberOfFirmwareChannels.
        /// </summary>
        private int FirmwareChannelCount => _mecoThresholdKneepointParameterAccess.ThresholdKneepoint1ParameterValueCollection.Count;

        /// <summary>
        /// A change to one channel's Meco threshold copies that threshold and recomputes only that
        /// channel. A change to a whole Meco collection copies the whole list and recomputes all
        /// channels. Expansion position changes only refresh ER.
        /// </summary>
        public void OnDependenciesResolved()
        {
            for (int i = 0; i < FirmwareChannelCount; i++)
            {
                IParameterValueProvider<IAcousticValuePair<double>> thresholdKneepoint1ValueProvider = _mecoThresholdKneepointParameterAccess.ThresholdKneepoint1ParameterValueCollection[i];
                IParameterValueProvider<IAcousticValuePair<double>> thresholdKneepoint2ValueProvider = _mecoThresholdKneepointParameterAccess.ThresholdKneepoint2ParameterValueCollection[i];
                IParameterValueProvider<IAcousticValuePair<double>> thresholdKneepoint3ValueProvider = _mecoThresholdKneepointParameterAccess.ThresholdKneepoint3ParameterValueCollection[i];

                SetUpThresholdUpdateListener(thresholdKneepoint1ValueProvider, _aecMusicTK1, i);
                SetUpThresholdUpdateListener(thresholdKneepoint2ValueProvider, _aecMusicTK2, i);
                SetUpThresholdUpdateListener(thresholdKneepoint3ValueProvider, _aecMusicTK3, i);
            }

            // Identical to the per-channel event handlers above, but all channels at once.
            SetUpThresholdUpdateListener(_mecoThresholdKneepointParameterAccess.ThresholdKneepoint1ParameterValueCollection, _aecMusicTK1);
            SetUpThresholdUpdateListener(_mecoThresholdKneepointParameterAccess.ThresholdKneepoint2ParameterValueCollection, _aecMusicTK2);
            SetUpThresholdUpdateListener(_mecoThresholdKneepointParameterAccess.ThresholdKneepoint3ParameterValueCollection, _aecMusicTK3);

            // Expansion is optional in the Meco preset; without it, ER is never updated by this
            // class.
            if (_mecoFeaturePreset.Expansion != null)
            {
                _mecoFeaturePreset.Expansion.PositionChanged += OnExpansionPositionChanged;
            }
        }

        private void SetUpThresholdUpdateListener(
            IParameterValueProviderCollection<IAcousticValuePair<double>> mecoThresholdKneepointParameterValueCollection,
            IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> aecMusicThresholdParameterValueCollection)
        {
            mecoThresholdKneepointParameterValueCollection.ParameterValueChanged += (
                (sender, eventArgs) =>
                {
                    // Changes raised while deserializing are ignored, so loading stored values
                    // does not trigger copying or recomputation.
                    if (eventArgs.IsDeserializing)
                    {
                        return;
                    }

                    UpdateParameterValueProviderElement(aecMusicThresholdParameterValueCollection, mecoThresholdKneepointParameterValueCollection);
                    ApplyMusicAdaptation();
                });
        }

        private void SetUpThresholdUpdateListener(IParameterValueProvider<IAcousticValuePair<double>> mecoThresholdParameterValueProvider,
            IParameterValueProvider<IReadOnlyList<IAcousticValuePair<double>>> aecMusicThresholdParameterValueProvider,
            int firmwareChannelIndex)
        {
            mecoThresholdParameterValueProvider.ParameterValueChanged += (
                (sender, eventArgs) =>
                {
                    if (eventArgs.IsDeserializing)
                    {
                        return;
                    }

                    // Copies the new anchored threshold into the same channel of the music list
                    // before recomputing, because the gain bounds read the music thresholds.
                    UpdateParameterValueProviderElement(aecMusicThresholdParameterValueProvider, firmwareChannelIndex, mecoThresholdParameterValueProvider.ParameterValue.AnchoredValue);
                    ApplyMusicAdaptation(firmwareChannelIndex, _hearingAidConfiguration);
                });
        }

        /// <summary>
        /// Copies each channel's Meco expansion ratio into ER; the event arguments are not read,
        /// and the gains are not recomputed.
        /// </summary>
        private void OnExpansionPositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            for (int i = 0; i < FirmwareChannelCount; i++)
            {
                UpdateParameterValueProviderElement(_aecMusicER, i, _mecoParameterValueAccess.ExpansionRatio[i]);
            }
        }
    }
}
