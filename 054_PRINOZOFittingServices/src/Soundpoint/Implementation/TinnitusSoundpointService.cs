/*
 * Starts tinnitus soundpoint sessions, leaving the choice of response points to derived classes.
 * Each start records the preset and points, builds a fresh virtual hearing aid clone from the
 * injected configuration, and hands a TinnitusSoundpointSession these collaborators. The session
 * calls EndSoundpointScope when disposed, which reloads the preset's memory on the device unless
 * told to skip. Unlike MecoSoundpointService, it writes no initial firmware feature parameters
 * before cloning.
 */
using System.Collections.Generic;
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
    public abstract class TinnitusSoundpointService : ITinnitusSoundpointService
    {
        /// <summary>
        /// Overwritten by every start; EndSoundpointScope reads it at close time, so the reload
        /// targets the preset of the most recent StartSoundpointSession.
        /// </summary>
        private int _presetIndex;
        private IEnumerable<IResponsePoint> _responsePoints;
        /// <summary>
        /// Replaced on every start; the session writes evaluated points into this clone.
        /// </summary>
        private IVirtualHearingAid _virtualHearingAidCopy;
        private readonly ICategorizedLogger _logger;
        private readonly ISoundpointRamEepromParameterTransformer _parameterTransformer;
        private readonly IInterpolationStrategy _interpolationStrategy;

        /// <summary>
        /// The constructor never assigns the NeedsDependency fields; the attribute marks them for
        /// the component framework to fill.
        /// </summary>
        [NeedsDependency] private readonly ISerializationOrchestrator _serializationOrchestrator;
        /// <summary>
        /// May be null: the session then skips device writes, and the clone uses the creation
        /// data's quantization access.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IDigitalParameterAccess _digitalParameterAccess;
        [NeedsDependency] private readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsDependency] private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        /// <summary>
        /// Optional, and passed to the clone factory as is, null included.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;
        [NeedsDependency] private readonly IPatientData _patientData;
        [NeedsDependency] private readonly ITargetPreferences _targetPreferences;
        [NeedsDependency] private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;
        [NeedsDependency] private readonly IElectroAcousticModel _electroAcousticModel;
        /// <summary>
        /// When absent, ending a session performs no memory reload.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly ILegacyRefreshMemoryCommand _legacyRefreshMemoryCommand;

        /// <summary>
        /// Constructor for the <see cref="TinnitusSoundpointService"/>
        /// </summary>
        protected TinnitusSoundpointService(
            ISoundpointRamEepromParameterTransformer parameterTransformer,
            IEnumerable<ResponsePoint> responsePointOffsets,
            IInterpolationStrategy interpolationStrategy,
            Logger logger = null)
        {
            _interpolationStrategy = interpolationStrategy.ThrowIfNull(nameof(interpolationStrategy));
            // Materialized once here, unlike MecoSoundpointService, which fills its offsets lazily
            // through a function.
            ResponsePointOffsets = responsePointOffsets.ThrowIfNull(nameof(responsePointOffsets)).AsReadOnlyList();
            _parameterTransformer =
                parameterTransformer.ThrowIfNull(nameof(parameterTransformer));
            // Falls back to the common logger when none is given, bound to this instance's
            // category.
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
            // Stored before the clone is built so that EndSoundpointScope later refreshes this
            // preset.
            _presetIndex = presetIndex;
            _responsePoints = responsePoints;

            _virtualHearingAidCopy = CreateVirtualHearingAidCopy(virtualHearingAidFactory);

            // EndSoundpointScope is the session's dispose callback and receives the session's
            // skip-reload flag.
            return new TinnitusSoundpointSession(EndSoundpointScope,
                _presetIndex,
                _responsePoints,
                _serializationOrchestrator,
                _digitalParameterAccess,
                _virtualHearingAidCopy,
                _parameterTransformer,
                _interpolationStrategy,
                _electroAcousticModel,
                _logger);
        }

        private IVirtualHearingAid CreateVirtualHearingAidCopy(IVirtualHearingAidFactory virtualHearingAidFactory = null)
        {
            // Without a caller factory, a MecoVirtualHearingAidFactory over the injected creation
            // data builds the clone.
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

            // The explicit cast throws when a non-null parameter access lacks
            // IParameterPropertyAndQuantizationAccess; a null one stays null and falls back to the
            // creation data's access. GetType().Name passes the runtime derived class name, not
            // this base class's name.
            return virtualHearingAidFactory.CreateVirtualHearingAidClone(
                hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                patientData,
                targetPreferences,
                modeledValueMapper,
                (IParameterPropertyAndQuantizationAccess)_digitalParameterAccess ?? _virtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                GetType().Name);
        }

        /// <summary>
        /// Gets the serialization orchestrator used for this service.
        /// </summary>
        protected ISerializationOrchestrator SerializationOrchestrator => _serializationOrchestrator;

        /// <summary>
        /// Gets the response point offsets.
        /// </summary>
        /// <returns>A list of <see cref="ResponsePoint"/>.</returns>
        protected IReadOnlyList<ResponsePoint> ResponsePointOffsets { get; }

        private void EndSoundpointScope(bool skipReloadOfMemory)
        {
            // A session closed with skipAnyReloadOfMemory true lands here and leaves device memory
            // as the last evaluation wrote it.
            if (skipReloadOfMemory)
            {
                 return;
            }

            var legacyRefreshMemoryCommand = _legacyRefreshMemoryCommand;

            if (legacyRefreshMemoryCommand == null)
            {
                return;
            }

            // Blocks the calling thread until the asynchronous refresh of the stored preset
            // completes.
            legacyRefreshMemoryCommand.RefreshMemoryAsync(_presetIndex).AwaitSynchronously();
        }
    }
}
