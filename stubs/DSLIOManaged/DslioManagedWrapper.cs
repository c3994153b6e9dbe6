// Stand-in for the managed face of the native DSL v5 prescription library (DSLioWrapper.dll over Dslmio.dll and its
// data, outside code that can't be had and that no served package replaces). It lets the target-generation code run:
// the settings that only pass through (LTASS choice, speech LTASS, compression threshold) are held, and so are the
// inputs of the three initializations the fitting screen's first show and first fit reach (thresholds and UCLs, maximum
// output, targets). They answer by the plainest rule, not the licensed prescription, in the shape their callers check:
// - GetSplThresholds: each hearing-level threshold through 089's AudiometerHearingLossToSoundPressureLevelConverter
//   (insert earphones, the real-ear SPL); for the 2cc coupler the held real-ear-to-coupler difference is subtracted
//   (the hearing aid's, else the insert one), interpolated onto the thresholds' frequencies.
// - GetUncomfortableLevelThresholds: the measured UCLs (given or held) where there are any; else, from the held air
//   conduction thresholds, 100 dB HL or 10 dB above the threshold where that is higher; then to SPL as above.
//   Both on the frequencies of the thresholds handed in, ascending as given; no thresholds give null ("all invalid").
// - CalculateTarget: the real-ear speech target in dB SPL, the speech LTASS last set (the callers hand the input level's)
//   plus half the held air conduction hearing loss (the half-gain rule) interpolated onto the LTASS's bands.
// - IsValidLevel: a finite level.
// - GetRawCompressionThresholds: 1 on the bands of the compression threshold last set. Its caller (132's
//   NativeDslv5FittingFormula, above 80 dB) divides each dB of input by it, as a compression ratio; the half-gain rule is
//   linear, so one dB out per dB in.
// TransducerType holds the members its callers name; no file gives their values, so their order is a guess.
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged
{
    public class DslioManagedWrapper : IDslioManagedWrapper
    {
        /// <summary>
        /// Transducer the DSL v5 audiometry was measured with (stored as an int user preference).
        /// </summary>
        public enum TransducerType
        {
            Headphone,
            Insert,
            Invalid,
            WindowsSoundOut,
            AudioMasterHouseEarphone,
            AudioMasterHouseReceiver,
            AudioMasterHouseInserts,
            ForceFieldStereoSpeakers,
            NotDefined,
            HEADPHONE_LEFT,
            HEADPHONE_RIGHT,
            DUMMY_HEADPHONE_LEFT,
            DUMMY_HEADPHONE_RIGHT
        }

        public bool UseUserDefinedLtass { get; private set; }

        public Spectrum SpeechInputLtass { get; private set; }

        public Spectrum CompressionThreshold { get; private set; }

        /// <summary>The real-ear-to-coupler difference that takes a real-ear level to the 2cc coupler, as last initialized.</summary>
        private Spectrum _realEarToCouplerDifference;

        private Spectrum _airConductionThresholds;

        private Spectrum _uncomfortableLevelThresholds;

        public void InitializeForTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerInsert, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds) =>
            InitializeForMaximumOutputTargetGeneration(patientData, style, fittingFormulaOptions, realEarToCouplerInsert, airConductionThresholds, boneConductionThresholds, uncomfortableLevelThresholds);

        public void InitializeForMaximumOutputTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            _realEarToCouplerDifference = realEarToCouplerDifference;
            _airConductionThresholds = airConductionThresholds;
            _uncomfortableLevelThresholds = uncomfortableLevelThresholds;
        }

        public void InitializeForThresholdsAndUcls(IPatientData patientData, Style style, BteConnector bteConnector, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum insertRealEarCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            _realEarToCouplerDifference = realEarToCouplerDifference ?? insertRealEarCouplerDifference;
            _airConductionThresholds = airConductionThresholds;
            _uncomfortableLevelThresholds = uncomfortableLevelThresholds;
        }

        public void SetLtassToUserDefined(bool useUserDefinedLtass) => UseUserDefinedLtass = useUserDefinedLtass;

        public void SetSpeechInputLtass(Spectrum ltassSpectrum) => SpeechInputLtass = ltassSpectrum;

        public void SetCompressionThreshold(Spectrum compressionThreshold) => CompressionThreshold = compressionThreshold;

        public Spectrum CalculateTarget(int inputLevel) => SpeechInputLtass + _airConductionThresholds.AdaptWithInterpolation(SpeechInputLtass.Definition) * 0.5;

        public Spectrum GetUncomfortableLevelThresholds(CouplerMode couplerMode, Spectrum measuredUncomfortableLevelThresholds) =>
            ToSoundPressureLevel(couplerMode, measuredUncomfortableLevelThresholds ?? _uncomfortableLevelThresholds ??
                (_airConductionThresholds == null ? null : new Spectrum(_airConductionThresholds.Levels.Select(level => Math.Max(100, level + 10)), _airConductionThresholds.Definition)));

        public Spectrum GetSplThresholds(CouplerMode couplerMode, Spectrum inputAudiogramSpectrum, Style style) => ToSoundPressureLevel(couplerMode, inputAudiogramSpectrum);

        /// <summary>Hearing levels to real-ear SPL for insert earphones, less the held RECD in the 2cc coupler.</summary>
        private Spectrum ToSoundPressureLevel(CouplerMode couplerMode, Spectrum hearingLevels)
        {
            if (hearingLevels == null || hearingLevels.Count == 0)
            {
                return null;
            }

            var realEar = new Spectrum(hearingLevels.Tones.Select(tone =>
                AudiometerHearingLossToSoundPressureLevelConverter.FromHearingLossToSoundPressureLevelForInsertEarphones(tone.Frequency, tone.Level)), hearingLevels.Definition);
            return couplerMode == CouplerMode.TwoCc ? realEar - _realEarToCouplerDifference.AdaptWithInterpolation(hearingLevels.Definition) : realEar;
        }

        public Spectrum GetRawCompressionThresholds() => new Spectrum(1, CompressionThreshold.Definition);

        public bool IsValidLevel(double level) => double.IsFinite(level);

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Hands each caller its own wrapper. With <c>invokeViaProxy</c> the library would be reached through the .NET proxy
    /// process; that process holds no DSL library either, so both ways give the same stand-in.
    /// </summary>
    public class DslioManagedWrapperProvider : IDslioManagedWrapperProvider
    {
        private readonly ICategorizedLogger _logger;
        private readonly bool _invokeViaProxy;

        public DslioManagedWrapperProvider(Logger logger, bool invokeViaProxy)
        {
            _logger = logger.BindCategory(GetType());
            _invokeViaProxy = invokeViaProxy;
        }

        public IDslioManagedWrapper LockDslioManagedWrapper()
        {
            _logger.Debug("DSL library wrapper handed out (stand-in" + (_invokeViaProxy ? ", via proxy)" : ")"));
            return new DslioManagedWrapper();
        }
    }
}
