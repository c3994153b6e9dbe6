/*
 * Copies and moves presets of a virtual hearing aid. A preset can be copied within the device,
 * moved within it (which shifts every preset in between by one slot), or copied from another
 * device at the same index. Each public operation opens event-suppression, serialization and
 * listener transactions first, then runs the environment, phone-streaming and linking rules, which
 * throw before anything changes. It then serializes the affected source presets, rewrites their
 * parameter keys to the destination index and deserializes them together with indicator, AEC and
 * directionality data. For binaural moves, two shared fields decide which side runs first:
 * _binauralSynchronizationKey and _cachedMovementData, which holds the snapshot the other side
 * takes of this side's presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Resources;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Binaural.Framework;
using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    /// <summary>
    /// Besides the public copy and move operations, the class serves as the other side's
    /// synchronizer (snapshotting its own presets on request) and as a matrix-change listener that
    /// swaps the configuration used by later checks.
    /// </summary>
    public class PresetMovementService : IPresetMovementService, IVirtualFittingService, IPresetMovementSideSynchronizer,
        IMatrixChangeListener
    {
        /// <summary>
        /// Opened as the outermost transaction of every public operation, so it is disposed last,
        /// after all preset values have been written.
        /// </summary>
        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;

        /// <summary>
        /// Only MobilePresets is read; when it is null, no source counts as a mobile preset.
        /// </summary>
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;

        [NeedsDependency]
        private readonly IAudioInputFeature _audioInputFeature;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        /// <summary>
        /// Passed to ToModeledValues so the stored instrument values can be turned back into
        /// modeled values before deserialization.
        /// </summary>
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IPresetLinkingFeature _presetLinkingFeature;

        [NeedsDependency]
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;

        /// <summary>
        /// Not readonly: AfterMatrixChanged replaces it, and the wireless, telecoil, GMR and
        /// compatibility checks read the current value each time.
        /// </summary>
        [NeedsDependency]
        private IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// This and the next three optional features may be null; every access to them goes through
        /// ?. and passes null on to PresetMovementData or its UpdateDestination methods.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorsFeature _indicatorsFeature;

        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;

        [NeedsDependency(Required = false)]
        private readonly ICrosFeature _crosFeature;

        [NeedsDependency(Required = false)]
        private readonly IDirectionalityFeature _directionalityFeature;

        /// <summary>
        /// Each listener opens one transaction per preset write through
        /// BeginPresetMovementTransaction.
        /// </summary>
        [NeedsDependency]
        private readonly IEnumerable<IPresetMovementListener> _presetMovementListeners;
        
        /// <summary>
        /// The four binaural dependencies belong to the opposite ear's device and are null-checked
        /// before use, except where noted in PerformMoveOperation.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IPresetLinkingFeature _otherSidePresetLinkingFeature;

        [NeedsBinauralDependency]
        private readonly IEnvironmentsFeature _otherSideEnvironmentsFeature;

        [NeedsBinauralDependency]
        private readonly IPresetMovementSideSynchronizer _otherSidePresetMovementSideSynchronizer;

        [NeedsBinauralDependency]
        private readonly IAdvancedEnvironmentClassificationFeature _otherSideAecFeature;

        /// <summary>
        /// Handed unchanged to every PresetMovementData this class builds.
        /// </summary>
        private readonly IEnumerable<ParameterIdentifier> _parametersToFilterOut;
        private readonly IPresetMovementParameterIdentifierConverter _presetMovementParameterIdentifierConverter;
        private readonly ICopyMobilePresetParametersConverter _copyMobilePresetParametersConverter;

        /// <summary>
        /// Snapshot of this side's affected presets, filled by CollectPresetMovementData when the
        /// other side starts a binaural move. PerformMoveOperation uses it once and clears it.
        /// </summary>
        private IDictionary<int, PresetMovementData> _cachedMovementData;
        /// <summary>
        /// Set to the sync key when this side finishes a binaural operation as the first side. The
        /// other side reads it through IPresetMovementSideSynchronizer to tell that it is the
        /// second side.
        /// </summary>
        private Guid? _binauralSynchronizationKey;

        /// <summary>
        /// Only the parameter-identifier converter is null-checked. A null copy-mobile converter
        /// simply skips the mobile-value conversion in CopyTo.
        /// </summary>
        public PresetMovementService(IEnumerable<ParameterIdentifier> parametersToFilterOut,
            IPresetMovementParameterIdentifierConverter presetMovementParameterIdentifierConverter,
            ICopyMobilePresetParametersConverter copyMobilePresetParametersConverter)
        {
            _parametersToFilterOut = parametersToFilterOut;
            _presetMovementParameterIdentifierConverter = presetMovementParameterIdentifierConverter.ThrowIfNull(nameof(presetMovementParameterIdentifierConverter));
            _copyMobilePresetParametersConverter = copyMobilePresetParametersConverter;
        }

        /// <summary>
        /// Copies fromPreset over toPreset on this device. binauralSyncKey is the same value for
        /// both ears of one binaural operation and null for a single-side copy.
        /// </summary>
        public void CopyTo(int fromPreset, int toPreset, Guid? binauralSyncKey = null)
        {
            // Copying a preset onto itself is a no-op and opens no transactions.
            if (fromPreset == toPreset)
            {
                return;
            }

            // The four usings are disposed in reverse order: binaural sync first, then listeners,
            // serialization and event suppression. Every exception below therefore still closes
            // all of them.
            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (BeginPresetMovementTransaction(toPreset))
            using (BeginBinauralSyncTransaction(binauralSyncKey, out PresetMovementSideContext sideContext))
            { 
                // The destination must already exist as an environments preset. It is checked
                // first because the later rules and the sync-state change index it directly.
                if (_environmentsFeature.FeaturePresets[toPreset] == null)
                {
                    throw new CopyMovePresetException(DORMEREX2StringKeys.INVALID_TO_PRESET);
                }

                // The three rule sets run before any value is written, so a failing rule leaves
                // both presets unchanged.
                CheckPresetMoveAndCopyActionRules(fromPreset, toPreset);
                ValidatePresetCopyOperation(fromPreset, toPreset);
                CheckPresetLinkingRuleForOppositeSide(toPreset);

                // Linking suppression is opened inside the validation, so only the actual write
                // happens under it.
                using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction(false, true))
                {
                    // The destination's ForceSkipSynchronization is set to true for binaural
                    // copies and false otherwise. The returned previous value is restored in the
                    // finally block. A preset that does not implement the status interface is left
                    // alone.
                    var forceSkipSyncStateWasSet = ChangeSkipSyncPresetState(_environmentsFeature.FeaturePresets[toPreset] as IHasEnvironmentBinauralSyncStatus, sideContext.IsBinaural());
                    try
                    {
                        // Read before the destination is changed. A null MobilePresets list counts
                        // as "not mobile".
                        bool isCopyingFromMobilePreset = _presetConfiguration.MobilePresets?.Contains(fromPreset) ?? false;
                        
                        // The destination's environment is reset before the source is serialized.
                        // Because fromPreset differs from toPreset, the source values are not
                        // affected.
                        _environmentsFeature.FeaturePresets[toPreset].Environment.Position = EnvironmentName.Normal;
                        var serializationResult = _serializationOrchestrator.SerializePreset(fromPreset);   
                        // The converter receives serializationResult and no return value is taken
                        // from it, so whatever it changes must be in that object for the change to
                        // reach the destination.
                        if (isCopyingFromMobilePreset && _copyMobilePresetParametersConverter != null)
                        {
                            _copyMobilePresetParametersConverter.ConvertSourceInstrumentValues(fromPreset, serializationResult);
                        }

                        // The serialized keys are rewritten to toPreset, while the indicator, AEC
                        // and directionality presets still come from the source index. With a
                        // feature absent, that argument is null.
                        var presetMovementData = new PresetMovementData
                        (
                            UpdateSerializationWithDestinationPresetIndex(serializationResult, toPreset),
                            _indicatorsFeature?.FeaturePresets[fromPreset],
                            _aecFeature?.FeaturePresets[fromPreset],
                            _directionalityFeature?.FeaturePresets[fromPreset],
                            _parametersToFilterOut
                        );

                        UpdateDestination(presetMovementData, toPreset, false);
                    }
                    finally
                    {
                        ChangeSkipSyncPresetState(_environmentsFeature.FeaturePresets[toPreset] as IHasEnvironmentBinauralSyncStatus, forceSkipSyncStateWasSet);
                    }
                }
            }
        }

        /// <summary>
        /// Moves fromPreset to toPreset and shifts every preset between them by one slot toward the
        /// vacated index. Listener transactions are opened per destination inside MovePreset rather
        /// than here.
        /// </summary>
        public void MoveTo(int fromPreset, int toPreset, Guid? binauralSyncKey = null)
        {
            if (fromPreset == toPreset)
            {
                return;
            }

            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (BeginBinauralSyncTransaction(binauralSyncKey, out PresetMovementSideContext sideContext))
            {
                // Every affected pair is validated before the first write, so a rejected shift in
                // the middle of the range changes nothing.
                ValidateAffectedPresetsForMove(fromPreset, toPreset);

                using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction(false, true))
                {
                    PerformMoveOperation(fromPreset, toPreset, sideContext);
                }
            }
        }

        /// <summary>
        /// Copies the preset at presetIndex from another aid into the same index on this one.
        /// isExternal is passed to the listeners as true.
        /// </summary>
        public void CopyFromExternalDevice(IVirtualHearingAid sourceHearingAid, int presetIndex)
        {
            using (_modelChangedEventSuppressor.BeginTransaction())
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            using (BeginPresetMovementTransaction(presetIndex, true))
            {
                // Compatibility and linked-preset checks throw before linking is touched or
                // anything is serialized.
                if (!ValidateBeforeCrossDeviceCopy(sourceHearingAid, out var errorMessage))
                {
                    throw new CopyMovePresetException(errorMessage);
                }

                using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction(false, true))
                {
                    // The link is turned off only when this device has none of the wireless
                    // capabilities and the target index is among its linked presets.
                    var shouldTurnOffWirelessLink = !IsWirelessDevice(_hearingAidConfiguration) && _presetLinkingFeature.GetLinkedPresetIndexes()
                                                        .Any(x => x == presetIndex);
                    // Recorded so SetPresetLinkingState switches off and later restores the same
                    // mechanism: the global one-way flag or the per-preset link.
                    var oneWayLinkingWasActive = _presetLinkingFeature.IsOneWayPresetLinkingActive.Position;
                    if (shouldTurnOffWirelessLink)
                    {
                        SetPresetLinkingState(presetIndex, oneWayLinkingWasActive, false);
                    }

                    try
                    {
                        var sourceEnvironmentsFeature = sourceHearingAid.GetComponent<IEnvironmentsFeature>();
                        var sourceAudioInputFeature = sourceHearingAid.GetComponent<IAudioInputFeature>();

                        // Source rules read the other aid's environments and audio input.
                        // Destination rules read this aid's features. Both indices are
                        // presetIndex, and the operation counts as a copy.
                        ValidatePresetOperation(sourceEnvironmentsFeature, sourceAudioInputFeature, _environmentsFeature,
                            _audioInputFeature, _presetLinkingFeature, _hearingAidConfiguration, presetIndex, presetIndex, true);

                        CopySettingsFromExternalAid(sourceHearingAid, presetIndex);
                    }
                    finally
                    {
                        // The link is restored in a finally block, so it comes back even if the
                        // validation or the copy throws.
                        if (shouldTurnOffWirelessLink)
                        {
                            SetPresetLinkingState(presetIndex, oneWayLinkingWasActive, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false with a message key instead of throwing, so callers can check before
        /// calling CopyFromExternalDevice. The key stays None when the method returns true.
        /// </summary>
        public bool ValidateBeforeCrossDeviceCopy(IVirtualHearingAid sourceHearingAid, out DORMEREX2StringKeys errorMessageKey)
        {
            errorMessageKey = DORMEREX2StringKeys.None;
            // This check runs first and returns false for a null source, so the next condition
            // never dereferences null.
            if (!CompatibleWithOppositeForCopy(sourceHearingAid))
            {
                errorMessageKey = DORMEREX2StringKeys.COPY_WIRELESS_PRESET_UNSUPPORTED_OPPOSITE_EXCEPTION;
                return false;
            }

            // Linked presets block the copy only when both devices are wireless. The check passes
            // when each device has at most one linked preset.
            if (IsWirelessDevice(sourceHearingAid.HearingAidConfiguration) && IsWirelessDevice(_hearingAidConfiguration) && 
                DevicesHaveLinkedPresets(sourceHearingAid))
            {
                errorMessageKey = DORMEREX2StringKeys.COPY_WIRELESS_LINKED_PRESET_EXCEPTION;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Source and destination are both this device, checked as a copy.
        /// </summary>
        public void ValidatePresetCopyOperation(int sourcePresetIndex, int destinationPresetIndex)
        {
            ValidatePresetOperation(_environmentsFeature, _audioInputFeature, _environmentsFeature, _audioInputFeature,
                _presetLinkingFeature, _hearingAidConfiguration, sourcePresetIndex, destinationPresetIndex, true);
        }

        /// <summary>
        /// The same as the copy check, but with isCopyOperation false: the phone-streaming,
        /// automatic-environment and Normal-preset rules are skipped.
        /// </summary>
        public void ValidatePresetMoveOperation(int sourcePresetIndex, int destinationPresetIndex)
        {
            ValidatePresetOperation(_environmentsFeature, _audioInputFeature, _environmentsFeature, _audioInputFeature,
                _presetLinkingFeature, _hearingAidConfiguration, sourcePresetIndex, destinationPresetIndex, false);
        }

        /// <summary>
        /// Every rule keys off the source preset's environment. The first failing rule throws
        /// CopyMovePresetException, and later rules do not run.
        /// </summary>
        public void ValidatePresetOperation(
            IEnvironmentsFeature sourceEnvironmentFeature, IAudioInputFeature sourceAudioInputFeature,
            IEnvironmentsFeature destinationEnvironmentFeature, IAudioInputFeature destinationAudioInputFeature,
            IPresetLinkingFeature destinationLinkingFeature, IHearingAidConfiguration destinationHearingAidConfiguration, int sourcePresetIndex, int destPresetIndex, bool isCopyOperation)
        {
            var sourceEnvironmentPosition = sourceEnvironmentFeature.FeaturePresets[sourcePresetIndex].Environment.Position;

            // Index 0 gets its own restrictions on which source environments may land there.
            if (destPresetIndex == 0)
            {
                CheckZeroPresetRules(sourceEnvironmentPosition);
            }

            // Runs for copies and moves alike and depends on the destination's telecoil and GMR
            // hardware.
            CheckEnvironmentRules(sourceEnvironmentPosition,
                destinationHearingAidConfiguration);

            if (isCopyOperation)
            {
                CheckEar2EarPhoneRules(sourcePresetIndex, destPresetIndex, sourceEnvironmentPosition, sourceAudioInputFeature,
                    destinationAudioInputFeature);
            }

            if (sourceEnvironmentPosition.IsAutomaticEnvironment && isCopyOperation)
            {
                CheckAutomaticEnvironmentRules(destPresetIndex, destinationEnvironmentFeature);
            }

            // Normal presets are already present when we start a move operation
            if (isCopyOperation && sourceEnvironmentPosition != EnvironmentName.Normal)
            {
                CheckNormalPresetRules(destPresetIndex, destinationEnvironmentFeature);
            }

            // The last two checks run for copies and moves alike.
            CheckPresetLinkingRules(destPresetIndex, destinationLinkingFeature, destinationEnvironmentFeature);
            // Fails when no destination preset has the source environment in its position map with
            // that entry enabled.
            CheckPresetEligibilityForEnvironment(destinationEnvironmentFeature, sourceEnvironmentPosition);
        }

        /// <summary>
        /// Rules shared by copy and move that look only at this device: streaming settings of the
        /// source and one-way linking of the destination.
        /// </summary>
        public void CheckPresetMoveAndCopyActionRules(int fromPreset, int toPreset)
        {
            // A source with any Ear2Ear phone streaming mode other than Off cannot be copied or
            // moved into index 0.
            if (toPreset == 0 && IsSetToE2EPhoneStreamingConfiguration(fromPreset))
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.SOURCE_PRESET_HAS_NONZERO_PHONE_PRCSETTINGS);
            }

            // While one-way linking is active, no linked preset can receive another preset. For
            // example, linked indices {1, 2} with toPreset 2 throws.
            if (_presetLinkingFeature.IsOneWayPresetLinkingActive.Position)
            {
                foreach (var linkedPreset in _presetLinkingFeature.GetLinkedPresetIndexes())
                {
                    if (linkedPreset == toPreset)
                    {
                        throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_WIRELESS_LINKED_PRESET_EXCEPTION);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the one-way flag when that was the active mechanism; otherwise it toggles the
        /// per-preset link at presetIndex through TrySetPosition.
        /// </summary>
        private void SetPresetLinkingState(int presetIndex, bool isOneWayLinked, bool newState)
        {
            if (isOneWayLinked)
            {
                _presetLinkingFeature.IsOneWayPresetLinkingActive.Position = newState;
            }
            else
            {
                _presetLinkingFeature.FeaturePresets[presetIndex].IsPresetLinked.TrySetPosition(newState);
            }
        }

        /// <summary>
        /// Applies the linking rule to the opposite ear's presets, but only when this device is
        /// wireless and both other-side features were injected.
        /// </summary>
        private void CheckPresetLinkingRuleForOppositeSide(int destPresetIndex)
        {
            if (IsWirelessDevice(_hearingAidConfiguration) && _otherSidePresetLinkingFeature != null &&
                _otherSideEnvironmentsFeature != null)
            {
                CheckPresetLinkingRules(destPresetIndex, _otherSidePresetLinkingFeature, _otherSideEnvironmentsFeature);
            }
        }

        /// <summary>
        /// Validates the main pair and every shifted pair the move implies. For 3→1 it checks 3→1,
        /// then 2→3 and 1→2. For 1→3 it checks 1→3, then 2→1 and 3→2.
        /// </summary>
        private void ValidateAffectedPresetsForMove(int fromPreset, int toPreset)
        {
            // A move toward a lower index pushes the presets in between up by one. A move toward a
            // higher index pulls them down by one.
            var shouldIncrementPresets = fromPreset > toPreset;

            CheckPresetMoveAndCopyActionRules(fromPreset, toPreset);
            ValidatePresetMoveOperation(fromPreset, toPreset);
            CheckPresetLinkingRuleForOppositeSide(toPreset);

            if (shouldIncrementPresets)
            {
                for (var presetIndex = fromPreset - 1; presetIndex >= toPreset; presetIndex--)
                {
                    var nextPresetIndex = presetIndex + 1;

                    CheckPresetMoveAndCopyActionRules(presetIndex, nextPresetIndex);
                    ValidatePresetMoveOperation(presetIndex, nextPresetIndex);
                    CheckPresetLinkingRuleForOppositeSide(nextPresetIndex);
                }
            }
            else
            {
                for (var presetIndex = fromPreset + 1; presetIndex <= toPreset; presetIndex++)
                {
                    var prevPresetIndex = presetIndex - 1;

                    CheckPresetMoveAndCopyActionRules(presetIndex, prevPresetIndex);
                    ValidatePresetMoveOperation(presetIndex, prevPresetIndex);
                    CheckPresetLinkingRuleForOppositeSide(prevPresetIndex);
                }
            }
        }

        /// <summary>
        /// Writes every affected preset to its new index, taking the data from a snapshot so no
        /// write overwrites a value that is still needed.
        /// </summary>
        private void PerformMoveOperation(int fromPreset, int toPreset, PresetMovementSideContext sideContext)
        {
            // On the first side, the other side is asked to snapshot its own presets before this
            // side writes anything. This side's cache is cleared so a stale snapshot from an
            // earlier call is not used.
            if (sideContext == PresetMovementSideContext.BinauralFirstSide)
            {
                _otherSidePresetMovementSideSynchronizer?.CollectPresetMovementData(fromPreset, toPreset);
                _cachedMovementData = null;
            }
            
            var destinationPresetIndexMap = GetNewPresetIndices(fromPreset, toPreset);
            // Looked up before any write so the Normal preset can be moved first.
            var normalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();

            // Only single-side moves with an opposite device restore the opposite ear's
            // receive-streaming environments afterwards.
            var shouldMoveLinkedPresetStates = _otherSidePresetLinkingFeature != null && !sideContext.IsBinaural();
            Dictionary<int, EnvironmentName> previousLinkedPresetState = null;
            if (shouldMoveLinkedPresetStates)
            {
                // For each moved preset, this reads the other side's environment at the old index
                // and keys it by the new index, keeping only receive-streaming environments. With
                // map {2→3, 1→2, 3→1} and index 3 receiving, the entry saved is 1 → that
                // environment.
                var isReceiverInMobilePresetMap = destinationPresetIndexMap
                    .Select(x => new KeyValuePair<int, EnvironmentName>(x.Value, _otherSideEnvironmentsFeature?.FeaturePresets[x.Key].Environment.Position))
                    .Where(x => x.Value.IsReceiveStreaming)
                    .ToDictionary(x => x.Key, x => x.Value);

                previousLinkedPresetState = isReceiverInMobilePresetMap;
            }

            // The second binaural side reuses the snapshot the first side had it collect.
            // Otherwise the data is serialized now, before any write.
            var movementDataMap = sideContext == PresetMovementSideContext.BinauralSecondSide && _cachedMovementData != null
                ? _cachedMovementData
                : GetPresetMovementDataForPresetIndices(destinationPresetIndexMap);
            _cachedMovementData = null;

            //Move Normal preset first to prevent error when attempting to push additional movement to previous preset.
            if (movementDataMap.ContainsKey(normalPresetIndex))
            {
                MovePreset(movementDataMap[normalPresetIndex], destinationPresetIndexMap[normalPresetIndex], sideContext.IsBinaural());
            }

            // The remaining presets follow in dictionary enumeration order. This is safe because
            // every source was already captured in movementDataMap.
            foreach (var presetMovementData in movementDataMap.Where(x => x.Key != normalPresetIndex))
            {
                MovePreset(presetMovementData.Value, destinationPresetIndexMap[presetMovementData.Key], sideContext.IsBinaural());                
            }

            // Reapplied after all writes so the other side's receivers end up at the indices their
            // presets moved to.
            if (shouldMoveLinkedPresetStates)
            {
                foreach (var linkedPreset in previousLinkedPresetState)
                {
                    _otherSideEnvironmentsFeature.FeaturePresets[linkedPreset.Key].Environment.Position = linkedPreset.Value;
                }
            }
        }

        /// <summary>
        /// Maps each affected old index to its new index. For 3→1 the result is {2→3, 1→2, 3→1},
        /// and for 1→3 it is {2→1, 3→2, 1→3}. fromPreset is never in the enumerated range, so Add
        /// cannot hit a duplicate key.
        /// </summary>
        private static Dictionary<int, int> GetNewPresetIndices(int fromPresetIndex, int toPresetIndex)
        {
            var incrementPresets = fromPresetIndex > toPresetIndex;

            var presetMovementIndices = GetMovePresetEnumerator(fromPresetIndex, toPresetIndex, incrementPresets).ToDictionary(x => x, y => GetNextPresetIndexForMovePresetOperation(y, incrementPresets));
            presetMovementIndices.Add(fromPresetIndex, toPresetIndex);
            return presetMovementIndices;
        }

        private static int GetNextPresetIndexForMovePresetOperation(int presetIndex, bool incrementPresets)
        {
            return incrementPresets ? presetIndex + 1 : presetIndex - 1;
        }

        /// <summary>
        /// Writes one preset under its own listener transaction. The skip-sync flag of the target
        /// is set to isBinauralOperation and restored even when the write throws.
        /// </summary>
        private void MovePreset(PresetMovementData presetMovementData, int newPresetIndex, bool isBinauralOperation)
        {
            var forceSkipSyncStateWasSet = ChangeSkipSyncPresetState(_environmentsFeature.FeaturePresets[newPresetIndex] as IHasEnvironmentBinauralSyncStatus, isBinauralOperation);
            try
            {
                using (BeginPresetMovementTransaction(newPresetIndex))
                {
                    UpdateDestination(presetMovementData, newPresetIndex, false);
                }
            }
            finally
            {
                ChangeSkipSyncPresetState(_environmentsFeature.FeaturePresets[newPresetIndex] as IHasEnvironmentBinauralSyncStatus, forceSkipSyncStateWasSet);    
            }
        }

        /// <summary>
        /// Returns the flag's previous value so callers can restore it. A null preset changes
        /// nothing and reports false.
        /// </summary>
        private static bool ChangeSkipSyncPresetState(IHasEnvironmentBinauralSyncStatus preset, bool newSkipSyncState)
        {
            var currentSkipSyncState = false;
            if (preset != null)
            {
                currentSkipSyncState = preset.ForceSkipSynchronization;
                preset.ForceSkipSynchronization = newSkipSyncState;
            }

            return currentSkipSyncState;
        }

        /// <summary>
        /// Lazily yields the indices between the endpoints, excluding fromPreset and including
        /// toPreset. Equal endpoints yield nothing.
        /// </summary>
        private static IEnumerable<int> GetMovePresetEnumerator(int fromPreset, int toPreset, bool incrementPresets)
        {
            if (incrementPresets)
            {
                for (var presetIndex = fromPreset - 1; presetIndex >= toPreset; presetIndex--)
                {
                    yield return presetIndex;
                }
            }
            else
            {
                for (var presetIndex = fromPreset + 1; presetIndex <= toPreset; presetIndex++)
                {
                    yield return presetIndex;
                }
            }
        }

        /// <summary>
        /// A device counts as wireless when it has any of the three listed connectivity flags. A
        /// null configuration is never wireless.
        /// </summary>
        private static bool IsWirelessDevice(IHearingAidConfiguration hearingAidConfiguration)
        {
            return hearingAidConfiguration != null &&
                   (hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.ArcIn) ||
                    hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.StreamIn) ||
                    hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.StreamIn20));
        }

        /// <summary>
        /// True when either device has more than one linked preset.
        /// </summary>
        private bool DevicesHaveLinkedPresets(IVirtualHearingAid sourceVirtualHearingAid)
        {
            return sourceVirtualHearingAid.GetComponent<IPresetLinkingFeature>().GetLinkedPresetIndexes().Count() > 1 ||
                   _presetLinkingFeature.GetLinkedPresetIndexes().Count() > 1;
        }

        /// <summary>
        /// Compares this device with the aid passed in, which is the copy source when called from
        /// ValidateBeforeCrossDeviceCopy. Product profile, tier, style, matrix, fit depth and
        /// control configuration must all match, and a null aid yields false.
        /// </summary>
        private bool CompatibleWithOppositeForCopy(IVirtualHearingAid destinationController)
        {
            var compatibleWithOppositeForCopy = false;

            if (destinationController != null)
            {
                var currentConfig = _hearingAidConfiguration;

                var oppositeConfig = destinationController.HearingAidConfiguration;

                var controlConfigurationsAreEqual = ControlConfigurationsAreEqual(currentConfig, oppositeConfig);

                compatibleWithOppositeForCopy = currentConfig.ProductProfile == oppositeConfig.ProductProfile &&
                                                currentConfig.Tier == oppositeConfig.Tier &&
                                                currentConfig.Style == oppositeConfig.Style &&
                                                currentConfig.Matrix == oppositeConfig.Matrix &&
                                                _acousticOptionsFeature.GetFitDepth() == destinationController.GetFitDepth() &&
                                                controlConfigurationsAreEqual;
            }

            return compatibleWithOppositeForCopy;
        }

        /// <summary>
        /// Only the volume-control type and the switch type are compared.
        /// </summary>
        private static bool ControlConfigurationsAreEqual(IHearingAidConfiguration currentConfig, IHearingAidConfiguration oppositeConfig)
        {
            return currentConfig.CircuitConfiguration.PhysicalVolumeControlType == oppositeConfig.CircuitConfiguration.PhysicalVolumeControlType &&
                   currentConfig.CircuitConfiguration.SwitchType == oppositeConfig.CircuitConfiguration.SwitchType;
        }

        /// <summary>
        /// The source and destination indices are the same, so the serialized keys are used without
        /// rewriting.
        /// </summary>
        private void CopySettingsFromExternalAid(IVirtualHearingAid sourceHearingAid, int presetIndex)
        {
            // Captured before deserialization so the opposite ear can be corrected afterwards.
            var oldEnvironmentName = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;

            var presetMovementData = new PresetMovementData(
                sourceHearingAid.SerializationOrchestrator.SerializePreset(presetIndex),
                sourceHearingAid.GetComponent<IIndicatorsFeature>()?.FeaturePresets[presetIndex],
                sourceHearingAid.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[presetIndex],
                sourceHearingAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex],
                _parametersToFilterOut);

            // With isCopyFromExternal true, the indicator, AEC and directionality data built above
            // is not applied to this device.
            UpdateDestination(presetMovementData, presetIndex, true);
            UpdateEnvironmentOnOppositeSideAfterExternalCopy(presetIndex, oldEnvironmentName, _environmentsFeature.FeaturePresets[presetIndex].Environment.Position);
        }

        /// <summary>
        /// When a receive-streaming preset is overwritten by a transmitter environment, the
        /// opposite ear's preset at the same index is set to the old receive environment.
        /// </summary>
        private void UpdateEnvironmentOnOppositeSideAfterExternalCopy(
            int presetIndex,
            EnvironmentName oldEnvironment,
            EnvironmentName newEnvironment)
        {
            if (_otherSideEnvironmentsFeature != null && oldEnvironment.IsReceiveStreaming && newEnvironment.IsTransmitterEnvironment)
            {
                _otherSideEnvironmentsFeature.FeaturePresets[presetIndex].Environment.Position = oldEnvironment;
            }
        }

        /// <summary>
        /// Each condition tests a different environment value, so at most one sets the key. The
        /// throw is deferred to a single point.
        /// </summary>
        private static void CheckZeroPresetRules(
            EnvironmentName sourceEnvironmentPosition)
        {
            var errorMessageKey = DORMEREX2StringKeys.None;

            if (sourceEnvironmentPosition == EnvironmentName.Disabled)
            {
                errorMessageKey = DORMEREX2StringKeys.SOURCE_PRESET_DISABLED;
            }

            if (sourceEnvironmentPosition == EnvironmentName.Telecoil || sourceEnvironmentPosition == EnvironmentName.TelecoilLoop)
            {
                errorMessageKey = DORMEREX2StringKeys.SOURCE_PRESET_2_5_TEL_LOOP;
            }

            if (sourceEnvironmentPosition == EnvironmentName.AutomaticTelecoil)
            {
                errorMessageKey = DORMEREX2StringKeys.SOURCE_PRESET_TELECOIL_AUTO;
            }

            if (sourceEnvironmentPosition == EnvironmentName.AutomaticTelephone)
            {
                errorMessageKey = DORMEREX2StringKeys.SOURCE_PRESET_AUTO_PHONE;
            }

            if (errorMessageKey != DORMEREX2StringKeys.None)
            {
                throw new CopyMovePresetException(errorMessageKey);
            }
        }

        /// <summary>
        /// Rejects overwriting the only Normal preset. Normal presets at 0 and 2 with destination 2
        /// pass because the count is 2. A single Normal preset at 2 with destination 2 throws.
        /// </summary>
        private static void CheckNormalPresetRules(int destPresetIndex,
            IEnvironmentsFeature destinationEnvironmentFeature)
        {
            var destinationPresetExists = false;
            var normalPresetCount = 0;

            foreach (var environmentsPreset in destinationEnvironmentFeature.FeaturePresets)
            {
                var presetIndex = environmentsPreset.PresetIndex;
                if (environmentsPreset.Environment.Position == EnvironmentName.Normal)
                {
                    if (presetIndex == destPresetIndex)
                    {
                        destinationPresetExists = true;
                    }

                    normalPresetCount += 1;
                }
            }

            if (destinationPresetExists && normalPresetCount <= 1)
            {
                throw new CopyMovePresetException(
                    DORMEREX2StringKeys.COPY_NORMAL_CONSTRAINT);
            }
        }

        /// <summary>
        /// A linked destination is rejected when at least two presets are linked and either one-way
        /// linking is off or the destination is the star Normal preset.
        /// </summary>
        private static void CheckPresetLinkingRules(int destPresetIndex,
            IPresetLinkingFeature destinationLinkingFeature, IEnvironmentsFeature destinationEnvironmentFeature)
        {
            var linkedPresets = destinationLinkingFeature.GetLinkedPresetIndexes();

            if (destinationLinkingFeature.HasAtLeastTwoLinkedPresets &&
                linkedPresets.Any(x => x == destPresetIndex) &&
                (!destinationLinkingFeature.IsOneWayPresetLinkingActive.Position || 
                 destinationEnvironmentFeature.GetStarNormalPresetIndex() == destPresetIndex))
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_WIRELESS_LINKED_PRESET_EXCEPTION);
            }
        }

        private static void CheckPresetEligibilityForEnvironment(
            IEnvironmentsFeature destinationEnvironmentFeature,
            EnvironmentName sourceEnvironmentPosition)
        {
            var found = destinationEnvironmentFeature.FeaturePresets
                .Any(p =>
                    p.Environment.PositionMap.ContainsPosition(sourceEnvironmentPosition) &&
                    p.Environment.PositionMap[sourceEnvironmentPosition].Enabled);

            if (!found)
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_ENVIRONMENT_NOT_FOUND);
            }
        }

        /// <summary>
        /// Uses this device's CROS feature even when checking an external copy. A combined CROS
        /// device waives the telecoil requirement, but not the GMR requirement for automatic
        /// telephone.
        /// </summary>
        private void CheckEnvironmentRules(EnvironmentName sourceEnvironmentPosition,
            IHearingAidConfiguration destinationHearingAidConfiguration)
        {
            if ((sourceEnvironmentPosition == EnvironmentName.Telecoil || sourceEnvironmentPosition == EnvironmentName.TelecoilLoop) &&
                !destinationHearingAidConfiguration.CircuitConfiguration.HasTelecoil && _crosFeature?.CrosDeviceType != CrosDeviceType.Combined)
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_ENVIRONMENT_NOT_FOUND_2_5_TEL_LOOP);
            }

            if (sourceEnvironmentPosition == EnvironmentName.AutomaticTelephone && !destinationHearingAidConfiguration.CircuitConfiguration.HasGmr)
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_ENVIRONMENT_NOT_FOUND_AUTO_PHONE);
            }

            if (sourceEnvironmentPosition == EnvironmentName.AutomaticTelecoil &&
                (!destinationHearingAidConfiguration.CircuitConfiguration.HasTelecoil ||
                 !destinationHearingAidConfiguration.CircuitConfiguration.HasGmr) && _crosFeature?.CrosDeviceType != CrosDeviceType.Combined)
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_ENVIRONMENT_NOT_FOUND_2_5_TEL_AUTO);
            }
        }

        /// <summary>
        /// A source with no Ear2Ear mode skips both rules. A telephone transmitter may not coexist
        /// with another transmitter. A phone receive-streaming receiver may not coexist with
        /// another receiver of either microphone mode.
        /// </summary>
        private static void CheckEar2EarPhoneRules(
            int sourcePresetIndex, int destPresetIndex, EnvironmentName sourceEnvironmentPosition,
            IAudioInputFeature sourceAudioInputFeature,
            IAudioInputFeature destinationAudioInputFeature)
        {
            var sourceEar2Ear = sourceAudioInputFeature.FeaturePresets[sourcePresetIndex].Ear2EarPhoneStreamingMode?.Position;

            if (sourceEar2Ear != null)
            {
                if (sourceEnvironmentPosition == EnvironmentName.Telephone &&
                    sourceEar2Ear == PhoneStreamingMode.Transmitter)
                {
                    CheckEar2EarPhoneStreamingPosition(destinationAudioInputFeature, destPresetIndex, PhoneStreamingMode.Transmitter);
                }

                if (sourceEnvironmentPosition.EnvironmentType == EnvironmentType.PhoneReceiveStreaming &&
                    (sourceEar2Ear == PhoneStreamingMode.ReceiverMicrophoneOff || sourceEar2Ear == PhoneStreamingMode.ReceiverMicrophoneOn))
                {
                    CheckEar2EarPhoneStreamingPosition(destinationAudioInputFeature, destPresetIndex,
                        PhoneStreamingMode.ReceiverMicrophoneOff, PhoneStreamingMode.ReceiverMicrophoneOn);
                }
            }
        }

        /// <summary>
        /// The destination preset is excluded because its current mode is about to be overwritten.
        /// </summary>
        private static void CheckEar2EarPhoneStreamingPosition(
            IAudioInputFeature featureToCheck,
            int destPresetIndex,
            params PhoneStreamingMode[] invalidStreamingModes)
        {
            var streamingErrorFound = featureToCheck.FeaturePresets.Where(x => x.PresetIndex != destPresetIndex)
                .Any(
                    x =>
                        x.Ear2EarPhoneStreamingMode != null &&
                        invalidStreamingModes.Contains(x.Ear2EarPhoneStreamingMode.Position));

            if (streamingErrorFound)
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_ESTABLISH2_PHONE_STREAMING_ERROR);
            }
        }

        /// <summary>
        /// Fails when any preset other than the destination already uses an automatic environment,
        /// so the destination keeps at most one.
        /// </summary>
        private static void CheckAutomaticEnvironmentRules(int destPresetIndex, IEnvironmentsFeature destinationEnvironmentFeature)
        {
            var automaticEnvironmentFound = destinationEnvironmentFeature.FeaturePresets.Where(x => x.PresetIndex != destPresetIndex).Any(x => x.Environment.Position.IsAutomaticEnvironment);

            if (automaticEnvironmentFound)
            {
                throw new CopyMovePresetException(DORMEREX2StringKeys.COPY_AUTOMATIC_ENVIRONMENT_PRESENT);
            }
        }

        /// <summary>
        /// Presets without an Ear2Ear mode count as not streaming.
        /// </summary>
        private bool IsSetToE2EPhoneStreamingConfiguration(int presetIndex)
        {
            return _audioInputFeature.FeaturePresets[presetIndex].Ear2EarPhoneStreamingMode != null &&
                   _audioInputFeature.FeaturePresets[presetIndex].Ear2EarPhoneStreamingMode.Position != PhoneStreamingMode.Off;
        }

        /// <summary>
        /// ToArray opens every listener's transaction immediately, in listener order. The returned
        /// disposable closes them all and tolerates a null collection or null transactions.
        /// </summary>
        private IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal = false)
        {
            var internalTransactions = _presetMovementListeners?.Select(x => x.BeginPresetMovementTransaction(presetIndex, isExternal)).ToArray();

            return new DisposableTransaction(() =>
            {
                if (internalTransactions != null)
                {
                    foreach (var transaction in internalTransactions)
                    {
                        transaction?.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// Only the keys change. Each parameter identifier is rewritten to newPresetIndex, and the
        /// values are carried over unchanged.
        /// </summary>
        private ReadOnlyModeledInstrumentValues UpdateSerializationWithDestinationPresetIndex(ReadOnlyModeledInstrumentValues serializePreset, int newPresetIndex)
        {
            return new ReadOnlyModeledInstrumentValues(serializePreset.Select(
                x =>
                    new KeyValuePair<ParameterIdentifier, object>(_presetMovementParameterIdentifierConverter.UpdatePresetIndex(x.Key, newPresetIndex), x.Value)));
        }

        /// <summary>
        /// The serialized keys already name the destination preset, so Deserialize writes there.
        /// The feature-specific data then targets destPresetIndex on this side and, for AEC, on the
        /// opposite side.
        /// </summary>
        private void UpdateDestination(PresetMovementData presetMovementData, int destPresetIndex, bool isCopyFromExternal)
        {
            _serializationOrchestrator.Deserialize(presetMovementData.SerializationValues.ToModeledValues(_electroAcousticModel));

            if (!isCopyFromExternal)
            {
                presetMovementData.IndicatorMovementData.UpdateDestination(_indicatorsFeature?.FeaturePresets[destPresetIndex]);
                presetMovementData.AecMovementData.UpdateDestination(_aecFeature?.FeaturePresets[destPresetIndex], _otherSideAecFeature?.FeaturePresets[destPresetIndex]);
                presetMovementData.DirectionalityData.UpdateDestination(_directionalityFeature?.FeaturePresets[destPresetIndex]);
            }
        }
        
        /// <summary>
        /// Called by the other ear when it starts a binaural move as the first side. The same index
        /// map is used there, so the snapshot lines up with that side's move.
        /// </summary>
        void IPresetMovementSideSynchronizer.CollectPresetMovementData(int fromPresetIndex, int toPresetIndex)
        {
            var newPresetIndices = GetNewPresetIndices(fromPresetIndex, toPresetIndex);
            _cachedMovementData = GetPresetMovementDataForPresetIndices(newPresetIndices);
        }
        
        Guid? IPresetMovementSideSynchronizer.BinauralSynchronizationKey => _binauralSynchronizationKey;

        /// <summary>
        /// ToDictionary serializes every affected preset eagerly, before any is overwritten. In the
        /// move 3→1, index 1 is written over while its old values are still needed for index 2.
        /// </summary>
        private IDictionary<int, PresetMovementData> GetPresetMovementDataForPresetIndices(IDictionary<int, int> presetIndices)
        {
            return presetIndices.ToDictionary(x => x.Key, y => new PresetMovementData(
                    UpdateSerializationWithDestinationPresetIndex(
                        _serializationOrchestrator.SerializePreset(y.Key), presetIndices[y.Key]),
                    _indicatorsFeature?.FeaturePresets[y.Key],
                    _aecFeature?.FeaturePresets[y.Key],
                    _directionalityFeature?.FeaturePresets[y.Key],
                    _parametersToFilterOut));
        }

        /// <summary>
        /// Clears this side's key, then picks the role. No key means monaural. If the other side
        /// already stores this key, this side is second; otherwise it is first.
        /// </summary>
        private IDisposable BeginBinauralSyncTransaction(Guid? binauralSyncKey, out PresetMovementSideContext sideContext)
        {
            _binauralSynchronizationKey = null;

            if (binauralSyncKey == null)
            {
                sideContext = PresetMovementSideContext.Monaural;
            }
            else
            {
                sideContext = _otherSidePresetMovementSideSynchronizer?.BinauralSynchronizationKey == binauralSyncKey
                    ? PresetMovementSideContext.BinauralSecondSide
                    : PresetMovementSideContext.BinauralFirstSide;
            }
            
            // On disposal, the first side stores the key so the other ear can detect its role. The
            // second side and monaural calls clear it. For key K: side A finishes storing K, then
            // side B sees K and runs as second.
            return new DisposableTransaction(() =>
            {
                if (binauralSyncKey == null ||
                    _otherSidePresetMovementSideSynchronizer?.BinauralSynchronizationKey == binauralSyncKey)
                {
                    _binauralSynchronizationKey = null;
                }
                else
                {
                    _binauralSynchronizationKey = binauralSyncKey;
                }
            });
        }

        /// <summary>
        /// Later checks read the new configuration. The receiver type is not used.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            _hearingAidConfiguration = newHearingAidConfiguration;
        }
    }
}
