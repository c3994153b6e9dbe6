/*
 * Tilts tinnitus band positions toward bass or treble by keeping a fractional acoustic stimulus
 * target per band alongside the integer band positions. Offsets per direction are built once from
 * the channel centre frequencies when dependencies resolve. After deserialization completes,
 * targets are seeded from the current digital band values, and handlers keep them in step with
 * manual band, stimulus mode and reserve output changes. A tilt adds the offsets to the targets
 * and converts each target through the modeling service into a digital level. The difference from
 * the current digital value becomes a clamped step for the band position. Only the target
 * dictionary is serialized.
 */
namespace PRINOZO.VirtualFitting.Services.Tinnitus.Implementation
{
    using Features;
    using Features.Framework.Adjustments;
    using Features.Tinnitus;
    using Framework;
    using Features.Framework.Serialization;
    using Common.ComponentFramework;
    using Common.ComponentFramework.Utils;
    using Common.Logging;
    using TeldeLia.Definition.ProductStructures;
    using RealEarModeling.ModeledOutput;
    using Common.Extensions.System;
    using Common.Serialization;
    using Features.Framework.PositionMaps;
    using ComponentFramework.Data;
    using TeldeLia.Parameters;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using YAXLib;
    using YAXLib.Attributes;
    using YAXLib.Enums;
    using Newtonsoft.Json;
    using ProtoBuf;
    using JetBrains.Annotations;

    public class TinnitusSpectralTiltService : ITinnitusSpectralTiltService, IVirtualFittingService, ISerializable, IDependencyResolutionListener
    {
        #region Private Fields

        /// <summary>
        /// Index i matches product channel i; the two lists are mirror images, with every
        /// TowardBass entry the negation of its TowardTreble entry.
        /// </summary>
        private readonly Dictionary<SpectralTiltDirection, IList<double>> _spectralTiltOffsets = new Dictionary<SpectralTiltDirection, IList<double>>();
        /// <summary>
        /// Maps preset index to one target per band; not readonly because Deserialize replaces the
        /// whole dictionary.
        /// </summary>
        private Dictionary<int, IList<double>> _acousticStimulusTargetPerPreset = new Dictionary<int, IList<double>>();
        [NeedsDependency] private readonly ITinnitusFeature _tinnitusFeature;
        [NeedsDependency] private readonly ITinnitusModelingService _tinnitusModelingService;
        [NeedsDependency] private readonly IChannelConfiguration _channelConfiguration;
        [NeedsDependency] private readonly IDeserializationNotifier _deserializationNotifier;
        [NeedsDependency] private readonly IApplicationCache _applicationCache;


        /// <summary>
        /// Converts between digital level differences and band position steps; at 1, one digital
        /// unit equals one position.
        /// </summary>
        private const double TinnitusBandDbPerPosition = 1;

        /// <summary>
        /// Set while TiltBands moves positions so the band PositionChanged handler does not add the
        /// step again to a target the tilt has already moved.
        /// </summary>
        private bool _tiltIsBeingApplied = false;
        /// <summary>
        /// Both bounds come from the first band of whichever preset initializes them first and are
        /// then used for every band and preset.
        /// </summary>
        private int _tinnitusBandMinPosition;
        private int _tinnitusBandMaxPosition;

        private bool _minAndMaxValuesHaveBeenSet = false;

        private ICategorizedLogger _categorizedLogger;

        #endregion Private Fields

