using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    /// <summary>
    /// Provides sample point services for products that use MECO feature architecture
    /// </summary>
    public abstract class MecoSoundpointService : IMecoSoundpointService
    {
        /// <summary>
        /// Preset index and response points are overwritten by each StartSoundpointSession call, so
        /// only the latest session's values are used by EndSoundpointScope.
        /// </summary>
        private int _presetIndex;
        private IEnumerable<IResponsePoint> _responsePoints;

        private readonly ISoundpointRamEepromParameterTransformer _parameterTransformer;
        private readonly IResponsePointEvaluatorParameterProvider _evaluatorParameterProvider;
        private readonly IInterpolationStrategy _interpolationStrategy;

        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterAccess _digitalParameterAccess;
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsDependency]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        [NeedsDependency(Required = false)]
        private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;
        [NeedsDependency]
        private readonly IPatientData _patientData;
        [NeedsDependency]
        private readonly ITargetPreferences _targetPreferences;
        [NeedsDependency]
        private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;
        [NeedsDependency(Required = false)]
        private readonly ILegacyRefreshMemoryCommand _legacyRefreshMemoryCommand;
        private readonly ICategorizedLogger _logger;

        [SubMembersNeedDependencies]
        private readonly ISoundpointFirmwareFeatureParameterProvider _firmwareFeatureParameterProvider;

        /// <summary>
        /// Clone created per session; evaluation writes into this copy first, and the real
        /// orchestrator only changes on pin, save or restore.
        /// </summary>
        private IVirtualHearingAid _virtualHearingAidCopy;

        private readonly Func<IReadOnlyList<ResponsePoint>> _responsePointOffsetsFunc;
        private IReadOnlyList<ResponsePoint> _responsePointOffsets;

        /// <summary>
        /// Constructor for the <see cref="MecoSoundpointService"/>
        /// </summary>
        protected MecoSoundpointService(ISoundpointFirmwareFeatureParameterProvider firmwareFeatureParameterProvider,
            ISoundpointRamEepromParameterTransformer parameterTransformer,
            IResponsePointEvaluatorParameterProvider evaluatorParameterProvider,
            Func<IReadOnlyList<ResponsePoint>> responsePointOffsetsFunc,
            IInterpolationStrategy interpolationStrategy,
            Logger logger = null)
        {
            // All constructor arguments except the logger are mandatory and throw on null; the
            // logger falls back to the common logger.
            _firmwareFeatureParameterProvider =
                firmwareFeatureParameterProvider.ThrowIfNull(nameof(firmwareFeatureParameterProvider));
            _responsePointOffsetsFunc = responsePointOffsetsFunc.ThrowIfNull(nameof(responsePointOffsetsFunc));
            _parameterTransformer =
                parameterTransformer.ThrowIfNull(nameof(parameterTransformer));
            _evaluatorParameterProvider =
                evaluatorParameterProvider.ThrowIfNull(nameof(evaluatorParameterProvider));
            _interpolationStrategy = interpolationStrategy.ThrowIfNull(nameof(interpolationStrategy));
            _logger = (logger ?? Logger.Common()).BindCategory(this);
        }

        /// <inheritdoc />
        public abstract IEnumerable<IResponsePoint> GetResponsePoints(int presetIndex);

        /// <inheritdoc />
        public abstract IEnumerable<IResponsePoint> GetResponsePoints(
            DigitalInstrumentValues presetGainValues,
            int presetIndex);

        /// <inheritdoc />
        public ISoundpointSession StartSoundpointSession(int presetIndex,
            IEnumerable<IResponsePoint> responsePoints,
            IVirtualHearingAidFactory virtualHearingAidFactory = null)
        {
            // These fields must be set before InitializeActiveMemoryFirmwareFeatures, which reads
            // _presetIndex for the initial parameters.
            _presetIndex = presetIndex;
            _responsePoints = responsePoints;

            // Initial feature parameters are written to the device before the clone is built and
            // before the session snapshots the preset, so both see the initialized state.
            InitializeActiveMemoryFirmwareFeatures();

            _virtualHearingAidCopy = CreateVirtualHearingAidCopy(virtualHearingAidFactory);
            
            return new MecoSoundpointSession(EndSoundpointScope,
                _presetIndex,
                _responsePoints,
                _serializationOrchestrator,
                _digitalParameterAccess,
                _virtualHearingAidCopy,
                _parameterTransformer,
                _evaluatorParameterProvider,
                _interpolationStrategy,
                _electroAcousticModel,
                _logger);
        }

        /// <summary>
        /// Without a supplied factory a MecoVirtualHearingAidFactory is built from the creation
        /// data; the clone uses the live digital access if present, otherwise the creation data's
        /// quantization access.
        /// </summary>
        private IVirtualHearingAid CreateVirtualHearingAidCopy(IVirtualHearingAidFactory virtualHearingAidFactory = null)
        {
            if (virtualHearingAidFactory == null)
            {
                virtualHearingAidFactory =
                    new MecoVirtualHearingAidFactory(_virtualHearingAidCreationData);
            }

            var hearingAidConfigurationKey =
                _hearingAidConfiguration.ToHearingAidConfigurationKey();

            var firmwareConfigurationVersion = _firmwareConfigurationVersion;
            var logicalParameterInterfaceVersion = _logicalParameterInterfaceVersion;
            var patientData = _patientData;
            var targetPreferences = _targetPreferences;
            var modeledValueMapper = _serializationOrchestrator;

            return virtualHearingAidFactory.CreateVirtualHearingAidClone(hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                patientData,
                targetPreferences,
                modeledValueMapper,
                (IParameterPropertyAndQuantizationAccess)_digitalParameterAccess ?? _virtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                GetType().Name);
        }

        /// <summary>
        /// Gets the parameter values from the input instrument values
        /// </summary>
        /// <typeparam name="T"> The value type expected for the parameter values </typeparam>
        /// <param name="parameterName">Target parameter name</param>
        /// <param name="presetIndex">Target Preset Index</param>
        /// <param name="digitalInstrumentValues">Instrument Values containing desired parameters</param>
        protected static IList<T> GetMultiElementParameterValue<T>(string parameterName,
            int presetIndex,
            DigitalInstrumentValues digitalInstrumentValues)
        {
            // The identifier is preset-scoped, so a value stored without a preset index is not
            // found here and throws.
            var targetParameterId = new ParameterIdentifier(parameterName, presetIndex);

            if (!digitalInstrumentValues.Contains(targetParameterId))
            {
                throw new InvalidOperationException(
                    "The input Instrument values do not contain a required parameter: " + targetParameterId);
            }

            var targetValue = digitalInstrumentValues[targetParameterId];

            // The cast throws InvalidCastException if the stored value is not an IList of T.
            return (IList<T>) targetValue;
        }

        /// <summary>
        /// Gets the serialization orchestrator used for this service.
        /// </summary>
        protected ISerializationOrchestrator SerializationOrchestrator => _serializationOrchestrator;

        /// <summary>
        /// Gets the response point offsets.
        /// </summary>
        /// <returns>A list of <see cref="ResponsePoint"/>.</returns>
        protected IReadOnlyList<ResponsePoint> ResponsePointOffsets
        {
            get
            {
                // Using lazy function avoids referencing this immediately while it is being constructed,
                // but still only refreshes the value only once.
                if (_responsePointOffsets == null)
                {
                    // A null result is not cached, so the function is called again on the next
                    // read.
                    _responsePointOffsets = _responsePointOffsetsFunc();
                }

                return _responsePointOffsets;
            }
        }

        /// <summary>
        /// Runs once from the session's Dispose, receiving the session's skip flag; if no refresh
        /// command was injected it does nothing.
        /// </summary>
        private void EndSoundpointScope(bool skipReloadOfMemory)
        {
            // Soundpoint evaluation commonly involves performing writes while another process is concurrently reading.
            // In a rare scenario, when the system is under high stress, the evaluator remains adjusted to its last point
            // value but never receives the command to return to its original parameter values. This can be remedied by
            // reloading the memory registers, which forces the Hit to use memory-loaded initial evaluator values instead
            // of the internally assigned defaults. 
            if (!skipReloadOfMemory)
            {
                var legacyRefreshMemoryCommand = _legacyRefreshMemoryCommand;

                if (legacyRefreshMemoryCommand == null)
                {
                    return;
                }
                
                // Blocks until the refresh for the session's preset finishes, so Dispose does not
                // return before memory is reloaded.
                legacyRefreshMemoryCommand.RefreshMemoryAsync(_presetIndex).AwaitSynchronously();
            }
        }

        /// <summary>
        /// Verifies that the Firmware Features that need to be initialized on active memory are initialized.
        /// </summary>
        private void InitializeActiveMemoryFirmwareFeatures()
        {
            // An empty result skips every write and the memory refresh below.
            var initialParameterValue = _firmwareFeatureParameterProvider.GetInitialParameters(_presetIndex);

            // Ensure that we have a digital parameter access and at least one valid initial parameter value
            // before attempting to write the parameters.
            if (_digitalParameterAccess == null || !initialParameterValue.Any())
            {
                return;
            }

            // Writes are mirrored to the device and committed immediately so the active memory
            // holds the values before evaluation starts.
            _digitalParameterAccess.WriteValues(initialParameterValue,
                MirroredParameterOption.MirroredToDevice,
                true);
            _digitalParameterAccess.CommitWrites(true);

            var legacyRefreshMemoryCommand = _legacyRefreshMemoryCommand;

            if (legacyRefreshMemoryCommand == null)
            {
                return;
            }

            // Refreshes the current memory rather than the preset index, unlike
            // EndSoundpointScope.
            legacyRefreshMemoryCommand.RefreshCurrentMemoryAsync().AwaitSynchronously();
        }
    }
}
