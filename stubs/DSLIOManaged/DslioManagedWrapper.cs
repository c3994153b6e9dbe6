// Stand-in for the managed face of the native DSL v5 prescription library (DSLioWrapper.dll over Dslmio.dll and its
// data, outside code that can't be had and that no served package replaces). It lets the target-generation code run:
// the settings that only pass through (LTASS choice, speech LTASS, compression threshold) are held, and every call
// that would compute a prescription (initializing for targets, thresholds or UCLs, targets, thresholds, UCLs,
// compression thresholds, level checks) throws NotSupportedException saying the DSL library is not available.
// TransducerType holds the members its callers name; no file gives their values, so their order is a guess.
using System;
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

        public void InitializeForTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerInsert, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void InitializeForMaximumOutputTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void InitializeForThresholdsAndUcls(IPatientData patientData, Style style, BteConnector bteConnector, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum insertRealEarCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void SetLtassToUserDefined(bool useUserDefinedLtass) => UseUserDefinedLtass = useUserDefinedLtass;

        public void SetSpeechInputLtass(Spectrum ltassSpectrum) => SpeechInputLtass = ltassSpectrum;

        public void SetCompressionThreshold(Spectrum compressionThreshold) => CompressionThreshold = compressionThreshold;

        public Spectrum CalculateTarget(int inputLevel) => throw new NotSupportedException(NotAvailable);

        public Spectrum GetUncomfortableLevelThresholds(CouplerMode couplerMode, Spectrum measuredUncomfortableLevelThresholds) => throw new NotSupportedException(NotAvailable);

        public Spectrum GetSplThresholds(CouplerMode couplerMode, Spectrum inputAudiogramSpectrum, Style style) => throw new NotSupportedException(NotAvailable);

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
