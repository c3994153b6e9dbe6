// Stand-in for the managed face of the native DSL v5 prescription library (DSLioWrapper.dll over Dslmio.dll and its
// data, outside code that can't be had and that no served package replaces). It lets the target-generation code run:
// the settings that only pass through (LTASS choice, speech LTASS, compression threshold) are held, and so are the
// inputs of the two initializations the fitting screen's first show reaches (thresholds and UCLs, maximum output).
// Those two answer by the plainest rule, not the licensed prescription, and in the shape their callers check: a
// spectrum on the frequencies of the thresholds handed in, ascending as given.
// - GetSplThresholds: each hearing-level threshold through 089's AudiometerHearingLossToSoundPressureLevelConverter
//   (insert earphones, the real-ear SPL); for the 2cc coupler the held real-ear-to-coupler difference is subtracted
//   (the hearing aid's, else the insert one), interpolated onto the thresholds' frequencies.
// - GetUncomfortableLevelThresholds: the measured UCLs (given or held) where there are any; else, from the held air
//   conduction thresholds, 100 dB HL or 10 dB above the threshold where that is higher; then to SPL as above.
// No thresholds give no answer (null), the library's "all invalid". Every other call that would compute a
// prescription (targets, compression thresholds, level checks, initializing for targets) throws
// NotSupportedException saying the DSL library is not available.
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

        private const string NotAvailable = "The native DSL v5 library (DSLioWrapper.dll, Dslmio.dll) is not available here: no DSL prescription can be computed.";

        public bool UseUserDefinedLtass { get; private set; }

        public Spectrum SpeechInputLtass { get; private set; }

        public Spectrum CompressionThreshold { get; private set; }

        /// <summary>The real-ear-to-coupler difference that takes a real-ear level to the 2cc coupler, as last initialized.</summary>
        private Spectrum _realEarToCouplerDifference;

        private Spectrum _airConductionThresholds;

        private Spectrum _uncomfortableLevelThresholds;

        public void InitializeForTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerInsert, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            throw new NotSupportedException(NotAvailable);
        }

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

        public Spectrum CalculateTarget(int inputLevel) => throw new NotSupportedException(NotAvailable);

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

        public Spectrum GetRawCompressionThresholds() => throw new NotSupportedException(NotAvailable);

        public bool IsValidLevel(double level) => throw new NotSupportedException(NotAvailable);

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
