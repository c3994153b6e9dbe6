/*
 * Base for soundpoint sessions: on construction it snapshots the preset from the main
 * serialization orchestrator, and derived classes evaluate points against a virtual hearing aid
 * copy. Pinning or saving copies the copy's serialized preset into the main orchestrator.
 * Discarding a session after a pin restores the snapshot. Disposal runs the owner's callback once,
 * passing it the reload-skip flag that CloseSession set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    /// <summary>
    /// Base class for Soundpoint session interface
    /// </summary>
    internal abstract class SoundpointSession : ISoundpointSession
    {
        protected readonly int PresetIndex;
        protected readonly IEnumerable<IResponsePoint> ResponsePoints;
        protected readonly IDigitalParameterAccess DigitalParameterAccess;

        protected readonly ICategorizedLogger Logger;
        protected readonly IElectroAcousticModel ElectroAcousticModel;
        protected readonly IVirtualHearingAid VirtualHearingAidCopy;
        protected readonly ISoundpointRamEepromParameterTransformer ParameterTransformer;
        protected readonly IInterpolationStrategy InterpolationStrategy;

        /// <summary>
        /// Taken before any evaluation, so it holds the preset as it was when the session opened.
        /// </summary>
        private readonly ReadOnlyModeledInstrumentValues _initialSessionInstrumentValues;
        /// <summary>
        /// Set only by a pin or a save; it decides whether CloseSession(false) has anything to roll
        /// back.
        /// </summary>
        private bool _parameterValuesHaveBeenChangedFromInitialValues;
        private bool _isDisposed;
        private bool _isDisposing;
        private readonly Action<bool> _disposeAction;
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        /// <summary>
        /// Stays false except during a CloseSession call, so a plain Dispose() passes false to the
        /// callback and asks for a memory reload.
        /// </summary>
        private bool _skipAnyReloadOfMemory;

        /// <summary>
        /// Constructor for <see cref="SoundpointSession"/>, intended to be called from a derived instance.
        /// </summary>
        protected SoundpointSession(Action<bool> disposeAction,
            int presetIndex,
            IEnumerable<IResponsePoint> responsePoints,
            ISerializationOrchestrator serializationOrchestrator,
            IDigitalParameterAccess digitalParameterAccess,
            IVirtualHearingAid virtualHearingAidCopy,
            ISoundpointRamEepromParameterTransformer parameterTransformer,
            IInterpolationStrategy interpolationStrategy,
            IElectroAcousticModel electroAcousticModel,
            ICategorizedLogger logger)
        {
            // An empty sequence fails here, so derived EvaluateResponsePoint always has at least
            // one point to weigh.
            if (responsePoints == null || !responsePoints.Any())
            {
                throw new ArgumentException(
                    "At least one response point required for soundpoint", nameof(responsePoints));
            }

            ResponsePoints = responsePoints.AsArray();
            _disposeAction = disposeAction;
            PresetIndex = presetIndex;
            _serializationOrchestrator = serializationOrchestrator;
            InterpolationStrategy = interpolationStrategy;
            DigitalParameterAccess = digitalParameterAccess;
            VirtualHearingAidCopy = virtualHearingAidCopy;
            ParameterTransformer = parameterTransformer;
            ElectroAcousticModel = electroAcousticModel;
            Logger = logger;

            // Read from the main orchestrator, not from VirtualHearingAidCopy, which is the only
            // one evaluation writes into.
            _initialSessionInstrumentValues = serializationOrchestrator.SerializePreset(presetIndex);
            _parameterValuesHaveBeenChangedFromInitialValues = false;
        }

        /// <inheritdoc />
        public abstract void EvaluateResponsePoint(double x, double y);

        /// <inheritdoc />
        public void PinResponsePoint()
        {
            // Pinning also marks the session as changed, so a later CloseSession(false) restores
            // the opening snapshot instead of keeping the pinned values.
            UpdateEepromToSoundpointParameterValues();
        }

        /// <inheritdoc />
        public void CloseSession(bool saveToFeature, bool skipAnyReloadOfMemory = false)
        {
            // Three outcomes: a save pushes the copy's values; a discard after a pin restores the
            // snapshot; a discard with no pin leaves the main orchestrator untouched.
            if (saveToFeature)
            {
                UpdateEepromToSoundpointParameterValues();
            }
            else if (_parameterValuesHaveBeenChangedFromInitialValues)
            {
                _serializationOrchestrator.Deserialize(_initialSessionInstrumentValues.ToModeledValues(ElectroAcousticModel));
                _parameterValuesHaveBeenChangedFromInitialValues = false;
            }

            // Make these changes exception-safe
            var oldSkipFlag = _skipAnyReloadOfMemory;
            // The caller's skip flag is applied only for this Dispose call so the callback can
            // read it, and the finally restores the previous value even if Dispose throws.
            try
            {
                _skipAnyReloadOfMemory = skipAnyReloadOfMemory;
                Dispose();
            }
            finally
            {
                _skipAnyReloadOfMemory = oldSkipFlag;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Guards against a second call and against a re-entrant call from inside the callback,
            // so the callback runs at most once.
            if (_isDisposed || _isDisposing)
            {
                return;
            }

            _isDisposing = true;
            _disposeAction?.Invoke(_skipAnyReloadOfMemory);
            _isDisposed = true;
            _isDisposing = false;
        }

        private void UpdateEepromToSoundpointParameterValues()
        {
            // Set before the copy is serialized, so even a failed update counts as a change on
            // close.
            _parameterValuesHaveBeenChangedFromInitialValues = true;

            var finalInstrumentValues = VirtualHearingAidCopy.SerializationOrchestrator.SerializePreset(PresetIndex);

            // Serialized values are converted through the electro-acoustic model before
            // deserializing, as the orchestrator takes modeled values.
            _serializationOrchestrator.Deserialize(finalInstrumentValues.ToModeledValues(ElectroAcousticModel));
        }
    }
}
