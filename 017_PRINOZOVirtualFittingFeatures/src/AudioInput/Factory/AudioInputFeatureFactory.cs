 /*
  * Builds the audio input feature from the configuration block stored under
  * AudioInputFeatureDataKey. IsComponentSupportedFor only accepts a context whose feature data
  * holds that block, and CreateComponent then relies on it being there. From that block,
  * CreateComponent builds three position maps for each product preset, three maps that cover the
  * whole feature, and a calculator for the streaming shaping vectors. It passes all of them,
  * together with the Piccolo platform flag, into AudioInputFeature. The signal configuration map
  * gets its own best-position lookup, which blanks string-valued inputs before matching.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using PRINOZO.Common.ComponentFramework.Data;
 using PRINOZO.Common.Definition.FirmwareStructures;
 using PRINOZO.Common.Extensions.System;
 using PRINOZO.TeldeLia.Definition.ProductStructures;
 using PRINOZO.VirtualFitting.ComponentFramework.Data;
 using PRINOZO.VirtualFitting.Features.AudioInput.Implementation;
 using PRINOZO.VirtualFitting.Features.Framework;
 using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
 using PRINOZO.VirtualFitting.Features.Framework.Data;
 using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
 using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
 using FormattableString = System.FormattableString;
 
 namespace PRINOZO.VirtualFitting.Features.AudioInput.Factory
 {
     /// <summary>
     /// Creates the Audio Input feature from a feature configuration.
     /// </summary>
     public class AudioInputFeatureFactory : FeatureFactory
     {
         /// <summary>
         /// The feature data key.
         /// </summary>
         public const string AudioInputFeatureDataKey = "Audio Input Configuration";
 
         /// <summary>
         /// The adjustment values key.
         /// </summary>
         public const string E2ECoilAndPhoneMicrophoneAttenuationKey = "Ear2EarCoilAndPhoneMicrophoneAttenuation";
 
         /// <summary>
         /// The ear-to-ear phone streaming mode key.
         /// </summary>
         public const string E2EPhoneStreamingModeKey = "Ear2EarPhoneStreamingMode";
 
         /// <summary>
         /// The key for defining the signal configuration mode (Left Streaming, Right Streaming, etc.)
         /// </summary>
         public const string SignalConfigurationKey = "SignalConfiguration";
 
         /// <summary>
         /// Keys into the feature data's adjustment entries that only this factory reads; each one
         /// is looked up by exact string.
         /// </summary>
         private const string GmrPresetIndexKey = "GiantMagnetoresistancePresetIndex";
         private const string AtrEventKey = "AutomaticTelephoneResponseEvent";
         private const string TelephoneReleaseTimeKey = "TelephoneReleaseTime";
         private const string StreamingMicShapingParameterHolderKey = "StreamingMicShapingVectorParameterHolder";
         private const string StreamingStreamShapingParameterHolderKey = "StreamShapingVectorParameterHolder";
 
         /// <summary>
         /// Whether or not this factory supports the given component context.
         /// </summary>
         /// <param name="context">The feature factory context.</param>
         /// <returns>Whether or not this factory supports the given component context.</returns>
         public override bool IsComponentSupportedFor(FeatureFactoryContext context)
         {
             // Rejects a null context by throwing before any dictionary access.
             context.ThrowIfNull(nameof(context));
             // A true result is what makes the direct indexing of this key in CreateComponent
             // succeed.
             return context.FeatureDataDictionary.ContainsKey(AudioInputFeatureDataKey);
         }
 
         /// <summary>
         /// Gets the type of the component.
         /// </summary>
         public override Type ComponentType => typeof(IAudioInputFeature);
 
         /// <summary>
         /// Creates the feature.
         /// </summary>
         /// <param name="context">The feature factory context.</param>
         /// <returns>Instance of the component.</returns>
         public override object CreateComponent(FeatureFactoryContext context)
         {
             // Null check first, because every later step reads members of the context.
             context.ThrowIfNull(nameof(context));
 
             var adjustmentFactory = context.AdjustmentFactory;
             var presetConfiguration = context.PresetConfiguration;
             var productPresets = presetConfiguration.ProductPresets;
             // Worked out once and shared by the feature and the shaping calculator;
             // GetFeaturePresets repeats the same check for its presets.
             var isPiccoloOrNewer = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
 
             // Indexed directly, so the key is expected to be present, as IsComponentSupportedFor
             // checks.
             var featureData = context.FeatureDataDictionary[AudioInputFeatureDataKey];
 
             // One preset object for each product preset index, each carrying its own per-preset
             // position maps.
             var featurePresets = GetFeaturePresets(
                     context,
                     productPresets,
                     featureData,
                     adjustmentFactory);
 
             // Feature-wide maps built without a preset index, unlike the per-preset ones in
             // GetFeaturePresets.
             var gmrMemoryBankIndexMap = GetGmrMemoryIndexPositionMap(
                 featureData,
                 presetConfiguration,
                 context.PositionMapFactory);
 
             var automaticTelephoneResponseEventMap = GetAutoPhoneResponseEventPositionMap(
                 featureData,
                 presetConfiguration,
                 context.PositionMapFactory);
 
             // may be null
             var telephoneReleaseTimeMap = GetTelephoneReleaseTimePosMap(
                 context.HearingAidConfiguration,
                 featureData,
                 presetConfiguration,
                 context.PositionMapFactory);
 
             // Whether targets are assumed not to change comes from the factory options and is
             // passed through to the calculator unchanged.
             var streamingInputShapingVectorCalculator = GetStreamingInputShapingVectorCalculator(
                 context,
                 featureData,
                 context.FactoryOptions.AudioInput.AssumeTargetsDoNotChange,
                 isPiccoloOrNewer);
 
             // A null telephone release time map is passed along as it is, so AudioInputFeature
             // receives it either way.
             return new AudioInputFeature(
                 featurePresets,
                 gmrMemoryBankIndexMap,
                 automaticTelephoneResponseEventMap,
                 telephoneReleaseTimeMap,
                 adjustmentFactory,
                 context.PositionMapFactory,
                 presetConfiguration,
                 context.Logger,
                 streamingInputShapingVectorCalculator,
                 isPiccoloOrNewer);
         }
 
         /// <summary>
         /// Collects read-only value providers and their quantization bounds for the streaming
         /// microphone shaping parameter and the stream shaping parameters. Either group stays
         /// empty or null when its adjustment key is absent, and the calculator is still created.
         /// </summary>
         private static IStreamingInputShapingVectorCalculator GetStreamingInputShapingVectorCalculator(
             FeatureFactoryContext context,
             FeatureData audioInputFeatureData,
             bool assumeTargetsDoNotChange,
             bool isPiccolo)
         {
             // Parameter names in the position map data may carry a leading '#', which is stripped
             // before lookup; TrimStart removes every leading '#', so "##Gain" becomes "Gain".
             char[] trimStartChars = { '#' };
             // Null until the microphone key is found. Its bounds stay null as well on platforms
             // other than Piccolo.
             IParameterValueProvider<IEnumerable<double>> streamingMicParameterValueProvider = null;
             IReadOnlyList<double> streamingMicParameterMinValues = null, streamingMicParameterMaxValues = null;
             var streamingStreamParameterValueProviders = new List<IParameterValueProvider<IEnumerable<double>>>();
             IReadOnlyList<double> streamingStreamParameterMinValues = null, streamingStreamParameterMaxValues = null;
 
             // The microphone shaping vector is described by the first parameter definition only.
             if (audioInputFeatureData.AdjustmentDataDictionary.ContainsKey(StreamingMicShapingParameterHolderKey))
             {
                 var streamingMicPositionMapDataParameter = audioInputFeatureData
                     .AdjustmentDataDictionary[StreamingMicShapingParameterHolderKey]?.PositionMapData
                     ?.ParameterDefinitions?.FirstOrDefault()?.ParameterName.TrimStart(trimStartChars);
                 // Bounds for the microphone parameter are looked up only on Piccolo; elsewhere
                 // the calculator receives null minimum and maximum lists.
                 if (isPiccolo)
                 {
                     // A missing bound stops feature creation with an InvalidOperationException
                     // that names the parameter.
                     if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue(
                             streamingMicPositionMapDataParameter,
                             out streamingMicParameterMinValues))
                     {
                         throw new InvalidOperationException(FormattableString.Invariant(
                             $"Could not find minimum values for {streamingMicPositionMapDataParameter}"));
                     }
 
                     if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(
                             streamingMicPositionMapDataParameter,
                             out streamingMicParameterMaxValues))
                     {
                         throw new InvalidOperationException(FormattableString.Invariant(
                             $"Could not find maximum values for {streamingMicPositionMapDataParameter}"));
                     }
                 }
 
                 // Read-only, and without snapping, so the calculator sees the raw stored values.
                 streamingMicParameterValueProvider = context.ParameterValueProviderFactory
                     .CreateParameterValueProvider<IEnumerable<double>>(
                         streamingMicPositionMapDataParameter,
                         ParameterPermission.ReadOnly,
                         snapToNearestQuantizedValue: false);
             }
 
             // Unlike the microphone branch, the stream branch looks up bounds on every platform,
             // not only Piccolo.
             if (audioInputFeatureData.AdjustmentDataDictionary.ContainsKey(StreamingStreamShapingParameterHolderKey))
             {
                 // A null definition list skips the branch and leaves the provider list empty and
                 // the bounds null.
                 var streamingStreamParameters = audioInputFeatureData
                     .AdjustmentDataDictionary[StreamingStreamShapingParameterHolderKey]?.PositionMapData
                     ?.ParameterDefinitions;
                 if (streamingStreamParameters != null)
                 {
                     // Bounds come from the first definition only and are used for every stream
                     // parameter. For example, with definitions "#A" and "#B", only A's minimum
                     // and maximum are fetched.
                     var firstStreamingStreamParameterValueProvider = ParameterIdentifier.Parse(
                         streamingStreamParameters.First().ParameterName.TrimStart(trimStartChars));
                     if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue(
                             firstStreamingStreamParameterValueProvider,
                             out streamingStreamParameterMinValues))
                     {
                         throw new InvalidOperationException(FormattableString.Invariant(
                             $"Could not find minimum values for {firstStreamingStreamParameterValueProvider}"));
                     }
 
                     if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(
                             firstStreamingStreamParameterValueProvider,
                             out streamingStreamParameterMaxValues))
                     {
                         throw new InvalidOperationException(FormattableString.Invariant(
                             $"Could not find maximum values for {firstStreamingStreamParameterValueProvider}"));
                     }
 
                     // One read-only, non-snapping provider for each definition, added in
                     // definition order, so the provider list lines up with the map's parameter
                     // order.
                     streamingStreamParameters.Select(x => x.ParameterName.TrimStart(trimStartChars)).ToList()
                         .ForEach(x => streamingStreamParameterValueProviders.Add(context.ParameterValueProviderFactory
                             .CreateParameterValueProvider<IEnumerable<double>>(
                                 x,
                                 ParameterPermission.ReadOnly,
                                 snapToNearestQuantizedValue: false)));
                 }
             }
 
             // Stream inputs are passed before microphone inputs, each with its own bounds.
             return new StreamingInputShapingVectorCalculator(
                 streamingStreamParameterValueProviders,
                 streamingStreamParameterMinValues,
                 streamingStreamParameterMaxValues,
                 streamingMicParameterValueProvider,
                 streamingMicParameterMinValues,
                 streamingMicParameterMaxValues,
                 context.Logger,
                 isPiccolo,
                 assumeTargetsDoNotChange);
         }
 
         /// <summary>
         /// Builds presets in the order the product preset collection enumerates them; the list is
         /// sized up front to that count.
         /// </summary>
         private static List<IAudioInputFeaturePreset> GetFeaturePresets(
             FeatureFactoryContext context,
             IReadOnlyCollection<int> productPresets,
             FeatureData audioInputContext,
             IAdjustmentFactory adjustmentFactory)
         {
             // Same platform test as in CreateComponent, evaluated again here for each call.
             var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
             var featurePresets = new List<IAudioInputFeaturePreset>(productPresets.Count);
             foreach (var productPreset in productPresets)
             {
                 // Each of the three maps below is built with this preset's index, so every preset
                 // can map to different parameter positions.
                 var microphoneAttenuationPositionMap = GetMicrophoneAttenuationPositionMap(
                     audioInputContext,
                     context.PresetConfiguration,
                     productPreset,
                     context.PositionMapFactory);
                 var e2EPhoneStreamingModePositionMap = GetPrivateE2EPhoneStreamingModePositionMap(
                     audioInputContext,
                     context.PresetConfiguration,
                     productPreset,
                     context.PositionMapFactory);
                 var signalConfigurationPosMap = GetSignalConfigurationPosMap(
                     audioInputContext,
                     context.PresetConfiguration,
                     productPreset,
                     context.PositionMapFactory);
                 // Any of the three maps may be null when its key is absent from the feature data;
                 // the preset is built with whatever was returned.
                 var featurePreset = new AudioInputFeaturePreset(
                     microphoneAttenuationPositionMap,
                     e2EPhoneStreamingModePositionMap,
                     signalConfigurationPosMap,
                     productPreset,
                     adjustmentFactory,
                     isPiccolo,
                     context.Logger);
                 featurePresets.Add(featurePreset);
             }
 
             return featurePresets;
         }
 
         /// <summary>
         /// String-based map from stored parameter values to attenuation levels for one preset.
         /// </summary>
         private static IPositionMap<TelecoilAndMicrophoneAttenuationLevel>
             GetMicrophoneAttenuationPositionMap(
                 FeatureData context,
                 IPresetConfiguration presetConfiguration,
                 int presetIndex,
                 IPositionMapFactory positionMapFactory)
         {
             return positionMapFactory.CreateStringBasedPositionMapIfExists<TelecoilAndMicrophoneAttenuationLevel>(
                 context,
                 E2ECoilAndPhoneMicrophoneAttenuationKey,
                 presetConfiguration,
                 presetIndex);
         }
 
         /// <summary>
         /// Same construction as the attenuation map, keyed by E2EPhoneStreamingModeKey.
         /// </summary>
         private static IPositionMap<PhoneStreamingMode> GetPrivateE2EPhoneStreamingModePositionMap(
             FeatureData context,
             IPresetConfiguration presetConfiguration,
             int presetIndex,
             IPositionMapFactory positionMapFactory)
         {
             return positionMapFactory.CreateStringBasedPositionMapIfExists<PhoneStreamingMode>(
                 context,
                 E2EPhoneStreamingModeKey,
                 presetConfiguration,
                 presetIndex);
         }
 
         /// <summary>
         /// Integer-valued map without a preset index, so one map serves every preset.
         /// </summary>
         private static IPositionMap<int> GetGmrMemoryIndexPositionMap(
             FeatureData context,
             IPresetConfiguration presetConfiguration,
             IPositionMapFactory positionMapFactory)
         {
             return positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(
                 context,
                 GmrPresetIndexKey,
                 presetConfiguration);
         }
 
         /// <summary>
         /// String-based event map shared by all presets, since no preset index is given.
         /// </summary>
         private static IPositionMap<AutomaticTelephoneResponseEvent> GetAutoPhoneResponseEventPositionMap(
             FeatureData context,
             IPresetConfiguration presetConfiguration,
             IPositionMapFactory positionMapFactory)
         {
             return positionMapFactory.CreateStringBasedPositionMapIfExists<AutomaticTelephoneResponseEvent>(
                 context,
                 AtrEventKey,
                 presetConfiguration);
         }
 
         /// <summary>
         /// Returns null unless the feature data defines the release time entry and the circuit
         /// reports GMR. For example, a circuit without GMR yields null even when the key is
         /// present.
         /// </summary>
         private static IPositionMap<TelephoneReleaseTime> GetTelephoneReleaseTimePosMap(
             IHearingAidConfiguration hearingAidConfiguration,
             FeatureData featureData,
             IPresetConfiguration presetConfiguration,
             IPositionMapFactory positionMapFactory)
         {
             // The key check comes first, so the circuit configuration is read only when the key
             // exists.
             if (!featureData.AdjustmentDataDictionary.ContainsKey(TelephoneReleaseTimeKey)
                 || !hearingAidConfiguration.CircuitConfiguration.HasGmr)
             {
                 return null;
             }
 
             // Uses the non-IfExists creation method, because the key's presence was already
             // checked above.
             return positionMapFactory.CreateStringBasedPositionMap<TelephoneReleaseTime>(
                 featureData,
                 TelephoneReleaseTimeKey,
                 presetConfiguration);
         }
 
         /// <summary>
         /// Returns null when the signal configuration entry is absent. Otherwise it returns the
         /// map wrapped so that best-position searches go through
         /// SignalConfigurationFindBestPositionOverride.
         /// </summary>
         private static IPositionMap<SignalConfigurationMode> GetSignalConfigurationPosMap(
             FeatureData context,
             IPresetConfiguration presetConfiguration,
             int presetIndex,
             IPositionMapFactory positionMapFactory)
         {
             var unwrappedPositionMap = positionMapFactory
                 .CreateStringBasedPositionMapIfExists<SignalConfigurationMode>(
                     context,
                     SignalConfigurationKey,
                     presetConfiguration,
                     presetIndex);
 
             // The null case is passed through without wrapping; the cast only makes both branches
             // of the conditional the same type.
             return unwrappedPositionMap is null
                        ? (IPositionMap<SignalConfigurationMode>)unwrappedPositionMap
                        : positionMapFactory?.OverrideFindBestPositionBehavior<SignalConfigurationMode>(
                            unwrappedPositionMap,
                            SignalConfigurationFindBestPositionOverride);
         }
 
         /// <summary>
         /// Replacement for the map's default best-position search. It replaces every
         /// string-sequence value with nulls and then uses the shared common search on the adjusted
         /// values.
         /// </summary>
         private static SignalConfigurationMode SignalConfigurationFindBestPositionOverride(
             IPositionMap<SignalConfigurationMode> positionMap,
             IEnumerable<object> parameterValues)
         {
             // GetParameterValues will fetch Left/Right microphone parameter even though it's not used to determine signal config mode.
             // So, default to none and assign only if the microphone parameter contains 'valid' values.
             // For some reason if it's Enumerable.Empty<object>() it won't fetch the parameters, so must be an enumarable with 1 item that fails when processed.
             var parameterValuesList = parameterValues.AsList();
 
             // The values are changed in place by index, so positions line up with the map's
             // parameter definitions.
             for (var i = 0; i < parameterValuesList.Count(); i++)
             {
                 // Only string-sequence values are changed; any other value type is passed on
                 // unchanged.
                 if (parameterValuesList[i] is IEnumerable<string> stringValue)
                 {
                     // Keeps the sequence length but blanks every element; for example, the values
                     // "L" and "R" become null and null.
                     parameterValuesList[i] = stringValue.Select<string, string>(x => null);
                 }
             }
 
             // The standard matching then runs on the adjusted list, so the blanked entries cannot
             // decide which position is chosen.
             return PositionMap<SignalConfigurationMode>.FindBestPositionForValuesCommon(positionMap, parameterValuesList);
         }
     }
 }
