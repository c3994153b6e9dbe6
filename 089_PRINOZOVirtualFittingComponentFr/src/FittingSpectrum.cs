/*
 * Holds one fitting output spectrum together with the stimulus and measurement settings it belongs
 * to, and converts that output between third-octave and 100 Hz bandwidths on demand. The public
 * constructors funnel into a private one that stores the spectrum in the field for its bandwidth
 * and fills in a default vocal effort. The override constructor instead copies another instance's
 * settings around a replacement spectrum. GetOutputSpectrum returns the stored bandwidth directly
 * and computes the other one once, caching it, by subtracting or adding a shared conversion
 * spectrum interpolated onto the source's frequencies. Equality and hashing look only at the
 * originally stored spectrum and the settings.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class FittingSpectrum
    {
        /// <summary>
        /// Only one of these two fields is set at construction; the other stays null until
        /// GetOutputSpectrum computes and caches it.
        /// </summary>
        private Spectrum _thirdOctaveBandwidthOutputSpectrum;
        private Spectrum _hundredHzBandwidthOutputSpectrum;

        /// <summary>
        /// Built at most once, on the first bandwidth conversion, and shared by all instances;
        /// Lazy&lt;T&gt; in its default mode also makes that first build thread-safe.
        /// </summary>
        private static readonly Lazy<Spectrum> ThirdOctaveToHundredHzBandwidthConversion =
            new Lazy<Spectrum>(CreateThirdOctaveToHundredHzBandwidthConversion);

        /// <summary>
        /// Constructor for one-bandwidth fittings
        /// </summary>
        public FittingSpectrum(
            Spectrum spectrum,
            Spectrum inputSpectrum,
            int inputLevel,
            CouplerMode couplerMode,
            InputStimulusType inputStimulusType,
            LevelUnit levelUnit)
            : this(spectrum, Bandwidth.ThirdOctave, inputSpectrum, inputLevel, couplerMode, inputStimulusType, levelUnit)
        {
        }

        /// <summary>
        /// Constructor for two-bandwidth fittings
        /// </summary>
        public FittingSpectrum(
            Spectrum spectrum,
            Bandwidth bandwidth,
            Spectrum inputSpectrum,
            int inputLevel,
            CouplerMode couplerMode,
            InputStimulusType inputStimulusType,
            LevelUnit levelUnit)
            : this(spectrum, bandwidth, inputSpectrum, inputLevel, couplerMode, inputStimulusType, levelUnit, null)
        {
        }

        /// <summary>
        /// Constructor for native targets given in dB SPL, the unit the other native targets are tagged with
        /// </summary>
        public FittingSpectrum(
            Spectrum spectrum,
            Bandwidth bandwidth,
            Spectrum inputSpectrum,
            int inputLevel,
            CouplerMode couplerMode,
            InputStimulusType inputStimulusType)
            : this(spectrum, bandwidth, inputSpectrum, inputLevel, couplerMode, inputStimulusType, LevelUnit.dBSPL)
        {
        }

        /// <summary>
        /// Constructor for gains that name no view (the eStat native target, derived from the NAL-NL1 and NAL-R
        /// insertion gains; the max stable gain): real ear, speech, gain
        /// </summary>
        public FittingSpectrum(Spectrum spectrum, Bandwidth bandwidth, Spectrum inputSpectrum, int inputLevel)
            : this(spectrum, bandwidth, inputSpectrum, inputLevel, default(CouplerMode), default(InputStimulusType), LevelUnit.Gain)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FittingSpectrum(
            Spectrum spectrum,
            Bandwidth bandwidth,
            Spectrum inputSpectrum,
            int inputLevel,
            CouplerMode couplerMode,
            InputStimulusType inputStimulusType,
            LevelUnit levelUnit,
            VocalEffort inputStimulusVocalEffort)
            : this(spectrum, bandwidth, inputSpectrum, inputLevel, couplerMode, inputStimulusType, levelUnit, (VocalEffort?)inputStimulusVocalEffort)
        {
        }

        /// <summary>
        /// For overriding a FittingSpectrum with a modified Spectrum
        /// </summary>
        public FittingSpectrum(FittingSpectrum fittingSpectrum, Spectrum outputSpectrumOverride)
        {
            // Both arguments must be non-null; the override replaces only the spectrum of the
            // original's stored bandwidth.
            outputSpectrumOverride.ThrowIfNull(nameof(outputSpectrumOverride));
            fittingSpectrum.ThrowIfNull(nameof(fittingSpectrum));

            Bandwidth = fittingSpectrum.Bandwidth;
            // The other bandwidth's field is left null, so a later request for it is converted
            // from the override rather than taken from the original's cache.
            if (fittingSpectrum.Bandwidth == Bandwidth.ThirdOctave)
            {
                _thirdOctaveBandwidthOutputSpectrum = outputSpectrumOverride;
            }
            else
            {
                _hundredHzBandwidthOutputSpectrum = outputSpectrumOverride;
            }

            // The settings, vocal effort included, are copied, so the new instance differs from
            // the original only in its output spectrum.
            InputSpectrum = fittingSpectrum.InputSpectrum;
            InputLevel = fittingSpectrum.InputLevel;
            CouplerMode = fittingSpectrum.CouplerMode;
            LevelUnit = fittingSpectrum.LevelUnit;
            InputSpectrum = fittingSpectrum.InputSpectrum;
            InputStimulusType = fittingSpectrum.InputStimulusType;
            InputStimulusVocalEffort = fittingSpectrum.InputStimulusVocalEffort;
        }

        /// <summary>
        /// Every public constructor except the override one ends here. The constructor taking a
        /// VocalEffort casts it to VocalEffort? to reach this overload, and the two-bandwidth
        /// constructor passes null, so its vocal effort comes from GetDefaultVocalEffort.
        /// </summary>
        private FittingSpectrum(
            Spectrum spectrum,
            Bandwidth bandwidth,
            Spectrum inputSpectrum,
            int inputLevel,
            CouplerMode couplerMode,
            InputStimulusType inputStimulusType,
            LevelUnit levelUnit,
            VocalEffort? vocalEffort = null)
        {
            spectrum.ThrowIfNull(nameof(spectrum));

            // A bandwidth other than these two sets neither field, leaving both spectra null and
            // Bandwidth at its default value.
            if (bandwidth == Bandwidth.ThirdOctave)
            {
                _thirdOctaveBandwidthOutputSpectrum = spectrum;
                Bandwidth = Bandwidth.ThirdOctave;
            }

            if (bandwidth == Bandwidth.HundredHz)
            {
                _hundredHzBandwidthOutputSpectrum = spectrum;
                Bandwidth = Bandwidth.HundredHz;
            }

            InputSpectrum = inputSpectrum;
            InputLevel = inputLevel;
            CouplerMode = couplerMode;
            InputStimulusType = inputStimulusType;
            LevelUnit = levelUnit;
            // Example: a Speech stimulus given no vocal effort gets Moderate; any other stimulus
            // type gets NotApplicable.
            InputStimulusVocalEffort = vocalEffort ?? GetDefaultVocalEffort(InputStimulusType);
        }

        public Bandwidth Bandwidth { get; }

        public CouplerMode CouplerMode { get; }

        public LevelUnit LevelUnit { get; }

        /// <summary>
        /// In dB of LevelUnit
        /// </summary>
        public int InputLevel { get; }

        /// <summary>
        /// Computed from InputLevel on each read, so it always agrees with the stored level.
        /// </summary>
        public InputLevelCategory InputLevelCategory => GetInputLevelCategory(InputLevel);

        public Spectrum InputSpectrum { get; }

        public InputStimulusType InputStimulusType { get; }

        public VocalEffort InputStimulusVocalEffort { get; }

        /// <summary>
        /// Boundaries: 55 and below is Soft, 56 to 70 Moderate, 71 to 109 Loud, and 110 or more
        /// Max. A negative level falls under Soft.
        /// </summary>
        public static InputLevelCategory GetInputLevelCategory(int inputLevel)
        {
            if (inputLevel <= 55)
            {
                return InputLevelCategory.Soft;
            }

            if (inputLevel > 55 && inputLevel <= 70)
            {
                return InputLevelCategory.Moderate;
            }

            if (inputLevel > 70 && inputLevel < 110)
            {
                return InputLevelCategory.Loud;
            }

            return InputLevelCategory.Max;
        }

        public static VocalEffort GetDefaultVocalEffort(InputStimulusType inputStimulusType)
        {
            return inputStimulusType == InputStimulusType.Speech
                ? VocalEffort.Moderate
                : VocalEffort.NotApplicable;
        }

        /// <summary>
        /// Gets the Output Spectrum for the provided Bandwidth.  If a different output Bandwidth is requested
        /// than the one provided by the fitting equation, a conversion will take place.  For instance,
        /// for a custom Function fitting, requesting a Third Octave Bandwidth output Spectrum would result
        /// in a conversion to a Third Octave Bandwidth from a Hundred Hz Bandwidth.  If the InputStimulusType
        /// is a Sinusoid (indicating a Hundred Hz Bandwidth fitting), no conversion will take place.
        /// </summary>
        public Spectrum GetOutputSpectrum(Bandwidth bandwidth = Bandwidth.ThirdOctave)
        {
            // The ?? returns the stored or cached spectrum; only the first request for a missing
            // bandwidth evaluates the right side and assigns its result, so each conversion runs
            // once per instance.
            if (bandwidth == Bandwidth.ThirdOctave)
            {
                // For a Sinusoid stimulus the other bandwidth's spectrum is reused unchanged
                // instead of converted.
                return _thirdOctaveBandwidthOutputSpectrum
                       ?? (_thirdOctaveBandwidthOutputSpectrum =
                           InputStimulusType == InputStimulusType.Sinusoid
                               ? _hundredHzBandwidthOutputSpectrum
                               : CalculateThirdOctaveBandwidthFromHundredHzBandwidth());
            }

            // Same caching in the other direction; any bandwidth argument other than ThirdOctave
            // lands here.
            return _hundredHzBandwidthOutputSpectrum
                   ?? (_hundredHzBandwidthOutputSpectrum =
                       InputStimulusType == InputStimulusType.Sinusoid
                           ? _thirdOctaveBandwidthOutputSpectrum
                           : CalculateHundredHzBandwidthFromThirdOctaveBandwidth());
        }

        private Spectrum CalculateThirdOctaveBandwidthFromHundredHzBandwidth()
        {
            // The shared conversion spectrum, defined on Broadband100, is interpolated onto the
            // source spectrum's own definition so that the subtraction below pairs values at the
            // same frequencies.
            Spectrum thirdOctaveBandwidth =
                ThirdOctaveToHundredHzBandwidthConversion.Value.AdaptWithInterpolation(
                    _hundredHzBandwidthOutputSpectrum.Definition);
            // Subtracting here and adding in the opposite conversion make the two directions
            // inverse. With a conversion value of -4 at some frequency, a 100 Hz level of 50
            // becomes 54 in third octaves, and 54 converts back to 50.
            return _hundredHzBandwidthOutputSpectrum - thirdOctaveBandwidth;
        }

        private Spectrum CalculateHundredHzBandwidthFromThirdOctaveBandwidth()
        {
            Spectrum thirdOctaveBandwidth =
                ThirdOctaveToHundredHzBandwidthConversion.Value.AdaptWithInterpolation(
                    _thirdOctaveBandwidthOutputSpectrum.Definition);
            return _thirdOctaveBandwidthOutputSpectrum + thirdOctaveBandwidth;
        }

        private static Spectrum CreateThirdOctaveToHundredHzBandwidthConversion()
        {
            // A fixed per-frequency table on the Broadband100 definition, used only through
            // interpolation in the two conversion methods.
            return new Spectrum(new[]
                {
                    6.368, 3.368, 1.499, 0.368, -0.632, -1.401, -2.044, -2.632, -3.132, -3.632, -4.032, -4.432, -4.775,
                    -5.06, -5.346, -5.632, -5.882, -6.132, -6.382, -6.632, -6.832, -7.032, -7.232, -7.432, -7.632, -7.786,
                    -7.939, -8.093, -8.247, -8.401, -8.555, -8.691, -8.808, -8.926, -9.044, -9.161, -9.279, -9.34, -9.514,
                    -9.632, -9.732, -9.832, -9.932, -10.032, -10.132, -10.232, -10.332, -10.432, -10.532, -10.632,
                    -10.709, -10.786, -10.862, -10.939, -11.016, -11.093, -11.17, -11.247, -11.324, -11.401, -11.478,
                    -11.555, -11.632, -11.691, -11.749, -11.808, -11.867, -11.926, -11.985, -12.044, -12.102, -12.161,
                    -12.22, -12.279, -12.338, -12.396, -12.455, -12.514, -12.573, -12.632, -12.68944988, -12.7426395,
                    -12.79518439, -12.84709998, -12.89840117, -12.94910233, -12.99921734, -13.0487596, -13.09774204,
                    -13.14617718, -13.19407711, -13.24145354, -13.28831778, -13.33468079, -13.38055318, -13.42594521,
                    -13.47086686, -13.51532776, -13.55933728, -13.60290448
                },
                SpectrumDefinition.Broadband100);
        }

        /// <summary>
        /// The spectrum given at construction or as the override, picked by Bandwidth; a cached
        /// conversion is never returned here.
        /// </summary>
        private Spectrum SourceOutputSpectrum =>
            Bandwidth == Bandwidth.HundredHz ? _hundredHzBandwidthOutputSpectrum : _thirdOctaveBandwidthOutputSpectrum;

        /// <summary>
        /// InputStimulusVocalEffort is not compared. Only the spectrum of the stored bandwidth is
        /// compared, so cached derived spectra do not affect equality. A null
        /// other throws.
        /// </summary>
        public bool Equals(FittingSpectrum other)
        {
            // Two instances holding the same spectrum under different bandwidths are unequal,
            // because each compares the spectrum of its own stored bandwidth.
            return Equals(SourceOutputSpectrum, other.SourceOutputSpectrum)
                   && Bandwidth == other.Bandwidth
                   && CouplerMode == other.CouplerMode
                   && LevelUnit == other.LevelUnit
                   && InputLevel == other.InputLevel
                   && Equals(InputSpectrum, other.InputSpectrum)
                   && InputStimulusType == other.InputStimulusType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }

            if (ReferenceEquals(this, obj)) { return true; }

            // An exact type match is required, so an instance of a derived type never equals a
            // base instance, even with the same data.
            if (obj.GetType() != GetType()) { return false; }

            return Equals((FittingSpectrum)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same members as Equals(FittingSpectrum), so equal instances hash alike;
                // vocal effort is left out of both.
                int hashCode = SourceOutputSpectrum != null
                                   ? SourceOutputSpectrum.GetHashCode()
                                   : 0;
                // The unchecked block lets the multiplications by 397 wrap on overflow instead of
                // throwing in a checked context.
                hashCode = (hashCode * 397) ^ (int)Bandwidth;
                hashCode = (hashCode * 397) ^ (int)CouplerMode;
                hashCode = (hashCode * 397) ^ (int)LevelUnit;
                hashCode = (hashCode * 397) ^ InputLevel;
                hashCode = (hashCode * 397) ^ (InputSpectrum?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (int)InputStimulusType;
                return hashCode;
            }
        }
    }
}
