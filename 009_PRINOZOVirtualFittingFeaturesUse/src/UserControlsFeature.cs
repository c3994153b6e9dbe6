/*
 * Builds the user-control feature of a fitting: gesture adjustments for presses, taps, rotation
 * and transmitter gestures, the functions each gesture may select, and the rules that tie gestures
 * to firmware parameters, ear-to-ear (E2E) settings and the other side's feature. The constructor
 * validates the dictionaries, narrows gestures' enabled positions to what their position data
 * offers, and forwards gesture and E2E changes to the public events. OnDependenciesResolved runs
 * after the monaural dependencies are injected and subscribes the rules to change notifications.
 * The explicit IBinauralDependencyResolutionListener.OnDependenciesResolved runs once the other
 * side is known, aligns positions with it and applies the E2E sync rules once.
 * OnBinauralDisconnectReferences disposes the binaural links and removes the other-side
 * subscriptions, and completed deserialization re-applies the E2E sync rules.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation
{
    /// <summary>
    /// The fitting feature.
    /// </summary>
    public class UserControlsFeature : IUserControlsFeature, IFeature, ICanControlVolume, IBinauralDependencyResolutionListener, IDependencyResolutionListener
    {
        /// <summary>
        /// Required dependency that is never assigned in this class. The code reads it only from
        /// the dependency-resolution callbacks onward, for wireless configuration,
        /// IsPatientBleBlocked and IsScifEnabled, so it must not be touched in the constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Optional. When null, RegisterUpdateParameterRules returns without wiring anything and no
        /// DeserializationCompleted handler is added. SetE2EPositionRule and the tap enable rules
        /// still receive the null value.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// Optional. The manual-alert rule is registered only when this feature and its
        /// SpeechLanguageAdjustment are both present.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorsFeature _indicatorsFeature;

        /// <summary>
        /// Optional. When present, every preset's Ear2EarPhoneStreamingMode change re-runs
        /// SetE2EPositionRule.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAudioInputFeature _audioInputFeature;

        /// <summary>
        /// Optional. When present, each preset's Environment change re-applies the memory E2E rule
        /// and SetE2EPositionRule.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// The other side's feature, injected during binaural resolution and null in a monaural
        /// fitting. Most binaural steps return early when it is null, and lambdas read it at call
        /// time, so they see whatever the field holds when an event fires.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IUserControlsFeature _otherSideUserControlsFeature;

        /// <summary>
        /// Optional and passed as-is, possibly null, into BinauralGestureSyncRule.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        /// <summary>
        /// Position data per key. It decides which functions a gesture may take in
        /// SetEnabledPositions, and its keys select push-button or rocker variants of the update
        /// rules.
        /// </summary>
        private readonly IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> _positionDataObjects;
        /// <summary>
        /// None disables balance functions and is a condition for the offline-mode rule. CrosIT
        /// additionally sets the transmitter short-press default in
        /// OverridePositionsWithCatalogDefaults.
        /// </summary>
        private readonly CrosDeviceType _crosDeviceType;
        /// <summary>
        /// Created lazily by whichever of SetBinauralEnabledPositions or RegisterSetE2ERule runs
        /// first, then shared by both.
        /// </summary>
        private EnableMemoryE2EOnEnvironmentChangeRule _enableMemoryE2EOnEnvironmentChangeRule;
        /// <summary>
        /// Stays null unless the constructor receives an adjustment. When it is null,
        /// CreateAdaptiveTuningE2ESyncRule creates no rule.
        /// </summary>
        private IAdjustment<bool> _privateAdaptiveTuningE2ESyncEnabled;
        /// <summary>
        /// The rules that need fitting configuration are created from it in OnDependenciesResolved.
        /// The contextual-UI parameter rules use it in the constructor when _isPiccolo is set.
        /// </summary>
        private IAdjustment<bool> _privateE2eContextualUiSyncEnabled;
        /// <summary>
        /// Created only in OnDependenciesResolved and only when _privateE2eContextualUiSyncEnabled
        /// is present. ApplyE2ESyncRules skips it with ?. when null.
        /// </summary>
        private PrivateE2EContextualUiSyncRule _privateE2EContextualUiSyncRule;
        private PrivateE2ESyncForAdaptiveTuningEnabledRule _privateE2ESyncForAdaptiveTuningEnabledRule;
        private PrivateE2ESyncForDisableOfflineModeRule _privateE2ESyncForDisableOfflineModeRule;
        /// <summary>
        /// Controls whether the contextual-UI parameter rules are built. When false, this side's
        /// own IntentChanged and EarToEarAdjustmentChanged events also drive the other-side E2E
        /// rule.
        /// </summary>
        private readonly bool _isPiccolo;
        private readonly ConnectivityCapabilities _connectivityCapabilities;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly CircuitConfiguration _circuitConfiguration;
        /// <summary>
        /// Passed unchanged to the gesture update rules, SetE2EPositionRule,
        /// CorrectBinaralGesturesRule and the contextual-UI parameter rules.
        /// </summary>
        private readonly IReadOnlyCollection<UserControlFunctionType> _functionsWhereE2EShouldBeForcedOn;
        /// <summary>
        /// Built only in the constructor, when _isPiccolo is set and the contextual sync adjustment
        /// exists. It is otherwise null, and ApplyE2ESyncRules checks for that.
        /// </summary>
        private IEnumerable<ContextualUiParametersDependOnPositionDataParameterValueRule> _contextualUiParametersDependOnPositionDataRules;
        /// <summary>
        /// Non-null only between RegisterUpdateOtherSideE2ERule and OnBinauralDisconnectReferences.
        /// The disconnect uses this to tell whether the four event handlers are attached.
        /// </summary>
        private UpdateOtherSideUserControlE2ERule _updateOtherSideUserControlE2ERule;
        private DisableBinauralFunctionsRule _disableBinauralFunctionsRule;
        /// <summary>
        /// Holds the disposables returned by the binaural DependsOn links.
        /// OnBinauralDisconnectReferences disposes and clears them, so a later binaural resolution
        /// starts empty.
        /// </summary>
        private IList<IDisposable> _binauralDependencies = new List<IDisposable>();

        /// <summary>
        /// Triggered when the primary RIC's user control intent has changed.
        /// </summary>
        public event EventHandler<IntentChangedEventArgs> IntentChanged;

        /// <summary>
        /// Triggered when the primary RIC's user control earToEar adjustment has changed.
        /// </summary>
        public event EventHandler<E2EAdjustmentChangedEventArgs> EarToEarAdjustmentChanged;
        /// <summary>
        /// Raised when any adjustment in OtherSideE2EFunctionEnableAdjustments changes position,
        /// carrying that adjustment's function key.
        /// </summary>
        public event EventHandler<OtherSideE2EFunctionChangedEventArgs> OtherSideE2EFunctionChanged;
        /// <summary>
        /// Raised when the T2 remote adjustment changes, or when a gesture's function type moves
        /// into or out of Volume.
        /// </summary>
        public event EventHandler<IsControllingVolumeChangedEventArgs> IsControllingVolumeChanged;

        /// <summary>
        /// Fixed at construction and handed to every SetE2EPositionRule this class creates.
        /// </summary>
        public bool ForcesMemoryE2EForPhoneStreaming { get; }

        /// <summary>
        /// A gesture whose current position counts as volume control wins. Only otherwise does the
        /// T2 remote adjustment decide.
        /// </summary>
        public bool IsControllingVolume
        {
            get
            {
                // Control volume if any gesture is controlling volume.
                if (Gestures.Any(x => x.Value.Position.IsVolumeControl()))
                {
                    return true;
                }

                // A missing T2 adjustment yields false. For example, with no volume gesture and
                // the adjustment at true the result is true, and with no adjustment it is false.
                return IsTouchToneRemoteControlEnabled?.Position ?? false;
            }
        }

        /// <summary>
        /// Fixed at construction and not read elsewhere in this class.
        /// </summary>
        public T2RemoteControlType SupportedT2RemoteType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControlsFeature"/> class.
        /// </summary>
        /// <param name="gestures">The dictionary of user control gesture adjustments.</param>
        /// <param name="otherSideE2EAdjustments">The dictionary of other side E2E adjustment</param>
        /// <param name="positionDataObjects">The dictionary of user control default position data objects.</param>
        /// <param name="tapSensitivityAdjustment">The tap sensitivity adjustment.</param>
        /// <param name="crosDeviceType">Type of cros device</param>
        /// <param name="forcesMemoryE2EForPhoneStreaming">Memory E2E force.</param>
        /// <param name="t2RemoteAdjustment">The T2 remote adjustment.</param>
        /// <param name="isPiccolo">The value indicating whether the device supports Piccolo.</param>
        /// <param name="connectivityCapabilities">Indicates the used connectivity capabilities</param>
        /// <param name="firmwareConfigurationVersion">Firmware configuration version to check for available platform capabilities.</param>
        /// <param name="circuitConfiguration">Circuit configuration type. Determines the switch type.</param>
        /// <param name="functionsWhereE2EShouldBeForcedOn">User control functions that require E2E sync.</param>
        /// <param name="supportedT2RemoteType">The supported T2 remote type.</param>
        /// <param name="privateAdaptiveTuningE2ESyncEnabled">The adjustment for restricting adaptive tuning while on earToEar syncronization.</param>
        /// <param name="phoneCallContextualUIEnabled">The adjustment for phone call contextRIC UI</param>
        /// <param name="privateE2eContextualUiSyncEnabled">The adjustment indicating E2E contextRIC UI sync.</param>
        public UserControlsFeature(IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> gestures,
            IReadOnlyDictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> otherSideE2EAdjustments,
            IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
            IAdjustment<TapSensitivity> tapSensitivityAdjustment,
            CrosDeviceType crosDeviceType,
            bool forcesMemoryE2EForPhoneStreaming,
            IAdjustment<bool> t2RemoteAdjustment,
            bool isPiccolo,
            ConnectivityCapabilities connectivityCapabilities,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            CircuitConfiguration circuitConfiguration,
            IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn,
            T2RemoteControlType supportedT2RemoteType,
            IAdjustment<bool> privateAdaptiveTuningE2ESyncEnabled = null,
            IAdjustment<bool> phoneCallContextualUIEnabled = null,
            IAdjustment<bool> privateE2eContextualUiSyncEnabled = null)
        {
            // Only these three dictionaries are null-checked. The remaining adjustments may be
            // null, which the T2 and contextual-UI paths handle explicitly.
            Gestures = gestures.ThrowIfNull(nameof(gestures));
            OtherSideE2EFunctionEnableAdjustments = otherSideE2EAdjustments.ThrowIfNull(nameof(otherSideE2EAdjustments));
            _positionDataObjects = positionDataObjects.ThrowIfNull(nameof(positionDataObjects));
            TapSensitivity = tapSensitivityAdjustment;
            _crosDeviceType = crosDeviceType;
            ForcesMemoryE2EForPhoneStreaming = forcesMemoryE2EForPhoneStreaming;
            IsTouchToneRemoteControlEnabled = t2RemoteAdjustment;
            IsPhoneCallContextualUIEnabled = phoneCallContextualUIEnabled;
            SupportedT2RemoteType = supportedT2RemoteType;
            _isPiccolo = isPiccolo;
            _connectivityCapabilities = connectivityCapabilities;
            _firmwareConfigurationVersion = firmwareConfigurationVersion;
            _circuitConfiguration = circuitConfiguration;
            _functionsWhereE2EShouldBeForcedOn = functionsWhereE2EShouldBeForcedOn;

            // Narrowing happens before any handler is attached. The enabled-state changes made
            // here therefore cannot raise the events wired in the same loop.
            foreach (var gesture in Gestures.Values)
            {
                SetEnabledPositions(gesture);

                // Hook up position changed event, will forward on via IntentChanged
                gesture.PositionChanged += Gesture_PositionChanged;

                if (gesture.EarToEarAdjustment != null)
                {
                    // The lambda captures the loop's gesture, so EarToEarAdjustmentChanged reports
                    // which gesture owns the changed E2E adjustment.
                    gesture.EarToEarAdjustment.PositionChanged += (sender, args) => EarToEarAdjustmentOnPositionChanged(gesture, args.IsDeserializing);
                }
            }

            // Platforms at or above Sabik get Combined and older ones get Separate. The property
            // is init-only, so an object initializer can replace the value before the
            // extended-press rules read it in OnDependenciesResolved.
            ButtonPressBehavior = firmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Sabik) ?
                ButtonPressBehavior.Combined :
                ButtonPressBehavior.Separate;

            // Each handler captures its own key, so OtherSideE2EFunctionChanged names the
            // adjustment that changed rather than the last key in the loop.
            foreach (var kvp in otherSideE2EAdjustments)
            {
                kvp.Value.PositionChanged += (sender, args) => OtherSideE2EAdjustmentOnPositionChanged(kvp.Key);
            }

            // T2 changes can flip IsControllingVolume, so they raise IsControllingVolumeChanged
            // with the deserializing flag passed through.
            if (IsTouchToneRemoteControlEnabled != null)
            {
                IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) => IsControllingVolumeChanged?.Invoke(this, new IsControllingVolumeChangedEventArgs(args.IsDeserializing));
            }

            if (privateAdaptiveTuningE2ESyncEnabled != null)
            {
                _privateAdaptiveTuningE2ESyncEnabled = privateAdaptiveTuningE2ESyncEnabled;
            }

            // Only Piccolo E2E parameter needs private contextRIC ui sync rule.
            _privateE2eContextualUiSyncEnabled = privateE2eContextualUiSyncEnabled;

            // One rule is built per position data object that implements the additional-parameter
            // mapping interface; other entries are ignored. The rules are not subscribed to
            // anything and only run through ApplyE2ESyncRules.
            if (_isPiccolo && _privateE2eContextualUiSyncEnabled != null)
            {
                var rules = new List<ContextualUiParametersDependOnPositionDataParameterValueRule>();
                foreach (var userControlPositionData in positionDataObjects.Values)
                {
                    if (userControlPositionData is IUserControlPositionDataWithAdditionalParameterMapping userControlPositionDataWithAdditionalParameterMapping)
                    {
                        rules.Add(new ContextualUiParametersDependOnPositionDataParameterValueRule(userControlPositionDataWithAdditionalParameterMapping, Gestures, functionsWhereE2EShouldBeForcedOn, _privateE2eContextualUiSyncEnabled));
                    }
                }

                _contextualUiParametersDependOnPositionDataRules = rules;
            }
        }

        /// <summary>
        /// The dictionary of user control gesture adjustments.
        /// </summary>
        [SubMembersNeedDependencies]
        public IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> Gestures { get; }

        /// <summary>
        /// Chosen by firmware platform in the constructor. Combined passes false, and Separate
        /// true, as the last argument of the extended-press parameter rules.
        /// </summary>
        public ButtonPressBehavior ButtonPressBehavior { get; init; }

        /// <summary>
        /// The dictionary of other side E2E adjustment.
        /// </summary>
        public IReadOnlyDictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> OtherSideE2EFunctionEnableAdjustments { get; }

        /// <summary>
        /// The tap sensitivity adjustment.
        /// </summary>
        public IAdjustment<TapSensitivity> TapSensitivity { get; }

        /// <summary>
        /// The touch tone remote control enabled adjustment.
        /// </summary>
        public IAdjustment<bool> IsTouchToneRemoteControlEnabled { get; }

        /// <summary>
        /// Optional. When present and IsPatientBleBlocked exists, it is made to depend on that
        /// adjustment in RegisterIsPatientBleBlockedRules.
        /// </summary>
        public IAdjustment<bool> IsPhoneCallContextualUIEnabled { get; }

        /// <summary>
        /// Handlers attached to the same PositionChanged event run in subscription order. Gesture
        /// changes therefore reach IntentChanged first (constructor), then the parameter update,
        /// then SetE2EPositionRule, then DisableBinauralFunctionsRule. None of these subscriptions
        /// are removed, so a second call would attach them twice.
        /// </summary>
        public void OnDependenciesResolved()
        {
            RegisterUpdateParameterRules();
            RegisterSetE2ERule();
            RegisterMonauralGestureSyncRule();
            RegisterEnableAdjustmentRules();
            RegisterUpdateSyncedE2EAdjustmentsRule();
            RegisterDisableBinauralFunctionsRule();
            RegisterEnableManualAlertByIndicatorLanguageRule();
            RegisterIsScifEnabledRules();
            RegisterIsPatientBleBlockedRules();
            // Overrides whatever enabled state the constructor left on balance functions, based
            // only on the CROS type.
            EnableBalanceControlByCrosType();
            CreateAdaptiveTuningE2ESyncRule();
            CreateDisableOfflineModeE2ESyncRule();
            // Created here rather than in the constructor because it needs the fitting
            // configuration's wireless configuration, which is only available after injection.
            if (_privateE2eContextualUiSyncEnabled != null)
            {
                _privateE2EContextualUiSyncRule = new PrivateE2EContextualUiSyncRule(_fittingConfigurationFeature.WirelessConfiguration, _crosDeviceType, _privateE2eContextualUiSyncEnabled);
            }

            // After a load, the E2E sync rules are applied again so synced values follow the
            // deserialized state.
            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
            }
        }

        /// <summary>
        /// Enabled positions are aligned with the other side before the sync links and corrections
        /// run, so those rules see the final set of selectable functions. The one-shot rules run
        /// last.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            SetBinauralEnabledPositions();
            RegisterUpdateOtherSideE2ERule();
            RegisterBinauralGestureSyncRule();
            ApplyCorrectBinaralGesturesRule();
            ApplySetE2EPositionRule();
            ApplyE2ESyncRules();
        }

        /// <summary>
        /// Only the binaural gesture sync links are disposed. The enabled-state changes made by
        /// SetBinauralEnabledPositions and CorrectBinaralGesturesRule stay as they are.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (var dependency in _binauralDependencies)
            {
                // Disposing the handle returned by DependsOn removes that link between this side's
                // gesture and the other side's.
                dependency.Dispose();
            }
            _binauralDependencies.Clear();

            // Mirrors RegisterUpdateOtherSideE2ERule: the other side's events are always detached,
            // and this side's own events only when _isPiccolo is false, matching how they were
            // attached.
            if (_updateOtherSideUserControlE2ERule != null)
            {
                _otherSideUserControlsFeature.IntentChanged -= ApplyUpdateOtherSideE2ERuleBasedOnIntent;
                _otherSideUserControlsFeature.EarToEarAdjustmentChanged -= ApplyUpdateOtherSideE2ERuleBasedOnE2EChange;
                if (!_isPiccolo)
                {
                    IntentChanged -= ApplyUpdateOtherSideE2ERuleBasedOnIntent;
                    EarToEarAdjustmentChanged -= ApplyUpdateOtherSideE2ERuleBasedOnE2EChange;
                }
                _updateOtherSideUserControlE2ERule = null;
            }
        }

        /// <summary>
        /// Overrides default volume with perceptual defaults during catalog loading when the 'default values are to be
        /// used' setting is set.
        /// </summary>
        /// <param name="catalogId">The catalog id being used.</param>
        /// <param name="isBinauralFitting"><see langword="true"/> when the device being fit is a binaural device.</param>
        public void OverridePositionsWithCatalogDefaults(int catalogId, bool isBinauralFitting)
        {
            // Only this catalog id changes anything. Any other id leaves every gesture position
            // untouched.
            if (catalogId == 102)
            {
                // Without a physical volume control on a single push button, the short press
                // defaults to Disabled. The later branches only run when that combination does not
                // hold.
                if (_circuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.None &&
                    _circuitConfiguration.SwitchType == SwitchType.SinglePushButton)
                {
                    if (Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var gestureAdjustment) &&
                        gestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.Disabled))
                    {
                        // The entry is enabled before it is assigned, so the default is selectable
                        // even if SetEnabledPositions had disabled it.
                        gestureAdjustment.PositionMap[UserControlFunction.Disabled].Enabled = true;
                        gestureAdjustment.Position = UserControlFunction.Disabled;
                    }
                }
                else if (_circuitConfiguration.SwitchType == SwitchType.SinglePushButton)
                {
                    // In a binaural fitting VolumeRightRaiseLeftLower is preferred and
                    // VolumeSprinklerDecrease is the fallback. If the map has neither, the short
                    // press is left as it was.
                    if (isBinauralFitting)
                    {
                        if (Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var gestureAdjustment))
                        {
                            if (gestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.VolumeRightRaiseLeftLower))
                            {
                                gestureAdjustment.PositionMap[UserControlFunction.VolumeRightRaiseLeftLower].Enabled = true;
                                gestureAdjustment.Position = UserControlFunction.VolumeRightRaiseLeftLower;
                            }
                            else if (gestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.VolumeSprinklerDecrease))
                            {
                                gestureAdjustment.PositionMap[UserControlFunction.VolumeSprinklerDecrease].Enabled = true;
                                gestureAdjustment.Position = UserControlFunction.VolumeSprinklerDecrease;
                            }
                        }
                    }
                    else
                    {
                        // In a monaural fitting only VolumeSprinklerDecrease is tried.
                        if (Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var gestureAdjustment) &&
                            gestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.VolumeSprinklerDecrease))
                        {
                            gestureAdjustment.PositionMap[UserControlFunction.VolumeSprinklerDecrease].Enabled = true;
                            gestureAdjustment.Position = UserControlFunction.VolumeSprinklerDecrease;
                        }
                    }
                }
                else if (_circuitConfiguration.SwitchType == SwitchType.SpringLoadedRockerSwitch)
                {
                    // A spring-loaded rocker defaults the short press to Volume when its map
                    // offers it.
                    if (Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var gestureAdjustment) &&
                        gestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.Volume))
                    {
                        gestureAdjustment.PositionMap[UserControlFunction.Volume].Enabled = true;
                        gestureAdjustment.Position = UserControlFunction.Volume;
                    }
                }

                // This runs independently of the switch-type branches above, so a CrosIT device
                // gets the transmitter short-press default as well as the receiver one.
                if (_crosDeviceType == CrosDeviceType.CrosIT && Gestures.TryGetValue(UserControlGesture.GestureShortPressTransmitter, out var transmitterGestureAdjustment) &&
                     transmitterGestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.Volume))
                {
                    transmitterGestureAdjustment.PositionMap[UserControlFunction.Volume].Enabled = true;
                    transmitterGestureAdjustment.Position = UserControlFunction.Volume;
                }
            }
        }

        /// <summary>
        /// The first key from GetPrimaryPositionDataKeysForGesture that exists in the position data
        /// supplies the reference map. For example, a short press whose data has no ShortPress key
        /// but has ShortPressUp uses ShortPressUp's map. If no key matches, the gesture keeps its
        /// current enabled states.
        /// </summary>
        private void SetEnabledPositions(IGestureAdjustment gestureAdjustment)
        {
            IPositionMap<UserControlFunction> positionMap = null;

            var positionDataKeys = GetPrimaryPositionDataKeysForGesture(gestureAdjustment.UserControlGesture);
            foreach (var key in positionDataKeys)
            {
                if (_positionDataObjects.TryGetValue(key, out var positionData))
                {
                    positionMap = positionData.PositionMap;
                    break;
                }
            }

            if (positionMap == null)
            {
                return;
            }

            foreach (var kvp in gestureAdjustment.PositionMap.ToOrderedEnumerable())
            {
                // Binaural composite directions are switched off here whatever the position data
                // says. SetBinauralEnabledPositions turns volume and tinnitus directions back on
                // when the other side also has them.
                if (kvp.Key.IsBinauralCompositeVolumeControlDirection() ||
                    kvp.Key.IsBinauralCompositeTinnitusLevelControlDirection() ||
                    kvp.Key.IsBinauralCompositeBalanceControlDirection())
                {
                    kvp.Value.Enabled = false;
                }
                else
                {
                    // Every other function is enabled exactly when the reference map contains it,
                    // so functions outside the data become unselectable.
                    kvp.Value.Enabled = positionMap.ContainsPosition(kvp.Key);
                }
            }
        }

        /// <summary>
        /// The yield order is the lookup priority used by SetEnabledPositions. Gestures not listed
        /// here yield nothing, which leaves their enabled states unchanged.
        /// </summary>
        private static IEnumerable<UserControlPositionDataKey> GetPrimaryPositionDataKeysForGesture(UserControlGesture gesture)
        {
            if (gesture == UserControlGesture.GestureShortPress)
            {
                yield return UserControlPositionDataKey.ShortPress;
                yield return UserControlPositionDataKey.ShortPressUp;
                yield return UserControlPositionDataKey.ShortPressDown;
            }
            else if (gesture == UserControlGesture.GestureExtendedPress)
            {
                yield return UserControlPositionDataKey.ExtendedPress;
                yield return UserControlPositionDataKey.ExtendedPressUp;
                yield return UserControlPositionDataKey.ExtendedPressDown;
            }
            else if (gesture == UserControlGesture.GestureTap)
            {
                yield return UserControlPositionDataKey.Tap;
            }
            else if (gesture == UserControlGesture.GestureShortPressTransmitter)
            {
                yield return UserControlPositionDataKey.ShortPressUpTransmitter;
                yield return UserControlPositionDataKey.ShortPressDownTransmitter;
            }
            else if (gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                yield return UserControlPositionDataKey.ExtendedPressUpTransmitter;
                yield return UserControlPositionDataKey.ExtendedPressDownTransmitter;
            }
            else if (gesture == UserControlGesture.GestureTapTransmitter)
            {
                yield return UserControlPositionDataKey.TapTransmitter;
            }
            else if (gesture == UserControlGesture.GestureRotate)
            {
                yield return UserControlPositionDataKey.Rotate1;
                yield return UserControlPositionDataKey.Rotate2;
            }
            else if (gesture == UserControlGesture.GestureLongPress)
            {
                yield return UserControlPositionDataKey.LongPress;
                yield return UserControlPositionDataKey.LongPressUp;
                yield return UserControlPositionDataKey.LongPressDown;
            }
        }

        /// <summary>
        /// Only gestures present on both sides are touched. A gesture missing on the other side
        /// keeps its monaural state, including its disabled composite directions.
        /// </summary>
        private void SetBinauralEnabledPositions()
        {
            if (_otherSideUserControlsFeature == null)
            {
                return;
            }

            foreach (var gestureAdjustment in Gestures.Values)
            {
                if (_otherSideUserControlsFeature.Gestures.TryGetValue(gestureAdjustment.UserControlGesture, out var otherSideGesture))
                {
                    // Composite volume and tinnitus directions are re-enabled when the other
                    // side's map contains them, whatever their enabled state there.
                    var functionsToKeepEnabledInBothDevices = gestureAdjustment.PositionMap.ToOrderedEnumerable().Where(x =>
                        (x.Key.IsBinauralCompositeVolumeControlDirection() ||
                         x.Key.IsBinauralCompositeTinnitusLevelControlDirection()) &&
                        otherSideGesture.PositionMap.ContainsPosition(x.Key));

                    foreach (var kvp in functionsToKeepEnabledInBothDevices)
                    {
                        kvp.Value.Enabled = true;
                    }

                    // Balance steps are ANDed with the other side. For example, local true and
                    // other false gives false, and local false stays false even if the other side
                    // is true.
                    var balanceStepsToMatchOtherSide = gestureAdjustment.PositionMap.ToOrderedEnumerable().Where(x =>
                        x.Key.IsBinauralCompositeBalanceControlDirection() &&
                        otherSideGesture.PositionMap.ContainsPosition(x.Key));

                    foreach (var kvp in balanceStepsToMatchOtherSide)
                    {
                        kvp.Value.Enabled &= otherSideGesture.PositionMap[kvp.Key].Enabled;
                    }

                    if (_enableMemoryE2EOnEnvironmentChangeRule == null)
                    {
                        _enableMemoryE2EOnEnvironmentChangeRule = new EnableMemoryE2EOnEnvironmentChangeRule(_fittingConfigurationFeature);
                    }
                    // Applied per matched gesture so memory E2E reflects the other side's gestures
                    // as soon as the partner is known.
                    _enableMemoryE2EOnEnvironmentChangeRule.Apply(gestureAdjustment, _otherSideUserControlsFeature);	
                }
            }
        }

        /// <summary>
        /// Both dependencies are needed because the rules write parameters through the fitting
        /// configuration and read them back after deserialization. Transmitter gestures get the
        /// rule variants built on transmitter keys.
        /// </summary>
        private void RegisterUpdateParameterRules()
        {
            if (_fittingConfigurationFeature == null || _deserializationNotifier == null)
            {
                return;
            }

            foreach (var gesture in Gestures.Values)
            {
                UpdateUserControlParmetersRuleBase updateParametersRule = null;
                UpdateGestureFromParameterRuleBase updateGestureRule = null;

                if (gesture.UserControlGesture.IsTransmitterSpecificGesture())
                {
                    CreateUpdateRulesForReceiver(gesture, out updateParametersRule, out updateGestureRule);
                }
                else
                {
                    CreateUpdateRules(gesture, out updateParametersRule, out updateGestureRule);
                }

                if (updateParametersRule == null)
                {
                    return;
                }

                // The flag is true while deserializing or while completion is being announced,
                // which lets the parameter rule tell load-time changes from user edits.
                gesture.PositionChanged += (sender, args) =>
                    updateParametersRule.Apply(_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted);
                if (gesture.EarToEarAdjustment != null)
                {
                    // E2E changes also rewrite the parameters, since the parameter rule is applied
                    // with the same flag as for gesture changes.
                    gesture.EarToEarAdjustment.PositionChanged += (sender, args) =>
                        updateParametersRule.Apply(_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted);
                }

                // After a load the reverse direction runs: the gesture is set from the
                // deserialized parameters.
                _deserializationNotifier.DeserializationCompleted += (sender, args) => updateGestureRule.Apply();
            }
        }

        /// <summary>
        /// The presence of the non-directional key (ShortPress, ExtendedPress, LongPress) selects
        /// the push-button variant; otherwise the rocker variant is used with the Up keys. The keys
        /// read with the indexer must exist, or a KeyNotFoundException is thrown.
        /// </summary>
        private void CreateUpdateRules(IGestureAdjustment gesture,
            out UpdateUserControlParmetersRuleBase updateParametersRule,
            out UpdateGestureFromParameterRuleBase updateGestureRule)
        {
            if (gesture.UserControlGesture == UserControlGesture.GestureShortPress)
            {
                if (_positionDataObjects.ContainsKey(UserControlPositionDataKey.ShortPress))
                {
                    // ExtendedPress is optional here. When it is absent, extendedPressData is null
                    // and is passed on that way.
                    _positionDataObjects.TryGetValue(UserControlPositionDataKey.ExtendedPress, out var extendedPressData);

                    updateParametersRule = new UpdatePushButtonShortPressParametersRule(_positionDataObjects, Gestures, _fittingConfigurationFeature);
                    updateGestureRule = new UpdateShortPressGestureRule(gesture, _positionDataObjects[UserControlPositionDataKey.ShortPress], extendedPressData, _fittingConfigurationFeature, _functionsWhereE2EShouldBeForcedOn);
                }
                else
                {
                    updateParametersRule = new UpdateRockerSwitchShortPressParametersRule(_positionDataObjects, Gestures, gesture.UserControlGesture, _fittingConfigurationFeature);
                    updateGestureRule = new UpdateShortPressGestureRule(gesture,
                                _positionDataObjects[UserControlPositionDataKey.ShortPressUp],
                                _positionDataObjects[UserControlPositionDataKey.ExtendedPressUp],
                                _fittingConfigurationFeature,
                                _functionsWhereE2EShouldBeForcedOn);
                }
            }
            else if (gesture.UserControlGesture == UserControlGesture.GestureExtendedPress)
            {
                if (_positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPress))
                {
                    // The last argument is true for Separate and false for Combined button
                    // behavior.
                    updateParametersRule = new UpdatePushButtonExtendedPressParametersRule(_positionDataObjects, gesture, _fittingConfigurationFeature, this.ButtonPressBehavior != ButtonPressBehavior.Combined);
                    updateGestureRule = new UpdateExtendedPressGestureRule(
                        gesture,
                        _positionDataObjects[UserControlPositionDataKey.ExtendedPress],
                        _positionDataObjects[UserControlPositionDataKey.ExtendedPressRelease],
                        _positionDataObjects[UserControlPositionDataKey.ShortPress],
                        _fittingConfigurationFeature,
                        _functionsWhereE2EShouldBeForcedOn);
                }
                else
                {
                    updateParametersRule = new UpdateRockerSwitchExtendedPressParametersRule(_positionDataObjects, gesture, _fittingConfigurationFeature, this.ButtonPressBehavior != ButtonPressBehavior.Combined);
                    updateGestureRule = new UpdateExtendedPressGestureRule(
                        gesture,
                        _positionDataObjects[UserControlPositionDataKey.ExtendedPressUp],
                        _positionDataObjects[UserControlPositionDataKey.ExtendedPressReleaseUp],
                        _positionDataObjects[UserControlPositionDataKey.ShortPressUp],
                        _fittingConfigurationFeature,
                        _functionsWhereE2EShouldBeForcedOn);
                }
            }
            else if (gesture.UserControlGesture == UserControlGesture.GestureLongPress)
            {
                if (_positionDataObjects.ContainsKey(UserControlPositionDataKey.LongPress))
                {
                    updateParametersRule = new UpdatePushButtonLongPressParameterRule(gesture, _positionDataObjects, _fittingConfigurationFeature);
                    updateGestureRule = new UpdateLongPressGestureRule(
                                gesture,
                                _positionDataObjects[UserControlPositionDataKey.LongPress],
                                _fittingConfigurationFeature,
                                _functionsWhereE2EShouldBeForcedOn);
                }
                else
                {
                    updateParametersRule = new UpdateRockerSwitchLongPressParametersRule(gesture, _positionDataObjects, _fittingConfigurationFeature);
                    updateGestureRule = new UpdateLongPressGestureRule(
                        gesture,
                        _positionDataObjects[UserControlPositionDataKey.LongPressUp],
                        _fittingConfigurationFeature,
                        _functionsWhereE2EShouldBeForcedOn);
                }
            }
            else if (gesture.UserControlGesture == UserControlGesture.GestureTap)
            {
                // Tap and Rotate have a single variant and expect Tap, or both Rotate1 and
                // Rotate2, in the position data.
                updateParametersRule = new UpdateTapParametersRule(gesture, _positionDataObjects, _fittingConfigurationFeature);
                updateGestureRule = new UpdateTapGestureRule(gesture, _positionDataObjects[UserControlPositionDataKey.Tap], _fittingConfigurationFeature, _functionsWhereE2EShouldBeForcedOn);
            }
            else if (gesture.UserControlGesture == UserControlGesture.GestureRotate)
            {
                updateParametersRule = new UpdateRotateParametersRule(gesture, _positionDataObjects, _fittingConfigurationFeature);
                updateGestureRule = new UpdateRotateGestureRule(gesture, _positionDataObjects[UserControlPositionDataKey.Rotate1], _positionDataObjects[UserControlPositionDataKey.Rotate2], _fittingConfigurationFeature, _functionsWhereE2EShouldBeForcedOn);
            }
            else
            {
                // Gestures with no matching branch get no rules, and the caller checks for the
                // null parameter rule.
                updateParametersRule = null;
                updateGestureRule = null;
            }
        }

        /// <summary>
        /// Only the short-press, extended-press and tap transmitter gestures are handled, all with
        /// rocker or tap variants built on the Transmitter keys. Any other transmitter gesture gets
        /// null rules.
        /// </summary>
        private void CreateUpdateRulesForReceiver(IGestureAdjustment gesture,
            out UpdateUserControlParmetersRuleBase updateParametersRule,
            out UpdateGestureFromParameterRuleBase updateGestureRule)
        {
            if (gesture.UserControlGesture == UserControlGesture.GestureShortPressTransmitter)
            {
                updateParametersRule = new UpdateRockerSwitchShortPressParametersRule(_positionDataObjects, Gestures, gesture.UserControlGesture, _fittingConfigurationFeature);
                updateGestureRule = new UpdateShortPressGestureRule(gesture,
                               _positionDataObjects[UserControlPositionDataKey.ShortPressUpTransmitter],
                               _positionDataObjects[UserControlPositionDataKey.ExtendedPressUpTransmitter],
                               _fittingConfigurationFeature,
                               _functionsWhereE2EShouldBeForcedOn);
            }
            else if (gesture.UserControlGesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                updateParametersRule = new UpdateRockerSwitchExtendedPressParametersRule(_positionDataObjects, gesture, _fittingConfigurationFeature, this.ButtonPressBehavior != ButtonPressBehavior.Combined);
                updateGestureRule = new UpdateExtendedPressGestureRule(
                    gesture,
                    _positionDataObjects[UserControlPositionDataKey.ExtendedPressUpTransmitter],
                    _positionDataObjects[UserControlPositionDataKey.ExtendedPressReleaseUpTransmitter],
                    _positionDataObjects[UserControlPositionDataKey.ShortPressUpTransmitter],
                    _fittingConfigurationFeature,
                    _functionsWhereE2EShouldBeForcedOn);
            }
            else if (gesture.UserControlGesture == UserControlGesture.GestureTapTransmitter)
            {
                updateParametersRule = new UpdateTapParametersRule(gesture, _positionDataObjects, _fittingConfigurationFeature);
                updateGestureRule = new UpdateTapGestureRule(gesture, _positionDataObjects[UserControlPositionDataKey.TapTransmitter], _fittingConfigurationFeature, _functionsWhereE2EShouldBeForcedOn);
            }
            else
            {
                updateParametersRule = null;
                updateGestureRule = null;
            }
        }

        /// <summary>
        /// The other side's intent and E2E changes always re-run the rule. When _isPiccolo is
        /// false, this side's own changes do as well, so edits on either ear trigger it.
        /// </summary>
        private void RegisterUpdateOtherSideE2ERule()
        {
            if (_otherSideUserControlsFeature == null)
            {
                return;
            }
            _updateOtherSideUserControlE2ERule = new UpdateOtherSideUserControlE2ERule(this, _otherSideUserControlsFeature, _isPiccolo);

            _otherSideUserControlsFeature.IntentChanged += ApplyUpdateOtherSideE2ERuleBasedOnIntent;
            _otherSideUserControlsFeature.EarToEarAdjustmentChanged += ApplyUpdateOtherSideE2ERuleBasedOnE2EChange;

            if (!_isPiccolo)
            {
                IntentChanged += ApplyUpdateOtherSideE2ERuleBasedOnIntent;
                EarToEarAdjustmentChanged += ApplyUpdateOtherSideE2ERuleBasedOnE2EChange;
            }
        }

        /// <summary>
        /// Named methods are used instead of lambdas so OnBinauralDisconnectReferences can detach
        /// exactly these handlers with -=.
        /// </summary>
        private void ApplyUpdateOtherSideE2ERuleBasedOnIntent(object sender, IntentChangedEventArgs args)
        {
            _updateOtherSideUserControlE2ERule.Apply();
        }

        private void ApplyUpdateOtherSideE2ERuleBasedOnE2EChange(object sender, E2EAdjustmentChangedEventArgs args)
        {
            _updateOtherSideUserControlE2ERule.Apply();
        }

        /// <summary>
        /// Each gesture with an E2E adjustment gets its own SetE2EPositionRule, re-applied with
        /// false when the gesture, a phone streaming mode, an environment or IsPatientBleBlocked
        /// changes.
        /// </summary>
        private void RegisterSetE2ERule()
        {
            foreach (var gesture in Gestures.Values.Where(x => x.EarToEarAdjustment != null))
            {
                var rule = new SetE2EPositionRule(gesture, _deserializationNotifier, _crosDeviceType, _fittingConfigurationFeature, _audioInputFeature, ForcesMemoryE2EForPhoneStreaming, _environmentsFeature, _firmwareConfigurationVersion, _functionsWhereE2EShouldBeForcedOn);

                gesture.PositionChanged += (sender, args) => rule.Apply(false);

                if (_audioInputFeature != null)
                {
                    foreach (var preset in _audioInputFeature.FeaturePresets.Where(x => x.Ear2EarPhoneStreamingMode != null))
                    {
                        preset.Ear2EarPhoneStreamingMode.PositionChanged += (sender, args) => rule.Apply(false);
                    }
                }

                if (_enableMemoryE2EOnEnvironmentChangeRule == null)
                {
                    // Created here if SetBinauralEnabledPositions has not done so yet; that method
                    // reuses this instance.
                    _enableMemoryE2EOnEnvironmentChangeRule = new EnableMemoryE2EOnEnvironmentChangeRule(_fittingConfigurationFeature);
                }

                if (_environmentsFeature != null)
                {
                    foreach (var environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
                    {
                        // Two handlers are attached per preset and run in order: first the memory
                        // E2E rule, which reads the partner field at event time, then the E2E
                        // position rule.
                        environmentsFeaturePreset.Environment.PositionChanged += (sender, args) => _enableMemoryE2EOnEnvironmentChangeRule.Apply(gesture, _otherSideUserControlsFeature);
                        environmentsFeaturePreset.Environment.PositionChanged += (sender, args) => rule.Apply(false);
                    }
                }

                if (_fittingConfigurationFeature.IsPatientBleBlocked != null)
                {
                    // Accessed without a null check on the feature itself, which relies on the
                    // fitting configuration being a required dependency.
                    _fittingConfigurationFeature.IsPatientBleBlocked.PositionChanged += (sender, args) => rule.Apply(false);
                }
            }
        }

        /// <summary>
        /// Short and extended press depend on each other with the shared common rule. The returned
        /// handles are discarded, so these links last for the feature's lifetime.
        /// </summary>
        private void RegisterMonauralGestureSyncRule()
        {
            if (Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var shortPress) &&
                Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out var extendedPress))
            {
                shortPress.DependsOn(extendedPress, MonauralGestureSyncRule.Common);
                extendedPress.DependsOn(shortPress, MonauralGestureSyncRule.Common);
            }
        }

        /// <summary>
        /// One rule instance serves both links. The handles are kept in _binauralDependencies so a
        /// disconnect can remove them.
        /// </summary>
        private void RegisterBinauralGestureSyncRule()
        {
            if (_otherSideUserControlsFeature == null)
            {
                return;
            }

            // The rule is told whether the ReceiverMirroring flag is set and which firmware
            // platform is in use.
            var rule = new BinauralGestureSyncRule(_mirrorChangesSuppressor,
                _connectivityCapabilities.HasFlag(ConnectivityCapabilities.ReceiverMirroring),
                _firmwareConfigurationVersion.FirmwarePlatform);

            if (Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var shortPress) &&
                _otherSideUserControlsFeature.Gestures.TryGetValue(UserControlGesture.GestureShortPress, out var otherSideShortPress))
            {
                _binauralDependencies.Add(shortPress.DependsOn(otherSideShortPress, rule));
            }

            if (Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out var extendedPress) &&
                _otherSideUserControlsFeature.Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out var otherSideExtendedPress))
            {
                _binauralDependencies.Add(extendedPress.DependsOn(otherSideExtendedPress, rule));
            }
        }

        /// <summary>
        /// Gesture and enable adjustment depend on each other in both directions, and a single
        /// instance of each rule type serves every gesture.
        /// </summary>
        private void RegisterEnableAdjustmentRules()
        {
            var setTapGestureEnableAdjustment = new SetTapGestureEnableAdjustment(_deserializationNotifier);
            var enableTapGestureRule = new EnableTapGestureRule(_deserializationNotifier);

            foreach (var gestureAdjustment in Gestures.Values.Where(x => x.EnableAdjustment != null))
            {
                gestureAdjustment.EnableAdjustment.DependsOn(gestureAdjustment, setTapGestureEnableAdjustment);
                gestureAdjustment.DependsOn(gestureAdjustment.EnableAdjustment, enableTapGestureRule);
            }
        }

        private void RegisterUpdateSyncedE2EAdjustmentsRule()
        {
            // One rule instance serves every gesture and receives the changed gesture and the
            // deserializing flag on each call.
            var rule = new UpdateSyncedE2EAdjustmentsRule(this);

            foreach (var gestureAdjustment in Gestures.Values.Where(x => x.EarToEarAdjustment != null))
            {
                gestureAdjustment.EarToEarAdjustment.PositionChanged += (sender, args) => rule.Apply(gestureAdjustment, args.IsDeserializing);
            }
        }

        private void RegisterDisableBinauralFunctionsRule()
        {
            foreach (var gestureAdjustment in Gestures.Values)
            {
                // The partner is supplied through a lambda, so the rule sees null before binaural
                // resolution or in a monaural fitting, and the current partner afterwards.
                var rule = new DisableBinauralFunctionsRule(gestureAdjustment, () => _otherSideUserControlsFeature);
                _disableBinauralFunctionsRule = rule;
                gestureAdjustment.PositionChanged += (s, args) => rule.Apply(args);
            }
        }

        private void ApplyCorrectBinaralGesturesRule()
        {
            if (_otherSideUserControlsFeature == null)
            {
                return;
            }

            // Applied once per binaural resolution; it is not subscribed to any event here.
            CorrectBinaralGesturesRule.Apply(this, _otherSideUserControlsFeature, _functionsWhereE2EShouldBeForcedOn);
        }

        /// <summary>
        /// This runs only with a partner whose wireless configuration reports IsAidPaired. Fresh
        /// rules are created and applied with true on every call, separate from the subscribed
        /// instances made in RegisterSetE2ERule.
        /// </summary>
        private void ApplySetE2EPositionRule()
        {
            if (_otherSideUserControlsFeature != null && _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                foreach (var gesture in Gestures.Values.Where(x => x.EarToEarAdjustment != null))
                {
                    var rule = new SetE2EPositionRule(gesture, _deserializationNotifier, _crosDeviceType, _fittingConfigurationFeature, _audioInputFeature, ForcesMemoryE2EForPhoneStreaming, _environmentsFeature, _firmwareConfigurationVersion, _functionsWhereE2EShouldBeForcedOn);
                    rule.Apply(true);
                }
            }
        }

        /// <summary>
        /// Rules that were never created are skipped. This runs at binaural resolution and after
        /// every completed deserialization.
        /// </summary>
        private void ApplyE2ESyncRules()
        {
            _privateE2EContextualUiSyncRule?.Apply();
            _privateE2ESyncForAdaptiveTuningEnabledRule?.Apply();
            _privateE2ESyncForDisableOfflineModeRule?.Apply();

            if (_contextualUiParametersDependOnPositionDataRules != null)
            {
                foreach (var rule in _contextualUiParametersDependOnPositionDataRules)
                {
                    rule.Apply();
                }
            }
        }

        private void CreateAdaptiveTuningE2ESyncRule()
        {
            // The rule needs the wireless configuration, so it is created in
            // OnDependenciesResolved rather than in the constructor.
            if (_privateAdaptiveTuningE2ESyncEnabled != null)
            {
                _privateE2ESyncForAdaptiveTuningEnabledRule = new PrivateE2ESyncForAdaptiveTuningEnabledRule(_fittingConfigurationFeature.WirelessConfiguration, _crosDeviceType, _privateAdaptiveTuningE2ESyncEnabled);
            }
        }

        private void CreateDisableOfflineModeE2ESyncRule()
        {
            // The rule is built only when the extended press offers OfflineMode and the device has
            // no CROS.
            if (Gestures.ContainsKey(UserControlGesture.GestureExtendedPress) &&
                Gestures[UserControlGesture.GestureExtendedPress].PositionMap.ContainsPosition(UserControlFunction.OfflineMode) &&
                _crosDeviceType == CrosDeviceType.None)
            {
                _privateE2ESyncForDisableOfflineModeRule = new PrivateE2ESyncForDisableOfflineModeRule(_fittingConfigurationFeature, _positionDataObjects);
            }
        }

        /// <summary>
        /// Function types are compared, not raw positions. Moving between two positions that map to
        /// the same type raises nothing, while moving from a Volume-type position to another type
        /// raises IntentChanged and then IsControllingVolumeChanged.
        /// </summary>
        private void Gesture_PositionChanged(object sender, PositionChangedEventArgs<UserControlFunction> args)
        {
            var oldUserControlFunctionType = args.OldPosition.ToUserControlFunctionType();
            var newUserControlFunctionType = args.NewPosition.ToUserControlFunctionType();

            if (oldUserControlFunctionType != newUserControlFunctionType)
            {
                OnIntentChanged(oldUserControlFunctionType, newUserControlFunctionType, args.IsDeserializing);
                if (oldUserControlFunctionType.Equals(UserControlFunctionType.Volume) ||
                    newUserControlFunctionType.Equals(UserControlFunctionType.Volume))
                {
                    IsControllingVolumeChanged?.Invoke(this, new IsControllingVolumeChangedEventArgs(args.IsDeserializing));
                }
            }
        }

        private void OnIntentChanged(UserControlFunctionType oldUserControlFunctionType, UserControlFunctionType newUserControlFunctionType, bool isDeserializing)
        {
            // Subscribers run before the E2E position rule below. When _isPiccolo is false, they
            // include the other-side E2E rule handler.
            IntentChanged?.Invoke(this, new IntentChangedEventArgs(oldUserControlFunctionType, newUserControlFunctionType, isDeserializing));
            // This re-applies on every intent change, but ApplySetE2EPositionRule does nothing
            // until a paired partner is known.
            ApplySetE2EPositionRule();
        }

        private void OtherSideE2EAdjustmentOnPositionChanged(UserControlOtherSideE2EFunction function)
        {
            OtherSideE2EFunctionChanged?.Invoke(this, new OtherSideE2EFunctionChangedEventArgs(function));
        }

        private void EarToEarAdjustmentOnPositionChanged(IGestureAdjustment gesture, bool isDeserializing)
        {
            EarToEarAdjustmentChanged?.Invoke(this, new E2EAdjustmentChangedEventArgs(gesture, isDeserializing));
        }

        private void RegisterEnableManualAlertByIndicatorLanguageRule()
        {
            // Without a speech language adjustment there is nothing for the manual-alert rule to
            // depend on.
            if (_indicatorsFeature?.SpeechLanguageAdjustment == null)
            {
                return;
            }

            // Only gestures whose map offers ManualAlert are linked to the speech language
            // adjustment.
            foreach (var gestureAdjustment in Gestures.Values.Where(x => x.PositionMap.ContainsPosition(UserControlFunction.ManualAlert)))
            {
                gestureAdjustment.DependsOn(_indicatorsFeature.SpeechLanguageAdjustment, EnableManualAlertByIndicatorLanguageRule.Common);
            }
        }

        private void RegisterIsScifEnabledRules()
        {
            if (_fittingConfigurationFeature?.IsScifEnabled != null)
            {
                // Only gestures whose map offers PersonalVoiceAssistant are linked to
                // IsScifEnabled.
                foreach (var gestureAdjustment in Gestures.Values.Where(x => x.PositionMap.ContainsPosition(UserControlFunction.PersonalVoiceAssistant)))
                {
                    gestureAdjustment.DependsOn(_fittingConfigurationFeature.IsScifEnabled, EnablePersonalVoiceAssistantByIsScifEnabledRule.Common);
                }
            }
        }

        private void RegisterIsPatientBleBlockedRules()
        {
            if (_fittingConfigurationFeature?.IsPatientBleBlocked != null)
            {
                // Both ends are optional: the link is made only when IsPatientBleBlocked exists
                // and IsPhoneCallContextualUIEnabled is non-null.
                IsPhoneCallContextualUIEnabled?.DependsOn(_fittingConfigurationFeature.IsPatientBleBlocked, IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule.Common);
            }
        }

        /// <summary>
        /// Every balance-control position across all gestures is set from the CROS type alone. For
        /// example, CrosIT enables them and None disables them, replacing any earlier enabled
        /// state.
        /// </summary>
        private void EnableBalanceControlByCrosType()
        {
            var enableBalance = _crosDeviceType != CrosDeviceType.None;

            foreach (var positionItem in Gestures.Values
                                                .SelectMany(g => g.PositionMap.ToOrderedEnumerable())
                                                .Where(kvp => kvp.Key.IsBalanceControl())
                                                .Select(kvp => kvp.Value))
            {
                positionItem.Enabled = enableBalance;
            }
        }

        /// <summary>
        /// Attached only when a deserialization notifier exists, and it is not detached.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            ApplyE2ESyncRules();
        }
    }
}
