/*
 * Exposes the audiogram, audiogram source, age group and name for one hearing aid side. It
 * translates between typed audiogram objects and the integer parameter arrays held by the
 * parameter accessor, and it reaches the opposite side through a binaural peer of the same
 * interface. Reads decode per-frequency levels and no-response flags into AudiogramSpectrum points
 * and cache one audiogram for this side and one for the other side. Writes remove estimated
 * points, encode the levels back and reach parameters only for this side. Caches are cleared when
 * the accessor reports audiogram parameter changes, when the peer raises AudiogramChanged, and on
 * binaural connect or disconnect; a derived threshold spectrum that averages both sides when they
 * are close is cached until any such reset.
 */
namespace PRINOZO.VirtualFitting.Features.PatientInfo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ComponentFramework.Data;
    using ComponentFramework.Utils;
    using Common.ComponentFramework;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using FittingConfiguration;
    using Binaural.Framework;
    using Framework;
    using Framework.Serialization;

    /// <summary>
    /// Component representing an instance of the audiogram feature
    /// </summary>
    public class PatientInformationFeature : IPatientInformationFeature, IFeature, IDependencyResolutionListener, IBinauralDependencyResolutionListener
    {
        /// <summary>
        /// Sentinel level: GetValidAudiogramPoints drops decoded points with this value, and every
        /// encoded value at or above MaximumEncodedLevel decodes to it. Encoded 63 also decodes to
        /// it, since 63 * 5 - 10 = 305, so a frequency written as 63 reads back as having no point.
        /// </summary>
        private const int MdaNullAudiogramLevel = 305;
        /// <summary>
        /// Exclusive upper bound for encoded levels; the encoder writes MaximumEncodedLevel - 1
        /// (63) as the marker for a frequency that has no point.
        /// </summary>
        private const int MaximumEncodedLevel = 64;

        /// <summary>
        /// Supplies this instance's side (Position) and the default fitting formula; most members
        /// compare Side.Position with the requested side to decide between this side's parameters
        /// and the peer.
        /// </summary>
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Holds this side's raw parameter arrays and raises AudiogramParameterValueChanged, which
        /// the constructor subscribes to.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IPatientInformationParameterValueAccessor _patientInformationParameterAccessor;

        /// <summary>
        /// When true, the age group is fixed at NotAChild, deserialization skips the age refresh,
        /// and air thresholds are read without estimating missing points.
        /// </summary>
        private readonly bool _onlyIncludeAudiogramMembers;

        /// <summary>
        /// Optional; when absent, the age group is read only lazily and is never refreshed after
        /// deserialization.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// The opposite-side feature, null when not binaurally connected; other-side audiogram and
        /// source reads delegate to it.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IPatientInformationFeature _otherSidePatientInformationFeature;

        /// <summary>
        /// Lazily built from parameters; null means the next access rereads them.
        /// </summary>
        private IAudiogram _thisSideAudiogram;
        /// <summary>
        /// Opposite side's audiogram, taken from the peer or assigned through a Left/RightAudiogram
        /// setter; it is never written to parameters here.
        /// </summary>
        private IAudiogram _otherSideAudiogram;

        /// <summary>
        /// Null until first read or assignment; compared as nullable in the setter.
        /// </summary>
        private PatientAgeGroup? _patientAgeGroup;

        /// <summary>
        /// Result caches for GetConductionThresholdsPreferringAverage. When both sides were
        /// averaged, both fields hold the same instance, and they are always cleared together.
        /// </summary>
        private Spectrum _thisSideConductionThresholdsPreferringAverage;
        private Spectrum _otherSideConductionThresholdsPreferringAverage;

        /// <summary>
        /// Set while SetAudiogram writes parameters so the change handler does not raise
        /// AudiogramChanged for that write; the public setters raise the event once afterwards
        /// instead.
        /// </summary>
        private bool _suppressChangedEvent = false;

        /// <summary>
        /// Constructor taking dependencies as parameters
        /// </summary>
        /// <param name="parameterAccessor">The parameter access component</param>
        /// <param name="onlyIncludeAudiogramMembers">True to allow creation of an audiogram that includes only audiometric members</param>
        public PatientInformationFeature(IPatientInformationParameterValueAccessor parameterAccessor, bool onlyIncludeAudiogramMembers = false)
        {
            _patientInformationParameterAccessor = parameterAccessor.ThrowIfNull(nameof(parameterAccessor));
            _onlyIncludeAudiogramMembers = onlyIncludeAudiogramMembers;

            // Subscribes at construction so every later change to audiogram parameters clears this
            // side's cached audiogram.
            TrackAudiogramParameterChanges();
        }

        /// <summary>
        /// An event triggered when the audiogram changes
        /// </summary>
        public event EventHandler<AudiogramChangedEventArgs> AudiogramChanged;

        /// <inheritdoc />
        public IAudiogram LeftAudiogram
        {
            // Left uses the this-side cache only when this aid is the left one, otherwise the
            // other-side cache. On first read LazyInit fills the cache via GetAudiogram, which
            // reads parameters for this side or asks the peer for the other.
            get => _fittingConfigurationFeature.Side.Position != HearingAidSide.Left ? ThreadSafe.LazyInit(ref _otherSideAudiogram, () => GetAudiogram(Side.Left)) : ThreadSafe.LazyInit(ref _thisSideAudiogram, () => GetAudiogram(Side.Left));
            set
            {
                // Assigning the instance already cached returns early, so it neither writes
                // parameters nor raises AudiogramChanged.
                if (_fittingConfigurationFeature.Side.Position == HearingAidSide.Left)
                {
                    if (ReferenceEquals(_thisSideAudiogram, value))
                    {
                        return;
                    }

                    _thisSideAudiogram = value;
                }
                else
                {
                    if (ReferenceEquals(_otherSideAudiogram, value))
                    {
                        return;
                    }

                    _otherSideAudiogram = value;
                }

                // Parameters are written only when Left is this side; for the other side the value
                // lives only in _otherSideAudiogram. If the accessor raises its change event
                // during the write, the handler clears the this-side cache, so the next get
                // rebuilds from the stored parameters instead of returning the assigned object.
                SetAudiogram(Side.Left, value);
                AudiogramChanged?.Invoke(this, new AudiogramChangedEventArgs(Side.Left));
            }
        }

        /// <inheritdoc />
        public IAudiogram RightAudiogram
        {
            // Same mapping as LeftAudiogram, with Right as the side that uses the this-side cache.
            get => _fittingConfigurationFeature.Side.Position != HearingAidSide.Right ? ThreadSafe.LazyInit(ref _otherSideAudiogram, () => GetAudiogram(Side.Right)) : ThreadSafe.LazyInit(ref _thisSideAudiogram, () => GetAudiogram(Side.Right));
            set
            {
                if (_fittingConfigurationFeature.Side.Position == HearingAidSide.Right)
                {
                    if (ReferenceEquals(_thisSideAudiogram, value))
                    {
                        return;
                    }

                    _thisSideAudiogram = value;
                }
                else
                {
                    if (ReferenceEquals(_otherSideAudiogram, value))
                    {
                        return;
                    }

                    _otherSideAudiogram = value;
                }

                // As for Left, only this side reaches the parameters, and the raised event carries
                // Side.Right.
                SetAudiogram(Side.Right, value);
                AudiogramChanged?.Invoke(this, new AudiogramChangedEventArgs(Side.Right));
            }
        }

        /// <inheritdoc />
        public AudiogramSource? LeftAudiogramSource
        {
            // Read from this side's air conduction source parameter or from the peer; assigning
            // null, or assigning for the other side, changes nothing.
            get => GetAudiogramSource(Side.Left);
            set => SetAudiogramSource(value, Side.Left);
        }

        /// <inheritdoc />
        public AudiogramSource? RightAudiogramSource
        {
            get => GetAudiogramSource(Side.Right);
            set => SetAudiogramSource(value, Side.Right);
        }

        /// <inheritdoc />
        public AudiogramSource? GetAudiogramSourceForSide(Side side)
        {
            // Any Side value other than Left or Right is rejected before dispatch.
            if (side != Side.Right && side != Side.Left)
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The value of {nameof(side)} should be Left or Right."));
            }

            return side == Side.Left ? LeftAudiogramSource : RightAudiogramSource;
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs> PatientAgeGroupChanged;

        /// <inheritdoc />
        public PatientAgeGroup PatientAgeGroup
        {
            get
            {
                // With no parameters to read (audiogram-only mode or an uninitialized accessor),
                // NotAChild is returned without reading or caching.
                if (_onlyIncludeAudiogramMembers || !_patientInformationParameterAccessor.IsInitialized)
                {
                    return PatientAgeGroup.NotAChild;
                }

                // The first read goes to the parameter and throws if its value is not a defined
                // PatientAgeGroup.
                if (!_patientAgeGroup.HasValue)
                {
                    _patientAgeGroup = GetPatientAgeGroup();
                }

                return _patientAgeGroup.Value;
            }

            set
            {
                // Nullable comparison: while nothing is cached this is false, so the first
                // assignment always writes the parameter and raises PatientAgeGroupChanged.
                if (value == _patientAgeGroup)
                {
                    return;
                }

                // The parameter is written before the cache, so if the write throws, the cache and
                // event stay untouched.
                SetPatientAgeGroup(value);
                _patientAgeGroup = value;
                PatientAgeGroupChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <inheritdoc />
        public IAudiogram GetAudiogramForSide(Side side)
        {
            if (side != Side.Left && side != Side.Right)
            {
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The value of {nameof(side)} should be Left or Right."));
            }

            return side == Side.Left ? LeftAudiogram : RightAudiogram;
        }

        /// <inheritdoc />
        public IAudiogram GetAudiogramWithEstimatedPointsRemoved(Side side)
        {
            // Can be null, for example for the other side when no peer is connected.
            var currentAudiogram = GetAudiogramForSide(side);

            // Returns null unless at least one spectrum exists and holds a non-estimated point,
            // because a null spectrum makes its test false. Example: air has only estimated points
            // and bone and uncomfortable are null; all three tests are false, so the result is
            // null.
            if (!(currentAudiogram?.AirConductionThresholds?.OnlyContainsEstimatedPoints() == false ||
                currentAudiogram?.BoneConductionThresholds?.OnlyContainsEstimatedPoints() == false ||
                currentAudiogram?.UncomfortableLevel?.OnlyContainsEstimatedPoints() == false))
            {
                return null;
            }

            // Builds a new object, so the cached audiogram is not altered; each spectrum is
            // filtered separately and stays null where absent.
            var audiogram = new Audiogram
            {
                AirConductionThresholds = currentAudiogram?.AirConductionThresholds?.WithEstimatedPointsRemoved(),
                BoneConductionThresholds = currentAudiogram?.BoneConductionThresholds?.WithEstimatedPointsRemoved(),
                UncomfortableLevel = currentAudiogram?.UncomfortableLevel?.WithEstimatedPointsRemoved()
            };

            return audiogram;
        }

        /// <summary>
        /// Gets the conduction thresholds, or calculates a suitable set based upon similarity if both sides exist
        /// </summary>
        /// <param name="side">The side to get conduction thresholds for</param>
        /// <param name="fittingFormula">An optional fitting formula to use to determine the thresholds. If null,
        /// the default fitting formula in the fitting configuration will be used.</param>
        /// <returns>A spectrum of conduction thresholds</returns>
        public Spectrum GetConductionThresholdsPreferringAverage(Side side, FittingFormulaName fittingFormula = null)
        {
            // Results are cached per side. fittingFormula matters only when the cache is empty, so
            // a later call with a different formula gets the cached spectrum until a reset clears
            // it.
            bool isThisSide = _fittingConfigurationFeature.Side.Position.AsEnum() == side;

            if ((isThisSide && _thisSideConductionThresholdsPreferringAverage == null) ||
                (!isThisSide && _otherSideConductionThresholdsPreferringAverage == null))
            {
                FittingFormulaName fittingFormulaName = fittingFormula ?? _fittingConfigurationFeature.FittingFormula.Position;

                // Both sides are read whichever side was requested, because the similarity test
                // needs both and both caches are filled in one pass.
                IAudiogram thisSideAudiogram = GetAudiogramForSide(_fittingConfigurationFeature.Side.Position.AsEnum());
                IAudiogram otherSideAudiogram = GetAudiogramForSide(_fittingConfigurationFeature.Side.Position.AsEnum().GetOtherSide());

                AudiogramSpectrum thisSideThresholds = GetThresholdsForFittingFormula(fittingFormulaName, thisSideAudiogram);
                // Bone-only formulas use bone thresholds on both sides; all other formulas use air
                // thresholds.
                AudiogramSpectrum otherSideThresholds = GetThresholdsForFittingFormula(fittingFormulaName, otherSideAudiogram);

                // An opposite side with only estimated points counts as absent, so it is never
                // averaged in and its cache ends up null.
                if (otherSideThresholds?.OnlyContainsEstimatedPoints() == true)
                {
                    otherSideThresholds = null;
                }

                // If the sides are similar, both caches share one averaged spectrum. Otherwise
                // each side keeps its own thresholds, null where that side has none.
                if (AreAudiogramSpectrumsSimilar(thisSideThresholds, otherSideThresholds))
                {
                    Spectrum combinedSpectrum = GetCombinedAudiogramSpectrum(thisSideThresholds, otherSideThresholds);

                    _thisSideConductionThresholdsPreferringAverage = combinedSpectrum;
                    _otherSideConductionThresholdsPreferringAverage = combinedSpectrum;
                }
                else
                {
                    _thisSideConductionThresholdsPreferringAverage = thisSideThresholds?.ToSpectrum();
                    _otherSideConductionThresholdsPreferringAverage = otherSideThresholds?.ToSpectrum();
                }
            }

            return isThisSide ? _thisSideConductionThresholdsPreferringAverage : _otherSideConductionThresholdsPreferringAverage;
        }

        /// <summary>
        /// Gets or sets patient name
        /// </summary>
        public string PatientName
        {
            get => _patientInformationParameterAccessor.PatientNameValue;
            set
            {
                // The value passes through ToValidPatientName before storing; the getter returns
                // the accessor's value without that conversion.
                var convertedValue = value.ToValidPatientName();
                _patientInformationParameterAccessor.PatientNameValue = convertedValue;
            }
        }

        /// <inheritdoc />
        public void OnDependenciesResolved()
        {
            // The notifier is optional; without it no post-deserialization age refresh happens.
            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
            }
        }

        /// <inheritdoc />
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // Clears the other-side cache so the next read comes from the newly connected peer,
            // then follows the peer's audiogram changes.
            if (_otherSidePatientInformationFeature != null)
            {
                Side thisSide = _fittingConfigurationFeature.Side.Position.AsEnum();
                ResetCachedAudiogramForSide(thisSide.GetOtherSide());
                _otherSidePatientInformationFeature.AudiogramChanged += OnOtherSidePatientInformationFeatureAudiogramChanged;
            }
        }

        /// <inheritdoc />
        public void OnBinauralDisconnectReferences()
        {
            // Unsubscribes so the peer no longer calls into this instance, and drops the
            // other-side cache so its data is not served afterwards; later reads for that side
            // return null.
            if (_otherSidePatientInformationFeature != null)
            {
                _otherSidePatientInformationFeature.AudiogramChanged -= OnOtherSidePatientInformationFeatureAudiogramChanged;
            }

            Side thisSide = _fittingConfigurationFeature.Side.Position.AsEnum();
            ResetCachedAudiogramForSide(thisSide.GetOtherSide());
        }
        
        /// <inheritdoc />
        public void ClearAudiogram()
        {
            // Writes estimated points at 50 for four frequencies, with bone and uncomfortable
            // spectra not set here. The write path passes thresholds through
            // WithEstimatedPointsRemoved before encoding, so frequencies left without a point are
            // written as the marker 63. The this-side cache is then dropped so the next read
            // rebuilds from the parameters; AudiogramChanged is not raised here.
            int useOhm = 50;

            var airConductionThresholds = new AudiogramSpectrum(new List<AudiogramPoint>
            {
                new AudiogramPoint(500, useOhm, AudiogramPointType.Estimated),
                new AudiogramPoint(1000, useOhm, AudiogramPointType.Estimated),
                new AudiogramPoint(2000, useOhm, AudiogramPointType.Estimated),
                new AudiogramPoint(4000, useOhm, AudiogramPointType.Estimated)
            });

            SetAudiogram(_fittingConfigurationFeature.Side.Position.AsEnum(), new Audiogram { AirConductionThresholds = airConductionThresholds });
            _thisSideAudiogram = null;
        }

        private void TrackAudiogramParameterChanges()
        {
            _patientInformationParameterAccessor.AudiogramParameterValueChanged += OnParameterAccessorAudiogramValuesChanged;
        }

        private void OnParameterAccessorAudiogramValuesChanged(object sender, EventArgs e)
        {
            // Every parameter change drops this side's cached audiogram and both averaged caches,
            // even during SetAudiogram; only the event is suppressed then.
            ResetCachedAudiogramForSide(_fittingConfigurationFeature.Side.Position.AsEnum());

            // If a suppression of the event triggers is required whilst writing and reading audiogram parameters,
            // then this should be evaluated.
            if (!_suppressChangedEvent)
            {
                AudiogramChanged?.Invoke(this, new AudiogramChangedEventArgs(_fittingConfigurationFeature.Side.Position.AsEnum()));
            }
        }

        private void OnDeserializationCompleted(object sender, EventArgs e)
        {
            if (!_onlyIncludeAudiogramMembers)
            {
                // Re-reads the age group and assigns it through the property. A value that differs
                // from the cache updates it, writes it back and raises PatientAgeGroupChanged; an
                // equal value does nothing; an undefined stored value throws.
                PatientAgeGroup = GetPatientAgeGroup();
            }
        }

        private void OnOtherSidePatientInformationFeatureAudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            // Clears the cache matching e.Side, plus both averaged caches.
            ResetCachedAudiogramForSide(e.Side);
        }

        private static AudiogramSpectrum GetThresholdsForFittingFormula(FittingFormulaName fittingFormula, IAudiogram audiogram)
        {
            if (fittingFormula.UsesBoneConductionOnly)
            {
                return audiogram?.BoneConductionThresholds;
            }

            return audiogram?.AirConductionThresholds;
        }

        private static bool AreAudiogramSpectrumsSimilar(AudiogramSpectrum firstSpectrum, AudiogramSpectrum secondSpectrum)
        {
            // A missing side is never similar, so averaging always requires both sides.
            if (firstSpectrum == null || secondSpectrum == null)
            {
                return false;
            }

            if (firstSpectrum == secondSpectrum)
            {
                return true;
            }

            // Both spectrums are resampled onto the standard audiogram frequencies so the band and
            // per-frequency checks compare the same grid.
            Spectrum workingFirstSpectrum = firstSpectrum.ToSpectrum().AdaptWithInterpolation(AudiogramSpectrum.SpectrumDefinition);
            Spectrum workingSecondSpectrum = secondSpectrum.ToSpectrum().AdaptWithInterpolation(AudiogramSpectrum.SpectrumDefinition);

            // Adapt audiogram spectrums to averaging spectrum
            SpectrumDefinition lowFrequencyAverageDefinition = new SpectrumDefinition(new[] { 250, 500, 750 });
            SpectrumDefinition middleFrequencyAverageDefinition = new SpectrumDefinition(new[] { 1000, 1500, 2000 });
            SpectrumDefinition highFrequencyAverageDefinition = new SpectrumDefinition(new[] { 3000, 4000, 6000, 8000 });

            // Each band average interpolates at the band's frequencies and takes the mean; for
            // example, low-band levels 20, 30 and 40 give 30.
            double firstSpectrumLowFrequencyAverage = workingFirstSpectrum.AdaptWithInterpolation(lowFrequencyAverageDefinition).Levels.Average();
            double secondSpectrumLowFrequencyAverage = workingSecondSpectrum.AdaptWithInterpolation(lowFrequencyAverageDefinition).Levels.Average();
            double firstSpectrumMiddleFrequencyAverage = workingFirstSpectrum.AdaptWithInterpolation(middleFrequencyAverageDefinition).Levels.Average();
            double secondSpectrumMiddleFrequencyAverage = workingSecondSpectrum.AdaptWithInterpolation(middleFrequencyAverageDefinition).Levels.Average();
            double firstSpectrumHighFrequencyAverage = workingFirstSpectrum.AdaptWithInterpolation(highFrequencyAverageDefinition).Levels.Average();
            double secondSpectrumHighFrequencyAverage = workingSecondSpectrum.AdaptWithInterpolation(highFrequencyAverageDefinition).Levels.Average();

            // There are two gates: all three band averages must be within 5, then each standard
            // frequency must be within 15, or within 20 at 125, 250 and 8000. Example: band pairs
            // 30/33, 45/47 and 60/64 pass, but 40 against 56 at 2000 differs by 16 and fails,
            // while the same 16 at 8000 would pass.
            if (Math.Abs(firstSpectrumLowFrequencyAverage - secondSpectrumLowFrequencyAverage) <= 5 &&
                Math.Abs(firstSpectrumMiddleFrequencyAverage - secondSpectrumMiddleFrequencyAverage) <= 5 &&
                Math.Abs(firstSpectrumHighFrequencyAverage - secondSpectrumHighFrequencyAverage) <= 5)
            {
                int[] thresholdsDifferentAverage = { 125, 250, 8000 };
                // The second spectrum is indexed by the first one's keys; both were adapted to the
                // same definition.
                foreach (int frequency in workingFirstSpectrum.Keys)
                {
                    int thresholdLevelTolerance = thresholdsDifferentAverage.Contains(frequency) ? 20 : 15;
                    if (Math.Abs(workingFirstSpectrum[frequency] - workingSecondSpectrum[frequency]) > thresholdLevelTolerance)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        private static Spectrum GetCombinedAudiogramSpectrum(AudiogramSpectrum firstSpectrum, AudiogramSpectrum secondSpectrum)
        {
            // Both interpolated spectrums are indexed at every standard frequency below, so each
            // must cover the whole definition.
            Spectrum firstSpectrumInterpolated = firstSpectrum.ToInterpolatedSpectrum();
            Spectrum secondSpectrumInterpolated = secondSpectrum.ToInterpolatedSpectrum();

            var combinedSpectrum = new Dictionary<int, double>();
            foreach (int frequency in AudiogramSpectrum.SpectrumDefinition.Frequencies)
            {
                // Plain mean per frequency; for example, 40 and 55 give 47.5.
                double combinedThreshold = (firstSpectrumInterpolated[frequency] + secondSpectrumInterpolated[frequency]) / 2;
                combinedSpectrum.Add(frequency, combinedThreshold);
            }

            // Keys and Values of one Dictionary enumerate in matching order, so each level stays
            // paired with its frequency.
            return new Spectrum(combinedSpectrum.Values, new SpectrumDefinition(combinedSpectrum.Keys));
        }

        private void ResetCachedAudiogramForSide(Side side)
        {
            // The averaged caches are cleared for either side because a combined spectrum depends
            // on both sides.
            if (_fittingConfigurationFeature.Side.Position.AsEnum() == side)
            {
                _thisSideAudiogram = null;
            }
            else
            {
                _otherSideAudiogram = null;
            }

            ResetConductionThresholdsPreferringAverage();
        }

        private IAudiogram GetAudiogram(Side side)
        {
            var audiogram = new Audiogram();
            // Only this side is built from parameters; the other side is delegated to the peer and
            // is null without one.
            if (_fittingConfigurationFeature.Side.Position.AsEnum() == side)
            {
                AudiogramSpectrum airConductionThresholds;

                // In audiogram-only mode air points are kept as stored; otherwise missing points
                // are estimated with the configured fitting formula.
                if (_onlyIncludeAudiogramMembers)
                {
                    airConductionThresholds = GetThresholds(
                        _patientInformationParameterAccessor.AirConductionThresholdNoResponseLevelValues,
                        ConvertParameterToFrequenciesAndAudiometricLevels(_patientInformationParameterAccessor.AirConductionThresholdLevelValues));
                }
                else
                {
                    airConductionThresholds = GetThresholdsAndFillInMissingValues(
                        _patientInformationParameterAccessor.AirConductionThresholdNoResponseLevelValues,
                        ConvertParameterToFrequenciesAndAudiometricLevels(_patientInformationParameterAccessor.AirConductionThresholdLevelValues));
                }

                // Bone conduction is never filled in; it is null when every stored level is the
                // sentinel.
                audiogram.BoneConductionThresholds = GetThresholds(
                    _patientInformationParameterAccessor.BoneConductionThresholdNoResponseLevelValues,
                    ConvertParameterToFrequenciesAndAudiometricLevels(_patientInformationParameterAccessor.BoneConductionThresholdLevelValues));

                // Use a sequence of 'false' to produce a set of 'level' thresholds only.
                var allLevelValuesFalse = Enumerable.Repeat(false, AudiogramSpectrum.SpectrumDefinition.Count).AsReadOnlyList();
                // Uncomfortable levels have no stored no-response flags, so every kept point is
                // Normal. The all-false list has the standard frequency count, which matches the
                // count ConvertParameterToFrequenciesAndAudiometricLevels enforces.
                var uncomfortableLevels = GetThresholds(
                    allLevelValuesFalse,
                    ConvertParameterToFrequenciesAndAudiometricLevels(_patientInformationParameterAccessor.UncomfortableLoudnessLevelValues));

                audiogram.UncomfortableLevel = uncomfortableLevels;

                audiogram.AirConductionThresholds = airConductionThresholds;
                return audiogram;
            }

            return _otherSidePatientInformationFeature?.GetAudiogramForSide(side);
        }

        private void SetAudiogram(Side side, IAudiogram audiogram)
        {
            // Writes for the other side are ignored; that data belongs to the peer.
            if (_fittingConfigurationFeature.Side.Position.AsEnum() != side)
            {
                // Only this side can be updated
                return;
            }

            // The flag is cleared in finally so that a throwing write does not leave change events
            // suppressed.
            _suppressChangedEvent = true;
            try
            {
                SetAirConductionThresholds(audiogram.AirConductionThresholds);
                SetBoneConductionThresholds(audiogram.BoneConductionThresholds);

                // Uncomfortable loudness levels are currently always levels only
                SetUncomfortableLoudnessLevels(audiogram.UncomfortableLevel);
                // Clears both averaged caches, since this side's thresholds may have changed.
                ResetConductionThresholdsPreferringAverage();
            }
            finally
            {
                _suppressChangedEvent = false;
            }
        }

        private void ResetConductionThresholdsPreferringAverage()
        {
            _thisSideConductionThresholdsPreferringAverage = null;
            _otherSideConductionThresholdsPreferringAverage = null;
        }

        /// <summary>
        /// Sets the air conduction thresholds
        /// </summary>
        private void SetAirConductionThresholds(AudiogramSpectrum thresholds)
        {
            // Item2 carries the no-response flags and Item1 the encoded levels; both arrays follow
            // the standard frequency order in which the dictionary was filled.
            var outputs = PrepareAudiogramSpectrumForWritingToParameters(thresholds);

            _patientInformationParameterAccessor.AirConductionThresholdNoResponseLevelValues =
                outputs.Values.AsReadOnlyList().SelectToArray(e => e.Item2);
            _patientInformationParameterAccessor.AirConductionThresholdLevelValues =
                outputs.Values.AsReadOnlyList().SelectToArray(e => e.Item1);
        }

        /// <summary>
        /// Sets the bone conduction thresholds
        /// </summary>
        private void SetBoneConductionThresholds(AudiogramSpectrum thresholds)
        {
            var outputs = PrepareAudiogramSpectrumForWritingToParameters(thresholds);

            _patientInformationParameterAccessor.BoneConductionThresholdNoResponseLevelValues =
                outputs.Values.AsReadOnlyList().SelectToArray(e => e.Item2);
            _patientInformationParameterAccessor.BoneConductionThresholdLevelValues =
                outputs.Values.AsReadOnlyList().SelectToArray(e => e.Item1);
        }

        /// <summary>
        /// Sets the uncomfortable loudness levels
        /// </summary>
        private void SetUncomfortableLoudnessLevels(AudiogramSpectrum thresholds)
        {
            var outputs = PrepareAudiogramSpectrumForWritingToParameters(thresholds);
            // Only levels are written; the no-response flags are discarded for uncomfortable
            // levels.
            _patientInformationParameterAccessor.UncomfortableLoudnessLevelValues =
                outputs.Values.AsReadOnlyList().SelectToArray(e => e.Item1);
        }

        private static IReadOnlyDictionary<int, Tuple<int, bool>> PrepareAudiogramSpectrumForWritingToParameters(AudiogramSpectrum thresholds)
        {
            // Estimated points are removed first, so they are stored as the no-point marker rather
            // than as levels.
            return EncodeAudiogramSpectrumIntoValuesAndNoResponses(thresholds?.WithEstimatedPointsRemoved());
        }

        private static IList<AudiogramPoint> GetValidAudiogramPoints(IReadOnlyList<bool> noResponseValues, IReadOnlyDictionary<int, int> frequenciesAndLevels)
        {
            // The two inputs are paired by index, so a length mismatch throws rather than
            // mispairing flags and levels.
            if (noResponseValues.Count != frequenciesAndLevels.Count)
            {
                throw new InvalidOperationException("Threshold value count of " + noResponseValues.Count + " does not match threshold response type count " + frequenciesAndLevels.Count);
            }

            IList<AudiogramPoint> audiogramPoints = new List<AudiogramPoint>();

            for (int index = 0; index < frequenciesAndLevels.Count; index++)
            {
                KeyValuePair<int, int> frequencyAndLevel = frequenciesAndLevels.ElementAt(index);

                // Sentinel-level frequencies are dropped; a set flag makes the point NoResponse,
                // otherwise Normal. Example: 1000 Hz at 40 with flag true gives a NoResponse point
                // at 40.
                if (frequencyAndLevel.Value != MdaNullAudiogramLevel)
                {
                    var audiogramPointType = noResponseValues[index] ? AudiogramPointType.NoResponse : AudiogramPointType.Normal;
                    audiogramPoints.Add(new AudiogramPoint(frequencyAndLevel.Key, frequencyAndLevel.Value, audiogramPointType));
                }
            }

            return audiogramPoints;
        }

        private static AudiogramSpectrum GetThresholds(IReadOnlyList<bool> noResponseValues, IReadOnlyDictionary<int, int> frequenciesAndLevels)
        {
            IList<AudiogramPoint> audiogramPoints = GetValidAudiogramPoints(noResponseValues, frequenciesAndLevels);

            // Returns null rather than an empty spectrum when every frequency was a sentinel.
            if (audiogramPoints.Any())
            {
                return new AudiogramSpectrum(audiogramPoints);
            }

            return null;
        }

        private AudiogramSpectrum GetThresholdsAndFillInMissingValues(IReadOnlyList<bool> noResponseValues, IReadOnlyDictionary<int, int> frequenciesAndLevels)
        {
            return ConvertLevelsIntoAudiogramSpectrum(noResponseValues, frequenciesAndLevels).WithMissingPointsEstimated(_fittingConfigurationFeature.FittingFormula.Position);
        }

        /// <summary>
        /// Converts levels and no response indicators into an audiogram spectrum.
        /// </summary>
        /// <param name="noResponseValues">List of no response indicators</param>
        /// <param name="frequenciesAndLevels">Dictionary of levels for audiometric frequencies</param>
        /// <returns>Audiogram Spectrum, or null if there are no valid points</returns>
        public static AudiogramSpectrum ConvertLevelsIntoAudiogramSpectrum(IReadOnlyList<bool> noResponseValues, IReadOnlyDictionary<int, int> frequenciesAndLevels)
        {
            IList<AudiogramPoint> audiogramPoints = GetValidAudiogramPoints(noResponseValues, frequenciesAndLevels);

            if (!audiogramPoints.Any())
            {
                return null;
            }

            return new AudiogramSpectrum(audiogramPoints);
        }

        /// <summary>
        /// Converts protocol parameter values into a set of frequency and level pairs
        /// </summary>
        /// <param name="parameterValue">The results of reading a protocol parameter</param>
        /// <returns>An audiometric spectrum of frequency and level</returns>
        public static IReadOnlyDictionary<int, int> ConvertParameterToFrequenciesAndAudiometricLevels(IReadOnlyList<int> parameterValue)
        {
            // Parameter arrays are positional: index i holds the level for the i-th standard
            // frequency, so the lengths must match.
            int[] audiometricFrequencies = AudiogramSpectrum.SpectrumDefinition.Frequencies.AsArray();

            if (audiometricFrequencies.Length != parameterValue.Count)
            {
                throw new InvalidOperationException(
                    "Threshold value count of " + parameterValue.Count + " does not match expected audiometric frequency count" + audiometricFrequencies.Length);
            }

            var frequenciesAndLevels = new Dictionary<int, int>();

            for (int frequencyIndex = 0; frequencyIndex < parameterValue.Count; frequencyIndex++)
            {
                frequenciesAndLevels.Add(audiometricFrequencies[frequencyIndex], ToAudiogramThresholdLevel(parameterValue[frequencyIndex]));
            }

            return frequenciesAndLevels;
        }

        /// <summary>
        /// Converts an audiometric spectrum of thresholds into an audiometric spectrum
        /// of values and no response indicators.
        /// </summary>
        /// <param name="threshold">An audiometric spectrum of thresholds</param>
        /// <returns>An audiometric spectrum of values and no response indicators</returns>
        public static IReadOnlyDictionary<int, Tuple<int, bool>> EncodeAudiogramSpectrumIntoValuesAndNoResponses(AudiogramSpectrum threshold)
        {
            int[] audiometricFrequencies = AudiogramSpectrum.SpectrumDefinition.Frequencies.AsArray();

            var outputs = new Dictionary<int, Tuple<int, bool>>();
            for (int frequencyIndex = 0; frequencyIndex < audiometricFrequencies.Length; frequencyIndex++)
            {
                // Every standard frequency gets an entry. A null spectrum or a missing frequency
                // is written as 63 with no-response false, which decodes to the sentinel and is
                // skipped on reading.
                if (threshold != null && threshold.ContainsKey(audiometricFrequencies[frequencyIndex]))
                {
                    var point = threshold[audiometricFrequencies[frequencyIndex]];
                    int encodedLevel = ToEncodedThresholdLevel(point.Value);

                    // AssumedNoResponse is stored as a plain no-response flag, so it reads back as
                    // NoResponse.
                    outputs.Add(audiometricFrequencies[frequencyIndex], Tuple.Create(encodedLevel, point.AudiogramPointType == AudiogramPointType.NoResponse || point.AudiogramPointType == AudiogramPointType.AssumedNoResponse));
                }
                else
                {
                    outputs.Add(audiometricFrequencies[frequencyIndex], Tuple.Create(MaximumEncodedLevel - 1, false));
                }
            }

            return outputs;
        }

        private static int ToAudiogramThresholdLevel(int encodedLevel)
        {
            // Any value at or above 64 decodes straight to the sentinel.
            if (encodedLevel >= MaximumEncodedLevel)
            {
                return MdaNullAudiogramLevel;
            }

            const int OffsetBy = 10;
            const int MultiplyBy = 5;

            // The decoded level is encoded * 5 - 10, so 0 gives -10, 9 gives 35 and 28 gives 130.
            // A result of 63 gives 305, equal to the sentinel, and skips clamping; every other
            // result is clamped to -10..130, so 62 (300) becomes 130.
            int audiogramLevel = Convert.ToInt32(encodedLevel, CultureInfo.InvariantCulture) * MultiplyBy - OffsetBy;

            if (audiogramLevel != MdaNullAudiogramLevel)
            {
                audiogramLevel = audiogramLevel.LimitByBounds(-OffsetBy, 130);
            }

            return audiogramLevel;
        }

        private static int ToEncodedThresholdLevel(int audiogramLevel)
        {
            // Inverse mapping: clamp to -10..130, then (level + 10) / 5 with integer division. So
            // 35 gives 9, 37 also gives 9 and reads back as 35, and 130 gives 28; written levels
            // stay within 0..28.
            audiogramLevel = audiogramLevel.LimitByBounds(-10, 130);

            return Convert.ToInt32((audiogramLevel + 10) / 5, CultureInfo.InvariantCulture);
        }

        private void SetPatientAgeGroup(PatientAgeGroup patientAgeGroup)
        {
            // Stored as the enum's integer; GetPatientAgeGroup validates it when read back.
            _patientInformationParameterAccessor.PatientAgeGroupValue = (int)patientAgeGroup;
        }

        private PatientAgeGroup GetPatientAgeGroup()
        {
            int ageGroupValue = _patientInformationParameterAccessor.PatientAgeGroupValue;

            if (!Enum.IsDefined(typeof(PatientAgeGroup), ageGroupValue))
            {
                throw new InvalidOperationException("Value read from hearing aid for PatientAgeGroup is undefined : " + ageGroupValue);
            }

            return (PatientAgeGroup)ageGroupValue;
        }

        private AudiogramSource? GetAudiogramSource(Side side)
        {
            if (_fittingConfigurationFeature.Side.Position.AsEnum() == side)
            {
                // This side's source is read from the air conduction source parameter only,
                // although setting writes all three.
                int valueRead = _patientInformationParameterAccessor.AirConductionThresholdSourceValue;

                if (!Enum.IsDefined(typeof(AudiogramSource), valueRead))
                {
                    throw new InvalidOperationException("Value read from hearing aid for AudiogramSource is undefined : " + valueRead);
                }

                return (AudiogramSource)valueRead;
            }

            // The other side's source comes from the peer, queried for the same side; without a
            // peer it is null.
            if (_otherSidePatientInformationFeature != null)
            {
                return side == Side.Left
                    ? _otherSidePatientInformationFeature.LeftAudiogramSource
                    : _otherSidePatientInformationFeature.RightAudiogramSource;
            }

            return null;
        }

        private void SetAudiogramSource(
            AudiogramSource? source,
            Side side)
        {
            // Null is ignored, so assigning null leaves the stored sources unchanged.
            if (!source.HasValue)
            {
                return;
            }

            AudiogramSource convertedValue = source.Value;

            if (_fittingConfigurationFeature.Side.Position.AsEnum() != side)
            {
                // Only this side can be updated
                return;
            }

            // One value is written to the air, bone and uncomfortable source parameters.
            _patientInformationParameterAccessor.AirConductionThresholdSourceValue = (int)convertedValue;
            _patientInformationParameterAccessor.BoneConductionThresholdSourceValue = (int)convertedValue;
            _patientInformationParameterAccessor.UncomfortableLoudnessLevelSourceValue = (int)convertedValue;
        }
    }
}
