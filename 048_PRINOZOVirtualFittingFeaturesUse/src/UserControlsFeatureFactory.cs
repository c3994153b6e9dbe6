/*
 * Builds the user-controls feature from the feature data stored under the "User Controls" key.
 * IsComponentSupportedFor only checks that this key is present. CreateComponent then reads
 * capability strings and builds position data and adjustments through the context's position map
 * factory and adjustment factory. Position data is built before the gesture adjustments, because a
 * gesture gets an adjustment only when its position data exists. Each optional adjustment comes
 * back null when its position map is absent. For Kind devices with a Plus product profile, the tap
 * position map data is changed in place before anything else is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.UserControls.Implementation;

namespace PRINOZO.VirtualFitting.Features.UserControls.Factory
{
    /// <summary>
    /// The factory for creation of a <see cref="UserControlsFeature" /> component. 
    /// </summary>
    public class UserControlsFeatureFactory : FeatureFactory
    {
        #region Fields

        /// <summary>
        /// Key into the context's feature data dictionary. Support is decided by whether this key
        /// is present, and CreateComponent indexes the dictionary with it directly, so
        /// CreateComponent relies on IsComponentSupportedFor having returned true for the same
        /// context.
        /// </summary>
        private const string UserControlsFeatureDataKey = "User Controls";

        /// <summary>
        /// Appended to a gesture's position map key to look up that gesture's optional bool
        /// ear-to-ear map. The gesture's ToString form followed by this suffix also names the
        /// resulting adjustment.
        /// </summary>
        private const string EarToEarSuffix = "EarToEar";

        /// <summary>
        /// Appended to a gesture's position map key to look up its optional bool enable map. Only
        /// owner-side gesture adjustments get an enable adjustment; transmitter copies always
        /// receive null.
        /// </summary>
        private const string EnableSuffix = "Enable";

        /// <summary>
        /// Used both as the position map key and as the adjustment name for tap sensitivity. Tap
        /// sensitivity is the only optional adjustment here that is read from a string-based map
        /// typed to an enum.
        /// </summary>
        private const string TapSensitivityAdjustmentKey = "TapSensitivity";

        /// <summary>
        /// Used only to form other-side adjustment names. The position map itself is looked up by
        /// the function's string key without this suffix.
        /// </summary>
        private const string OtherSideE2ESuffix = "OtherSideEarToEarFunction";

        // Transmitter UserControl's position maps are handled in the UserControlPositionData class
        // based on the transmitter-specific suffix added to the gesture key (e.g. GestureRotate${SuffixRemoteTxLeft}) 
        private const string Transmitter = "Transmitter";
        /// <summary>
        /// Bool position map key for the T2 remote adjustment, also reused as that adjustment's
        /// name.
        /// </summary>
        private const string T2RemoteAdjustmentKey = "IsTouchToneRemoteControlEnabled";
        /// <summary>
        /// Adjustment data key that must exist for Kind Plus profiles. Its position map values
        /// receive the extra PersonalVoiceAssistant entry.
        /// </summary>
        private const string GestureTapAdjustmentDataKey = "GestureTap";
        /// <summary>
        /// Only its presence in the adjustment data is checked. On 3-state button systems, that
        /// presence switches the extended press header label to the medium press string key.
        /// </summary>
        private const string GestureLongPressDataKey = "GestureLongPress";
        /// <summary>
        /// Position value added to the tap map for Kind Plus profiles. The add happens only when no
        /// existing value already has this position, so repeated calls do not stack duplicates.
        /// </summary>
        private const string PersonalVoiceAssistant = "PersonalVoiceAssistant";
        /// <summary>
        /// Bool position map key for the private adaptive tuning E2E sync adjustment, also used as
        /// its name.
        /// </summary>
        private const string PrivateAdaptiveTuningE2ESet = "PrivateAdaptiveTuningE2ESet";

        /// <summary>
        /// Mapping map key used for Piccolo position data on keys that are not
        /// transmitter-specific. It is read only when additional '#' parameters exist.
        /// </summary>
        private const string NormalUiContextToOtherUiContextsMapping = "NormalUiContextToOtherUiContextsMapping";
        /// <summary>
        /// Mapping map key used instead of the normal one when the position data key is
        /// transmitter-specific.
        /// </summary>
        private const string NormalWiCrosTxContextToOtherUiContextsMapping = "NormalWiCrosTxContextToOtherUiContextsMapping";
        /// <summary>
        /// Bool position map key for the private E2E contextual UI sync adjustment. The adjustment
        /// is built first in CreateComponent and also given to the feature.
        /// </summary>
        private const string E2eContextualUiSyncEnable = "E2eContextualUiSyncEnable";

        // For bug fix v1.23 support being able to force E2E to be on for an arbitrary set of functions.
        // (the reason we don't just do this for all functions is because some need to have E2E forced on,
        // and some others need to have it forced off in all cases)
        private const string UserControlsForceE2ECapabilityData = "ForceE2EForUserControlFunctionTypes"; // e.g. "MemoryE2E,VolumeE2E"
        /// <summary>
        /// Capability whose value must parse as a T2RemoteControlType name or number. A present but
        /// unparseable value makes CreateComponent throw NotSupportedException.
        /// </summary>
        private const string SupportedT2RemoteTypeCapabilityData = "SupportedT2RemoteType";

        /// <summary>
        /// Set only through the constructor. It enables the product-profile check that injects the
        /// PersonalVoiceAssistant position into the tap map.
        /// </summary>
        private readonly bool _isKindDevice;
        /// <summary>
        /// When true, SupportedUserControlGestures yields only GestureTap, so no other gesture can
        /// get an adjustment regardless of the data.
        /// </summary>
        private readonly bool _restrictToTapAdjustments;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControlsFeatureFactory"/> class.
        /// </summary>
        /// <param name="isKindDevice">True if this device is a Kind device, false otherwise.</param>
        /// <param name="restrictToTapAdjustments">Limits UserControl features to Tap Detection in new styling. <see cref="UserControlsFeature"/></param>
        public UserControlsFeatureFactory(bool isKindDevice = false, bool restrictToTapAdjustments = false)
        {
            _isKindDevice = isKindDevice;
            _restrictToTapAdjustments = restrictToTapAdjustments;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an enumerable of <see cref="UserControlGesture" /> objects based on capability
        /// </summary>
        private IEnumerable<UserControlGesture> SupportedUserControlGestures
        {
            // An iterator, so the flag is read each time it is enumerated. Unrestricted, it yields
            // five gestures with tap last; restricted, it yields tap alone.
            get
            {
                if (!_restrictToTapAdjustments)
                {
                    yield return UserControlGesture.GestureShortPress;
                    yield return UserControlGesture.GestureExtendedPress;
                    yield return UserControlGesture.GestureRotate;
                    yield return UserControlGesture.GestureLongPress;

                }
                yield return UserControlGesture.GestureTap;
            }
        }

        /// <summary>
        /// A fixed list of six functions, independent of instance state.
        /// CreateOtherSideE2EAdjustments keeps only those with a matching bool position map.
        /// </summary>
        private static IEnumerable<UserControlOtherSideE2EFunction> SupportedOtherSideE2EFunctions
        {
            get
            {
                yield return UserControlOtherSideE2EFunction.AccessoryStreamStartStop;
                yield return UserControlOtherSideE2EFunction.Memory;
                yield return UserControlOtherSideE2EFunction.Mute;
                yield return UserControlOtherSideE2EFunction.TinnitusLevel;
                yield return UserControlOtherSideE2EFunction.Volume;
                yield return UserControlOtherSideE2EFunction.PowerOff;
            }
        }

        #endregion

        #region FeatureFactory overrides

        /// <summary>
        /// The interface type this factory produces, not the concrete UserControlsFeature returned
        /// by CreateComponent.
        /// </summary>
        public override Type ComponentType => typeof(IUserControlsFeature);

        /// <summary>
        /// Throws when the context is null. It tests only whether the key exists, not what value is
        /// stored under it.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            ObjectExtensions.ThrowIfNull(context, nameof(context));

            // Null featureData implies that the feature shouldn't be created.
            return context.FeatureDataDictionary.ContainsKey(UserControlsFeatureDataKey);
        }

        /// <summary>
        /// Does not null-check the context itself. Every later step reads the feature data fetched
        /// below, so the key must already be known to exist.
        /// </summary>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            var positionMapFactory = context.PositionMapFactory;
            var presetConfiguration = context.PresetConfiguration;
            var adjustmentFactory = context.AdjustmentFactory;

            var featureData = context.FeatureDataDictionary[UserControlsFeatureDataKey];

            var categorizedLogger = context.Logger.BindCategory("UserControlsFeatureFactory");

            // True when the firmware platform is Tortuga or later by IsAtLeast. This flag only
            // affects the extended press header label in CreateGestureAdjustments.
            var is3StateButtonSystem = context.FirmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Tortuga);

            // The profile must start with Q, R, S, T or U and end with Plus, both
            // case-insensitive. A profile such as "r5plus" matches, while "V Plus" or "Q5" does
            // not. A matching profile without GestureTap adjustment data throws rather than
            // falling back.
            if (this._isKindDevice)
            {
                // Special hack for the Q, R, S, T, and U Plus to keep using the adjustment for preset 4,
                // but ignore the capability value and hard-code the supported functions. 
                // This will not display the Personal Voice Assistant option and will only validate tap adjustments. 
                if ((context.HearingAidConfiguration.ProductProfile.StartsWith("Q", StringComparison.OrdinalIgnoreCase)
                    || context.HearingAidConfiguration.ProductProfile.StartsWith("R", StringComparison.OrdinalIgnoreCase)
                    || context.HearingAidConfiguration.ProductProfile.StartsWith("S", StringComparison.OrdinalIgnoreCase)
                    || context.HearingAidConfiguration.ProductProfile.StartsWith("T", StringComparison.OrdinalIgnoreCase)
                    || context.HearingAidConfiguration.ProductProfile.StartsWith("U", StringComparison.OrdinalIgnoreCase))
                    && context.HearingAidConfiguration.ProductProfile.EndsWith("Plus", StringComparison.OrdinalIgnoreCase))
                {
                    if (!featureData.AdjustmentDataDictionary.TryGetValue(GestureTapAdjustmentDataKey, out var adjustmentData))
                    {
                        throw new NotSupportedException("This device does not support Tap UserControl");
                    }

                    // Both levels are guarded before the values list is read and possibly
                    // extended. The list belongs to the feature data, so the added entry is also
                    // seen by every later position map built from it in this call.
                    adjustmentData.PositionMapData.ThrowIfNull(nameof(adjustmentData.PositionMapData));
                    adjustmentData.PositionMapData.Values.ThrowIfNull(nameof(adjustmentData.PositionMapData.Values));

                    var positionMapDataValues = adjustmentData.PositionMapData.Values;
                    // All returns true on an empty list, so an empty tap map also receives the
                    // PersonalVoiceAssistant entry. Its label and parameter values are left null.
                    if (positionMapDataValues.All(p => p.Position != PersonalVoiceAssistant))
                    {
                        positionMapDataValues.Add(new PositionMapDataValue()
                        {
                            LabelStringKey = null,
                            ParameterValues = null,
                            Position = PersonalVoiceAssistant
                        });
                    }
                }
            }

            // Stays empty when the capabilities are null or the key is missing. The set is passed
            // to the position data builder and to the feature as the functions where E2E is forced
            // on.
            var userControlsForceE2ECapability = new HashSet<UserControlFunctionType>();
            if (featureData.Capabilities != null && featureData.Capabilities.ContainsKey(UserControlsForceE2ECapabilityData))
            {
                // Split on commas only. Each piece goes to Enum.TryParse, which, in this overload,
                // is case-sensitive on names and also accepts numeric text.
                var userControlFunctionTypeStrings = featureData.Capabilities[UserControlsForceE2ECapabilityData].Split(',');

                foreach (var userControlFunctionTypeString in userControlFunctionTypeStrings)
                {
                    // A piece that does not parse is skipped without error, and a repeated name
                    // collapses in the HashSet. For example, "A,B,A,zz" yields at most two
                    // members, and only if A and B are enum names.
                    if (Enum.TryParse(userControlFunctionTypeString, out UserControlFunctionType userControlFunctionType))
                    {
                        userControlsForceE2ECapability.Add(userControlFunctionType);
                    }
                }
            }

            // Zero is the result when capabilities are null or the capability is absent. Only a
            // present but unparseable value reaches the throw below.
            T2RemoteControlType t2RemoteControlType = 0;
            if (featureData.Capabilities != null
                && featureData.Capabilities.TryGetValue(SupportedT2RemoteTypeCapabilityData, out var remoteTypeCapability)
                && !Enum.TryParse(remoteTypeCapability, out t2RemoteControlType))
            {
                throw new NotSupportedException($"An unsupported T2 remote type was provided. Value: {remoteTypeCapability}");
            }

            // The same CROS receiver check that CreatePositionData uses to admit
            // transmitter-specific keys. Because of this, the receiver branch in
            // CreateGestureAdjustments lines up with the transmitter position data that exists.
            var isReceiver = context.HearingAidConfiguration.CrosDeviceType.IsCrosReceiver();

            // Built before the position data because CreatePositionData takes it as an argument.
            // The same instance is later handed to the feature.
            var privateE2ESet = CreatePrivateE2eContextualUiSyncEnabledAdjustment(
                positionMapFactory: positionMapFactory,
                featureData: featureData,
                presetConfiguration: presetConfiguration,
                adjustmentFactory: adjustmentFactory,
                categorizedLogger: categorizedLogger);

            // Must run before CreateGestureAdjustments: a gesture whose required keys are missing
            // from this dictionary gets no adjustment at all.
            var positionDataObjects = CreatePositionData(featureData, presetConfiguration, positionMapFactory, context, userControlsForceE2ECapability, privateE2ESet);

            var gestureAdjustmentObjects = CreateGestureAdjustments(
                positionMapFactory,
                presetConfiguration,
                featureData,
                adjustmentFactory,
                isReceiver,
                categorizedLogger,
                positionDataObjects,
                is3StateButtonSystem);

            var otherSideE2EAdjustmentObjects = CreateOtherSideE2EAdjustments(
                positionMapFactory,
                featureData,
                presetConfiguration,
                adjustmentFactory,
                categorizedLogger);

            var tapSensitivityAdjustment = CreateTapSensitivityAdjustment(
                    positionMapFactory: positionMapFactory,
                    featureData: featureData,
                    presetConfiguration: presetConfiguration,
                    adjustmentFactory: adjustmentFactory,
                    categorizedLogger: categorizedLogger);

            // True only when the capability exists and bool.TryParse reads it as true, which it
            // does case-insensitively, so "True" and "true" both count. Null capabilities, a
            // missing key or text like "yes" all give false.
            var forcesMemoryE2EForPhoneStreaming = (featureData.Capabilities != null
                                                    && featureData.Capabilities.TryGetValue(
                                                        "ForcesMemoryE2EForPhoneStreaming", out string forcesMemoryE2EForPhoneStreamingValue)
                                                    && bool.TryParse(forcesMemoryE2EForPhoneStreamingValue, out bool forcesMemoryE2EForPhoneStreamingBoolean))
                                                   && forcesMemoryE2EForPhoneStreamingBoolean;

            var t2RemoteAdjustment = CreateT2RemoteAdjustment(
                positionMapFactory: positionMapFactory,
                featureData: featureData,
                presetConfiguration: presetConfiguration,
                adjustmentFactory: adjustmentFactory,
                categorizedLogger: categorizedLogger);

            var privateAdaptiveTuningE2ESet = CreatePrivateAdaptiveTuningE2ESyncEnabledAdjustment(
                positionMapFactory: positionMapFactory,
                featureData: featureData,
                presetConfiguration: presetConfiguration,
                adjustmentFactory: adjustmentFactory,
                categorizedLogger: categorizedLogger);

            var phoneCallContextualUiEnabled = CreatePhoneCallContextualUIEnabledAdjustment(
                positionMapFactory: positionMapFactory,
                featureData: featureData,
                presetConfiguration: presetConfiguration,
                adjustmentFactory: adjustmentFactory,
                categorizedLogger: categorizedLogger);

            // Passed through unchanged. Every optional adjustment above may be null here, and the
            // feature receives it as is.
            CircuitConfiguration circuitConfiguration = context.HearingAidConfiguration.CircuitConfiguration;

            return new UserControlsFeature(
                gestures: gestureAdjustmentObjects,
                otherSideE2EAdjustments: otherSideE2EAdjustmentObjects,
                positionDataObjects: positionDataObjects,
                tapSensitivityAdjustment: tapSensitivityAdjustment,
                crosDeviceType: context.HearingAidConfiguration.CrosDeviceType,
                forcesMemoryE2EForPhoneStreaming: forcesMemoryE2EForPhoneStreaming,
                t2RemoteAdjustment: t2RemoteAdjustment,
                isPiccolo: context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(),
                connectivityCapabilities: context.HearingAidConfiguration.ConnectivityCapabilities,
                firmwareConfigurationVersion: context.FirmwareConfigurationVersion,
                circuitConfiguration: circuitConfiguration,
                functionsWhereE2EShouldBeForcedOn: userControlsForceE2ECapability,
                supportedT2RemoteType: t2RemoteControlType,
                privateAdaptiveTuningE2ESyncEnabled: privateAdaptiveTuningE2ESet,
                phoneCallContextualUIEnabled: phoneCallContextualUiEnabled,
                privateE2eContextualUiSyncEnabled: privateE2ESet);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create Gesture Adjustments
        /// </summary>
        private IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> CreateGestureAdjustments(
                                                                                                     IPositionMapFactory positionMapFactory,
                                                                                                     IPresetConfiguration presetConfiguration,
                                                                                                     FeatureData featureData,
                                                                                                     IAdjustmentFactory adjustmentFactory,
                                                                                                     bool isReceiver,
                                                                                                     ICategorizedLogger categorizedLogger,
                                                                                                     Dictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
                                                                                                     bool is3StateButtonSystem)
        {
            // For each supported gesture, the function map is looked up by the gesture's string
            // key. An entry is added only if that map exists and DoesPositionDataExist agrees. The
            // ear-to-ear and enable maps are optional and give null adjustments when absent.
            var gestureAdjustments = new Dictionary<UserControlGesture, IGestureAdjustment>();

            foreach (var userControlGesture in SupportedUserControlGestures)
            {
                var positionMapFunctionKey = (string)userControlGesture;
                var positionMapFunction = positionMapFactory.CreateStringBasedPositionMapIfExists<UserControlFunction>(featureData, positionMapFunctionKey, presetConfiguration);

                if (positionMapFunction != null && DoesPositionDataExist(userControlGesture, positionDataObjects, isReceiver))
                {
                    // The adjustment is named by the gesture key alone. The E2E, enable and
                    // transmitter variants below add suffixes, so each adjustment name stays
                    // distinct.
                    var functionAdjustment = adjustmentFactory.CreateAdjustment(positionMapFunction, nameof(IUserControlsFeature), positionMapFunctionKey, categorizedLogger);

                    var positionMapE2EKey = positionMapFunctionKey + EarToEarSuffix;
                    var positionMapE2E = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, positionMapE2EKey, presetConfiguration);
                    IAdjustment<bool> e2eAdjustment = null;
                    if (positionMapE2E != null)
                    {
                        e2eAdjustment = adjustmentFactory.CreateAdjustment(positionMapE2E, nameof(IUserControlsFeature), FormattableString.Invariant($"{userControlGesture}{EarToEarSuffix}"), categorizedLogger);
                    }

                    var positionMapEnableKey = positionMapFunctionKey + EnableSuffix;
                    var positionMapEnable = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, positionMapEnableKey, presetConfiguration);
                    IAdjustment<bool> enableAdjustment = null;
                    if (positionMapEnable != null)
                    {
                        enableAdjustment = adjustmentFactory.CreateAdjustment(positionMapEnable, nameof(IUserControlsFeature), FormattableString.Invariant($"{userControlGesture}{EnableSuffix}"), categorizedLogger);
                    }

                    // The && conditions bind before ?:, so the whole conjunction is the test. For
                    // example, on a Tortuga-or-later device with GestureLongPress data, the
                    // extended press gets "UserControl_GestureMediumPress"; any other case uses
                    // the gesture's own string key.
                    var headerLabelKey = is3StateButtonSystem &&
                                         featureData.AdjustmentDataDictionary.ContainsKey(GestureLongPressDataKey) &&
                                         (string)userControlGesture == (string)UserControlGesture.GestureExtendedPress ? "UserControl_GestureMediumPress" : UserControlGestureExtensions.StringKey(userControlGesture);

                    var gestureAdjustment = new GestureAdjustment(
                        userControlGesture: new UserControlGesture(userControlGesture),
                        gestureAdjustment: functionAdjustment,
                        earToEarAdjustment: e2eAdjustment,
                        enableAdjustment: enableAdjustment,
                        catStringKeyOverride: headerLabelKey);

                    // Assigned through the indexer, so a second gesture with an equal key would
                    // replace the first instead of throwing.
                    gestureAdjustments[gestureAdjustment.UserControlGesture] = gestureAdjustment;

                    // Receivers also get a transmitter entry, keyed by the gesture string plus
                    // "Transmitter". It is built from the same function and E2E position map
                    // objects as the owner entry but carries different adjustment names.
                    if (isReceiver)
                    {
                        // Create Adjustments for the Transmitter section of the UserControlDetailSettingsModel
                        var functionAdjustmentForTx = adjustmentFactory.CreateAdjustment(positionMapFunction, nameof(IUserControlsFeature), (string)userControlGesture + Transmitter, categorizedLogger);

                        IAdjustment<bool> e2eAdjustmentForTx = null;
                        if (positionMapE2E != null)
                        {
                            e2eAdjustmentForTx = adjustmentFactory.CreateAdjustment(positionMapE2E, nameof(IUserControlsFeature), FormattableString.Invariant($"{userControlGesture}{Transmitter}{EarToEarSuffix}"), categorizedLogger);
                        }

                        // The transmitter entry has no enable adjustment and no header label
                        // override. Only its function and ear-to-ear adjustments differ from null.
                        var gestureAdjustmentForTx = new GestureAdjustment(
                            userControlGesture: new UserControlGesture((string)userControlGesture + Transmitter),
                            gestureAdjustment: functionAdjustmentForTx,
                            earToEarAdjustment: e2eAdjustmentForTx,
                            enableAdjustment: null,
                            catStringKeyOverride: null);

                        gestureAdjustments[gestureAdjustmentForTx.UserControlGesture] = gestureAdjustmentForTx;
                    }
                }
            }

            return gestureAdjustments;
        }

        /// <summary>
        /// Decides which position data keys a gesture needs. Short, extended and long press accept
        /// either the plain key or its Up variant, while rotate needs both Rotate1 and Rotate2. On
        /// receivers, short press, extended press and tap need their Transmitter key instead.
        /// Rotate and long press ignore isReceiver, and any other gesture returns false.
        /// </summary>
        private static bool DoesPositionDataExist(
                                                  UserControlGesture userControlGesture,
                                                  Dictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
                                                  bool isReceiver)
        {
            bool doesPositionDataExist = false;
            var userControlKey = (string)userControlGesture;
            if (userControlKey == (string)UserControlGesture.GestureShortPress && !isReceiver)
            {
                // Check if owner has Short Press position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.ShortPress) ||
                                        positionDataObjects.ContainsKey(UserControlPositionDataKey.ShortPressUp);
            }
            else if (userControlKey == (string)UserControlGesture.GestureShortPress && isReceiver)
            {
                // Check if owner has Short Press Transmitter position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.ShortPressUpTransmitter);
            }
            else if (userControlKey == (string)UserControlGesture.GestureExtendedPress && !isReceiver)
            {
                // Check if owner  has Extended Press position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPress) ||
                                        positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPressUp);
            }
            else if (userControlKey == (string)UserControlGesture.GestureExtendedPress && isReceiver)
            {
                // Check if owner has Extended Press Transmitter position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPressUpTransmitter);
            }
            else if (userControlKey == (string)UserControlGesture.GestureTap && !isReceiver)
            {
                // Check if owner has Tap position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.Tap);
            }
            else if (userControlKey == (string)UserControlGesture.GestureTap && isReceiver)
            {
                // Check if owner has Tap Transmitter position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.TapTransmitter);
            }
            else if (userControlKey == (string)UserControlGesture.GestureRotate)
            {
                // Check if owner has Rotate position data (Both, Rotate.RotateAndPress.1 and Rotate.RotateAndPress.2 required).
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.Rotate1) &&
                                        positionDataObjects.ContainsKey(UserControlPositionDataKey.Rotate2);
            }
            else if (userControlKey == (string)UserControlGesture.GestureLongPress)
            {
                // Check if owner has Long Press position data.
                doesPositionDataExist = positionDataObjects.ContainsKey(UserControlPositionDataKey.LongPress) ||
                                        positionDataObjects.ContainsKey(UserControlPositionDataKey.LongPressUp);
            }

            // For example, a receiver whose dictionary has Tap but not TapTransmitter returns
            // false for GestureTap. In that case neither the owner nor the transmitter tap
            // adjustment is created.
            return doesPositionDataExist;
        }

        /// <summary>
        /// Builds a bool adjustment for each supported other-side function that has a position map.
        /// Functions without one are simply missing from the dictionary rather than mapped to null,
        /// so the result can be empty.
        /// </summary>
        private static Dictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> CreateOtherSideE2EAdjustments(
                                                                                                                    IPositionMapFactory positionMapFactory,
                                                                                                                    FeatureData featureData,
                                                                                                                    IPresetConfiguration presetConfiguration,
                                                                                                                    IAdjustmentFactory adjustmentFactory,
                                                                                                                    ICategorizedLogger categorizedLogger)
        {
            var otherSideE2EAdjustments = new Dictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>>();

            foreach (UserControlOtherSideE2EFunction otherSideE2EFunction in SupportedOtherSideE2EFunctions)
            {
                var positionMapKey = (string)otherSideE2EFunction;

                // Some versions of the tuning standard do not have position maps for the "other side"
                // e2e syncing, but we still want the feature to work using the defaults.
                var positionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, positionMapKey, presetConfiguration);

                if (positionMap != null)
                {
                    var adjustment = adjustmentFactory.CreateAdjustment(positionMap, nameof(IUserControlsFeature), FormattableString.Invariant($"{otherSideE2EFunction}{OtherSideE2ESuffix}"), categorizedLogger);

                    otherSideE2EAdjustments[otherSideE2EFunction] = adjustment;
                }
            }

            return otherSideE2EAdjustments;
        }

        /// <summary>
        /// Walks every position data key. A transmitter-specific key is included only on CROS
        /// receivers, and only when adjustment data exists under its ParameterHolderKey. The
        /// Piccolo or legacy builder is chosen per firmware platform, and the result is keyed by
        /// the position data key.
        /// </summary>
        private static Dictionary<UserControlPositionDataKey, IUserControlPositionData> CreatePositionData(
                                                                                                           FeatureData featureData,
                                                                                                           IPresetConfiguration presetConfiguration,
                                                                                                           IPositionMapFactory positionMapFactory,
                                                                                                           FeatureFactoryContext context,
                                                                                                           IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn,
                                                                                                           IReadOnlyAdjustment<bool> privateE2eContextualUiSyncEnabled)
        {
            // Holds the CROS receiver check, the same test as isReceiver in CreateComponent, so
            // both methods agree on when transmitter keys apply.
            var isKnobTransmitter = context.HearingAidConfiguration.CrosDeviceType.IsCrosReceiver();

            var userControlPositionDataItems = new Dictionary<UserControlPositionDataKey, IUserControlPositionData>();

            foreach (var key in UserControlPositionDataKey.AllKeys)
            {
                if (!key.IsTransmitterSpecificGestureKey() || isKnobTransmitter)
                {
                    // The inclusion test uses ParameterHolderKey. The builders then choose a
                    // separate position map key, which may fall back to the hearing-aid-only key.
                    if (featureData.AdjustmentDataDictionary.TryGetValue(key.ParameterHolderKey, out var adjustmentData))
                    {
                        // The parameter definitions will contain up to two parameters: one Portal Parameter and an
                        // "additional" parameter that supports part sync contextual UI
                        var parameterDefinitions = adjustmentData.PositionMapData.ParameterDefinitions;

                        IUserControlPositionData pos;
                        if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
                        {
                            pos = CreatePiccoloPositionData(featureData, presetConfiguration, positionMapFactory, context, key, parameterDefinitions);
                        }
                        else
                        {
                            pos = CreateLegacyPositionData(featureData, presetConfiguration, positionMapFactory, context, key, parameterDefinitions);
                        }

                        userControlPositionDataItems[key] = pos;
                    }
                }
            }

            return userControlPositionDataItems;
        }

        /// <summary>
        /// Splits the parameter definitions into one portal parameter and any '#'-prefixed
        /// additional ones. The portal parameter backs the main value provider. Each additional
        /// definition gets its own provider, stored under its leading '#' token, and the position
        /// map comes from a CROS-type-specific key with a fallback.
        /// </summary>
        private static IUserControlPositionData CreatePiccoloPositionData(
                                                                          FeatureData featureData,
                                                                          IPresetConfiguration presetConfiguration,
                                                                          IPositionMapFactory positionMapFactory,
                                                                          FeatureFactoryContext context,
                                                                          UserControlPositionDataKey key,
                                                                          IEnumerable<PositionMapDataParameter> parameterDefinitions)
        {
            // The parameter definitions will contain up to two parameters: one Portal Parameter and an
            // "additional" parameter that supports part sync contextual UI
            var portalParameter = ParameterIdentifier.Parse(parameterDefinitions.First(x => !x.ParameterName.StartsWith("#", StringComparison.Ordinal)).ParameterName);

            // A deferred LINQ query, so it is evaluated again both by the foreach and by Any
            // below, each time over the same definitions.
            var defaultAdditionalParameterDefinitions = parameterDefinitions
                                                       .Where(x => x.ParameterName.StartsWith("#", StringComparison.Ordinal));

            var defaultPortalParameterValueProvider = context.ParameterValueProviderFactory.CreateParameterValueProvider<string>(portalParameter, default, false);
            var positionData = new UserControlPositionData(key, defaultPortalParameterValueProvider, portalParameter);

            var additionalParameterValueProvidersByContext = new Dictionary<string, IParameterValueProvider<string>>();

            foreach (var additionalParameterDefinition in defaultAdditionalParameterDefinitions)
            {
                // Now parse "#<UiContext.Instance.OtherUiContext>.<ParameterName>.<DefaultValue>"
                // e.g. #1001.FMMemory.ProgramNumber.3
                var parameterNameParts = additionalParameterDefinition.ParameterName.Split('.');

                var otherUiContext = parameterNameParts[0];
                var otherUiContextName = otherUiContext.TrimStart('#');

                var parameter = parameterNameParts[1];

                var parameterIdentifier = new ParameterIdentifier(otherUiContextName, parameter);
                var parameterValueProvider = context.ParameterValueProviderFactory.CreateParameterValueProvider<string>(parameterIdentifier, default, false);

                // Dictionary.Add throws ArgumentException if two additional definitions share the
                // same leading token.
                additionalParameterValueProvidersByContext.Add(otherUiContext, parameterValueProvider);
            }

            positionData.AdditionalParameterValueProvidersByContext = additionalParameterValueProvidersByContext;

            // The mapping is assigned only when at least one '#' definition exists. Because the
            // lookup uses IfExists, the assigned mapping can still be null when the feature data
            // lacks that key.
            if (defaultAdditionalParameterDefinitions.Any())
            {

                var normalUiContextToOtherUiContextsMappingKey = key.IsTransmitterSpecificGestureKey() ? NormalWiCrosTxContextToOtherUiContextsMapping : NormalUiContextToOtherUiContextsMapping;
                var mappingPositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<UserControlFunction>(featureData, normalUiContextToOtherUiContextsMappingKey, presetConfiguration);

                positionData.AdditionalParametersValuesMapping = mappingPositionMap;
            }

            // Transmitter-specific keys use their TransmitterKey, and all others use the key for
            // the device's CROS type.
            var positionMapKey = key.IsTransmitterSpecificGestureKey()
                                     ? key.TransmitterKey
                                     : key.GetMelverexKeyForCrosType(context.HearingAidConfiguration.CrosDeviceType);

            // Fallback in case CROS type specific position data is not found.
            // For some firmware variants, CROS Left/Right can be incorrectly parsed but only Normal is present, or when
            // a hearing aid is moved between CROS/no-CROS.
            if (!featureData.AdjustmentDataDictionary.ContainsKey(positionMapKey))
            {
                // The fallback also applies to a missing TransmitterKey. The non-IfExists call
                // below is made with whichever key results, even if the fallback key is absent
                // too.
                positionMapKey = key.GetMelverexKeyForCrosType(CrosDeviceType.HearingAidOnly);
            }

            positionData.PositionMap = positionMapFactory.CreateStringBasedPositionMap<UserControlFunction>(featureData, positionMapKey, presetConfiguration);

            return positionData;
        }

        /// <summary>
        /// Parses every parameter definition, '#'-prefixed ones included, into identifiers in their
        /// listed order, and gives them all to a single SSI value provider. It sets no additional
        /// context providers and no mapping, but selects the position map key with the same CROS
        /// fallback as the Piccolo builder.
        /// </summary>
        private static IUserControlPositionData CreateLegacyPositionData(
                                                                         FeatureData featureData,
                                                                         IPresetConfiguration presetConfiguration,
                                                                         IPositionMapFactory positionMapFactory,
                                                                         FeatureFactoryContext context,
                                                                         UserControlPositionDataKey key,
                                                                         IEnumerable<PositionMapDataParameter> parameterDefinitions)
        {
            var parameterIdentifiers = parameterDefinitions.Select(x => ParameterIdentifier.Parse(x.ParameterName)).ToList();
            var defaultSsiUserControlParameterValueProvider = new SsiUserControlPositionParameterValueProvider(context.ParameterValueProviderFactory, parameterIdentifiers);
            var positionData = new SsiUserControlPositionData(key, defaultSsiUserControlParameterValueProvider);

            var positionMapKey = key.IsTransmitterSpecificGestureKey()
                                     ? key.TransmitterKey
                                     : key.GetMelverexKeyForCrosType(context.HearingAidConfiguration.CrosDeviceType);

            // Fallback in case CROS type specific position data is not found.
            // For some firmware variants, CROS Left/Right can be incorrectly parsed but only Normal is present, or when
            // a hearing aid is moved between CROS/no-CROS.
            if (!featureData.AdjustmentDataDictionary.ContainsKey(positionMapKey))
            {
                positionMapKey = key.GetMelverexKeyForCrosType(CrosDeviceType.HearingAidOnly);
            }

            positionData.PositionMap = positionMapFactory.CreateStringBasedPositionMap<UserControlFunction>(featureData, positionMapKey, presetConfiguration);

            return positionData;
        }

        /// <summary>
        /// Returns null when no TapSensitivity map exists. The feature receives that null directly.
        /// </summary>
        private static IAdjustment<TapSensitivity> CreateTapSensitivityAdjustment(
                                                                                  IPositionMapFactory positionMapFactory,
                                                                                  FeatureData featureData,
                                                                                  IPresetConfiguration presetConfiguration,
                                                                                  IAdjustmentFactory adjustmentFactory,
                                                                                  ICategorizedLogger categorizedLogger)
        {
            var positionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<TapSensitivity>(featureData, TapSensitivityAdjustmentKey, presetConfiguration);
            if (positionMap != null)
            {
                return adjustmentFactory.CreateAdjustment(positionMap, nameof(IUserControlsFeature), TapSensitivityAdjustmentKey, categorizedLogger);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the bool T2 remote map is absent. This is independent of the
        /// SupportedT2RemoteType capability parsed in CreateComponent.
        /// </summary>
        private static IAdjustment<bool> CreateT2RemoteAdjustment(
                                                                  IPositionMapFactory positionMapFactory,
                                                                  FeatureData featureData,
                                                                  IPresetConfiguration presetConfiguration,
                                                                  IAdjustmentFactory adjustmentFactory,
                                                                  ICategorizedLogger categorizedLogger)
        {
            var positionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, T2RemoteAdjustmentKey, presetConfiguration);
            if (positionMap != null)
            {
                return adjustmentFactory.CreateAdjustment(positionMap, nameof(IUserControlsFeature), T2RemoteAdjustmentKey, categorizedLogger);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when no bool map exists under the private adaptive tuning key. Otherwise
        /// the adjustment is named by that same key.
        /// </summary>
        private static IAdjustment<bool> CreatePrivateAdaptiveTuningE2ESyncEnabledAdjustment(
                                                                                             IPositionMapFactory positionMapFactory,
                                                                                             FeatureData featureData,
                                                                                             IPresetConfiguration presetConfiguration,
                                                                                             IAdjustmentFactory adjustmentFactory,
                                                                                             ICategorizedLogger categorizedLogger)
        {
            var positionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, PrivateAdaptiveTuningE2ESet, presetConfiguration);
            if (positionMap != null)
            {
                return adjustmentFactory.CreateAdjustment(positionMap, nameof(IUserControlsFeature), PrivateAdaptiveTuningE2ESet, categorizedLogger);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The same literal string serves as both the position map key and the adjustment name.
        /// Changing one without the other would separate the lookup from the name.
        /// </summary>
        private static IAdjustment<bool> CreatePhoneCallContextualUIEnabledAdjustment(
                                                                                      IPositionMapFactory positionMapFactory,
                                                                                      FeatureData featureData,
                                                                                      IPresetConfiguration presetConfiguration,
                                                                                      IAdjustmentFactory adjustmentFactory,
                                                                                      ICategorizedLogger categorizedLogger)
        {
            var positionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, "IsPhoneCallContextualUIEnabled", presetConfiguration);
            if (positionMap != null)
            {
                return adjustmentFactory.CreateAdjustment(positionMap, nameof(IUserControlsFeature), "IsPhoneCallContextualUIEnabled", categorizedLogger);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the E2E contextual UI sync map is absent. CreateComponent passes the
        /// result both to CreatePositionData and to the feature.
        /// </summary>
        private static IAdjustment<bool> CreatePrivateE2eContextualUiSyncEnabledAdjustment(
                                                                                           IPositionMapFactory positionMapFactory,
                                                                                           FeatureData featureData,
                                                                                           IPresetConfiguration presetConfiguration,
                                                                                           IAdjustmentFactory adjustmentFactory,
                                                                                           ICategorizedLogger categorizedLogger)
        {
            var positionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, E2eContextualUiSyncEnable, presetConfiguration);
            if (positionMap != null)
            {
                return adjustmentFactory.CreateAdjustment(positionMap, nameof(IUserControlsFeature), E2eContextualUiSyncEnable, categorizedLogger);
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