        public TinnitusSpectralTiltService(Logger logger)
        {
            this._categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        #region IDependencyResolutionListener members

        /// <summary>
        /// Offsets are built here, but targets and change handlers wait until deserialization
        /// completes, when the feature holds its current output.
        /// </summary>
        public void OnDependenciesResolved()
        {
            this.InitializeSpectralTiltOffsets();

            this._deserializationNotifier.DeserializationCompleted += this.NotifierDeserializationCompleted;
        }



        #endregion IDependencyResolutionListener members

        #region ITinnitusSpectralTiltService members

        /// <summary>
        /// Apply meco tinnitus spectral tilt in the chosen direction.
        /// Please note that after the tilt is applied, the service will start watching for position changes on the target output and
        /// the target for the modified bands will update to the list of modified output positions.
        /// </summary>
        public void TiltBands(int presetIndex, SpectralTiltDirection tiltDirection)
        {
            // Besides guarding, SomeBandsCanTilt creates the preset's target entry and the bounds
            // if needed, and the lookups below rely on both.
            if (!this.SomeBandsCanTilt(presetIndex, tiltDirection)) { return; }

            try
            {
                this._tiltIsBeingApplied = true;
                var preset = this._tinnitusFeature.FeaturePresets[presetIndex];
                var bands = preset.Bands;

                var acouticStimulusTarget = this._acousticStimulusTargetPerPreset[presetIndex];
                var tinnitusBandDigitalValues = this.GetTinnitusBandDigitalParameterValues(presetIndex);
                var theSpectralTiltOffsetValues = this._spectralTiltOffsets[tiltDirection];

                // Offsets and bands are indexed with the same i, so each needs at least as many
                // entries as the target, which has at most one per product channel.
                for (int i = 0; i < acouticStimulusTarget.Count; i++)
                {
                    var offset = theSpectralTiltOffsetValues[i];
                    // The target moves even when the position later clamps or the step truncates
                    // to zero, so small tilts add up until they reach a whole step.
                    acouticStimulusTarget[i] += offset;

                    // For example, a target of 10.0 plus an offset of 0.5 gives 10.5; if that maps
                    // to digital level 12 while the band holds 11, the step is (12 - 11) / 1 = 1.
                    // The int cast truncates toward zero, so 1.7 becomes 1 and -1.7 becomes -1.
                    var tinnitusBandOffset = (int)((this._tinnitusModelingService.GetDigitalStimulusLevel(acouticStimulusTarget[i], i) - tinnitusBandDigitalValues[i]) / TinnitusBandDbPerPosition);

                    // limit the value per the tinnitus band process bounds
                    var newPosition = (bands[i].Position + tinnitusBandOffset).LimitByBounds(this._tinnitusBandMinPosition, this._tinnitusBandMaxPosition);
                    bands[i].Position = newPosition;
                }
                this._categorizedLogger.Debug(FormattableString.Invariant($"Tinnitus tilting target for preset {presetIndex} to {string.Join(",", acouticStimulusTarget.Select(v => v.ToString("f3", CultureInfo.InvariantCulture)))}"));
            }
            finally
            {
                // Reset in finally so an exception part way through cannot leave later manual band
                // changes ignored.
                this._tiltIsBeingApplied = false;
            }
        }

        /// <summary>
        /// Returns true if some of the bands can apply the requested tilt
        /// </summary>
        public bool SomeBandsCanTilt(int presetIndex, SpectralTiltDirection tiltDirection)
        {
            // Throws KeyNotFoundException if the offsets were never built, as happens before
            // OnDependenciesResolved.
            var theSpectralTiltOffsetValues = this._spectralTiltOffsets[tiltDirection];
            if (!this._acousticStimulusTargetPerPreset.ContainsKey(presetIndex))
            {
                this.InitializeAcousticStimulusTargets(presetIndex);
            }
            var acouticStimulusTarget = this._acousticStimulusTargetPerPreset[presetIndex];
            var tinnitusBandDigitalValues = this.GetTinnitusBandDigitalParameterValues(presetIndex);
            var preset = _tinnitusFeature.FeaturePresets[presetIndex];
            var bands = preset.Bands;

            if (!this._minAndMaxValuesHaveBeenSet)
            {
                this.InitializeMinAndMaxBandPositions(_tinnitusFeature.FeaturePresets[presetIndex]);
            }

            for (int i = 0; i < bands.Count; i++)
            {
                // A band counts only if it is not already at the bound its offset pushes toward;
                // zero-offset bands never count.
                if ((theSpectralTiltOffsetValues[i] < 0 && bands[i].Position != this._tinnitusBandMinPosition) ||
                    (theSpectralTiltOffsetValues[i] > 0 && bands[i].Position != this._tinnitusBandMaxPosition))
                {
                    var potentialPosition = acouticStimulusTarget[i] + theSpectralTiltOffsetValues[i];
                    // True as soon as one band's shifted target would change its digital level by
                    // at least one position, compared with the current digital value rather than
                    // the accumulated target.
                    if (Math.Abs(this._tinnitusModelingService.GetDigitalStimulusLevel(potentialPosition, i) - tinnitusBandDigitalValues[i]) >= TinnitusBandDbPerPosition)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Pulls the output target values back to sync with the tinnitus band digital parameter values. Should be called
        /// when a new baseline is established (for example after the target position is incremented/decremented)
        /// </summary>
        public void ReinitializeTiltBaseline(int presetIndex)
        {
            // Drops any fractional tilt built up in the target and recomputes it from the current
            // digital values.
            this.InitializeAcousticStimulusTargets(presetIndex);
        }

        #endregion ITinnitusSpectralTiltService members

        #region Event Handlers

        /// <summary>
        /// By listening to this event, the service ensures that all dependencies have been resolved and the TinnitusFeature has the 
        /// current output
        /// </summary>
        private void NotifierDeserializationCompleted(object sender, EventArgs e)
        {
            // Overwrites the target entry of each preset, including any loaded by Deserialize,
            // with values derived from the current digital parameters.
            this.InitializeAcousticStimulusTargets();
            this.SetUpEventHandlers();

            // unregister the deserialization completed event
            this._deserializationNotifier.DeserializationCompleted -= this.NotifierDeserializationCompleted;
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Treats the first and last entries of the first band's ordered positions as minimum and
        /// maximum; an empty band list makes First throw.
        /// </summary>
        private void InitializeMinAndMaxBandPositions(ITinnitusFeaturePreset tinnitusPreset)
        {
            var tinnitusBands = tinnitusPreset.Bands;
            this._tinnitusBandMinPosition = tinnitusBands.First().PositionMap.OrderedPositions.First();
            this._tinnitusBandMaxPosition = tinnitusBands.First().PositionMap.OrderedPositions.Last();
            this._minAndMaxValuesHaveBeenSet = true;
        }

        private void SetUpEventHandlers()
        {
            // A reserve output change resets the targets of all presets.
            this._tinnitusFeature.ReserveOutput.PositionChanged += (sender, e) => this.InitializeAcousticStimulusTargets();
            foreach (var tinnitusPreset in this._tinnitusFeature.FeaturePresets)
            {
                // initialize the max and min bands
                if (!this._minAndMaxValuesHaveBeenSet)
                {
                    this.InitializeMinAndMaxBandPositions(tinnitusPreset);
                }

                var presetIndex = tinnitusPreset.PresetIndex;

                // The loop-local presetIndex gives each closure its own preset.
                tinnitusPreset.TinnitusStimulusMode.PositionChanged += (sender, e) => this.InitializeAcousticStimulusTargets(presetIndex);

                // set up the band event handlers
                foreach (var band in tinnitusPreset.Bands)
                {
                    // The band index is found on every event with IndexOf over a fresh list, which
                    // returns the first match if one band object appears twice.
                    band.PositionChanged += (sender, e) =>
                        this.UpdateAcousticTargetOnBandPositionChanged(presetIndex, tinnitusPreset.Bands.ToList().IndexOf(band), e);
                }
            }
        }

        /// <summary>
        /// Null reseeds every preset; a value reseeds just that one. Each digital value is mapped
        /// to an acoustic level and rounded to two decimals, so 37.456 becomes 37.46.
        /// </summary>
        private void InitializeAcousticStimulusTargets(int? presetIndex = null)
        {
            var theList = presetIndex.HasValue ? new[] { presetIndex.Value } : this._tinnitusFeature.FeaturePresets.Select(x => x.PresetIndex).ToArray();
            foreach (var index in theList)
            {
                var tinnitusBandDigitalValues = this.GetTinnitusBandDigitalParameterValues(index);
                var targetList = tinnitusBandDigitalValues
                    .Select((d, i) => this._tinnitusModelingService.GetAcousticStimulusLevel(d, i))
                    .Select(x => Math.Round(x, 2)).ToList();
                this._acousticStimulusTargetPerPreset[index] = targetList;

                this._categorizedLogger.Debug(FormattableString.Invariant($"Tinnitus target initialized for preset {index} to {string.Join(",", this._acousticStimulusTargetPerPreset[index].Select(v => v.ToString("f3", CultureInfo.InvariantCulture)))}"));
            }
        }

        /// <summary>
        /// Offsets are the absolute base-2 logarithm of each centre frequency over the geometric
        /// mean of the first and last channels. For channels of 500, 1000 and 8000 Hz the mean is
        /// 2000, giving 2, 1 and 2; channels below the mean get positive TowardBass entries, and
        /// those above get positive TowardTreble entries. A second call would throw, because Add
        /// rejects existing keys.
        /// </summary>
        private void InitializeSpectralTiltOffsets()
        {
            var productChannels = this._channelConfiguration.TinnitusProductChannels;
            var lowestFrequency = (double)productChannels.First().ModelCenterFrequency;
            var highestFrequency = (double)productChannels.Last().ModelCenterFrequency;

            var geometricMean = Math.Sqrt(lowestFrequency * highestFrequency);
            this._spectralTiltOffsets.Add(SpectralTiltDirection.TowardBass, new List<double>());
            this._spectralTiltOffsets.Add(SpectralTiltDirection.TowardTreble, new List<double>());
            for (int i = 0; i < productChannels.Count; i++)
            {
                var tinnitusBand =  productChannels[i];
                // A channel exactly at the mean gets 0, which the logarithm would also give.
                if (tinnitusBand.ModelCenterFrequency == geometricMean)
                {
                    this._spectralTiltOffsets[SpectralTiltDirection.TowardBass].Add(0);
                    this._spectralTiltOffsets[SpectralTiltDirection.TowardTreble].Add(0);
                    continue;
                }

                var offset = Math.Abs(Math.Round(Math.Log((tinnitusBand.ModelCenterFrequency / geometricMean), 2) * TinnitusBandDbPerPosition, 2));

                if (tinnitusBand.ModelCenterFrequency < geometricMean)
                {
                    this._spectralTiltOffsets[SpectralTiltDirection.TowardBass].Add(offset);
                    this._spectralTiltOffsets[SpectralTiltDirection.TowardTreble].Add(-offset);
                }
                else
                {
                    this._spectralTiltOffsets[SpectralTiltDirection.TowardBass].Add(-offset);
                    this._spectralTiltOffsets[SpectralTiltDirection.TowardTreble].Add(offset);
                }
            }
        }

        private void UpdateAcousticTargetOnBandPositionChanged(
            int presetIndex,
            int bandIndex,
            PositionChangedEventArgs<int> bandPositionChangeArgs)
        {
            // Band moves made by a tilt or by deserialization leave the target alone.
            if (this._tiltIsBeingApplied || bandPositionChangeArgs.IsDeserializing) { return; }

            var theList = this._acousticStimulusTargetPerPreset[presetIndex];

            // When the band started at or past a bound, the target may have drifted beyond the
            // reachable range, so it is recomputed from the band's digital value instead of
            // shifted.
            if (bandPositionChangeArgs.OldPosition <= this._tinnitusBandMinPosition ||
                bandPositionChangeArgs.OldPosition >= this._tinnitusBandMaxPosition)
            {
                var tinnitusBandDigitalValues = this.GetTinnitusBandDigitalParameterValues(presetIndex);
                var digitalValue = tinnitusBandDigitalValues[bandIndex];
                var bandTarget = this._tinnitusModelingService.GetAcousticStimulusLevel(digitalValue, bandIndex);
                theList[bandIndex] = bandTarget;
                return;
            }

            // For example, a move from position 3 to 5 adds 2 to the target.
            var offset = (bandPositionChangeArgs.NewPosition - bandPositionChangeArgs.OldPosition) * TinnitusBandDbPerPosition;
            theList[bandIndex] += offset;
        }

        /// <summary>
        /// Throws InvalidOperationException when the preset does not expose its sub-band shaping
        /// values.
        /// </summary>
        private IReadOnlyList<int> GetTinnitusBandDigitalParameterValues(int presetIndex)
        {
            var preset = this._tinnitusFeature.FeaturePresets[presetIndex];
            var modelInputTinnitusPreset = preset as IModelInputTinnitusPresetStimulus;

            if (modelInputTinnitusPreset == null)
            {
                throw new InvalidOperationException($"Not able to cast tinnitus feature preset to IModelInputTinnitusPresetStimulus for preset {presetIndex}.");
            }

            var values = modelInputTinnitusPreset.TinnitusTherapySubBandShaping;
            // A longer list is cut to the product channel count; a shorter one is returned whole,
            // since Take returns all it has.
            if (values.Count() != this._channelConfiguration.TinnitusProductChannels.Count)
            {
                var valuesFiltered = values.Take(_channelConfiguration.TinnitusProductChannels.Count);
                return valuesFiltered.AsReadOnlyList();
            }

            return values.AsReadOnlyList();
        }
        #endregion Private Methods


        #region ISerializable members
        public void Serialize([NotNull] Stream target, [NotNull] ISerializationStrategy serializationStrategy)
        {
            // Offsets and bounds are not stored, since they are rebuilt from the channel
            // configuration and band position maps.
            var entity = new TinnitusSpectralTiltServiceEntityV1
            {
                StimulusTargetPerPreset = this._acousticStimulusTargetPerPreset
            };
            this.GetSerializer(serializationStrategy).Serialize(entity, target);
        }

        private ISerializer<TinnitusSpectralTiltServiceEntityV1> GetSerializer(ISerializationStrategy serializationStrategy)
        {
            // Serializers are cached by strategy type, so repeated calls with the same kind of
            // strategy reuse one serializer.
            return this._applicationCache
                .GetCache<Type, ISerializer<TinnitusSpectralTiltServiceEntityV1>>("TinnitusSpectralTiltServiceSerializers", 1)
                .AddOrGetExisting(serializationStrategy.GetType(), () => serializationStrategy.GetSerializer<TinnitusSpectralTiltServiceEntityV1>(new[] { typeof(TinnitusSpectralTiltServiceEntityV1) }));
        }

        public void Deserialize([NotNull] Stream source, [NotNull] ISerializationStrategy serializationStrategy)
        {
            var entity = this.GetSerializer(serializationStrategy).Deserialize(source);
            // Replaces the dictionary object itself, so later writes go to the deserialized
            // instance.
            this._acousticStimulusTargetPerPreset = entity.StimulusTargetPerPreset;
        }
        #endregion
    }
}
