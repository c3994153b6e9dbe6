/*
 * Keeps each contextual-UI parameter provider in step with a gesture's main position-data value.
 * Whenever that value changes outside deserialization, Apply walks every context provider. Each
 * provider gets either a value taken from the additional-parameter mapping or the main value
 * itself. The mapping is looked up by position row and context column. A context uses a suffixed
 * forced-E2E column instead of its plain one when LE Audio E2E forcing applies to it. For
 * extended-press release keys, a DoNothing value is first read as the VolumeSyncOnly row when the
 * extended-press gesture holds a volume control.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Overwrites position of contextual ui features depending on position data value.
    /// Used to let user select E2E setting depending on gesture position and contextual ui.
    /// </summary>
    public class ContextualUiParametersDependOnPositionDataParameterValueRule
    {
        /// <summary>
        /// Appended to a context name to find the mapping column used when E2E is forced for that
        /// context.
        /// </summary>
        private readonly string _forceE2ESuffix = "_ForcedE2E" ;

        private IUserControlPositionDataWithAdditionalParameterMapping _positionData;

        private IReadOnlyCollection<UserControlFunctionType> _functionsWhereE2EShouldBeForcedOn;

        private IReadOnlyAdjustment<bool> _privateE2eContextualUiSyncEnabled;

        /// <summary>
        /// Row looked up in place of DoNothing for extended-press release keys; see
        /// GetParameterAsUserControlFunctionForMappingLookup.
        /// </summary>
        private readonly UserControlFunction _volumeControlSyncPosition = new UserControlFunction("VolumeSyncOnly");

        private readonly UserControlFunction _doNothingPosition = new UserControlFunction("DoNothing");

        private IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> _gestures;

        /// <summary>
        /// Creates a ContextualUiParametersDependOnPositionDataParameterValueRule
        /// </summary>
        public ContextualUiParametersDependOnPositionDataParameterValueRule(IUserControlPositionDataWithAdditionalParameterMapping positionData,
            IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> gestures,
            IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn,
            IReadOnlyAdjustment<bool> privateE2eContextualUiSyncEnabled)
        {
            _positionData = positionData.ThrowIfNull("positionData");
            _gestures = gestures.ThrowIfNull("gestures");
            _functionsWhereE2EShouldBeForcedOn = functionsWhereE2EShouldBeForcedOn.ThrowIfNull("functionsWhereE2EShouldBeForcedOn");
            _privateE2eContextualUiSyncEnabled = privateE2eContextualUiSyncEnabled.ThrowIfNull("privateE2eContextualUiSyncEnabled");

            // Subscribing here makes the rule react to every later main-value change; Apply can
            // also be called directly.
            _positionData.ParameterValueChanged += PositionData_ParameterValueChanged;
        }

        void PositionData_ParameterValueChanged(object sender, ParameterValueChangedEventArgs e)
        {
            // Changes made while deserializing are ignored, so loaded contextual values are not
            // overwritten.
            if (!e.IsDeserializing)
            {       
                Apply();
            }
        }

        /// <summary>
        /// Applies the rule, changing the values on the contextual adjustments.
        /// </summary>
        public void Apply()
        {
            var currentValue = _positionData.ParameterValue;

            foreach (var additionalParameterContextAndValueProvider in _positionData.AdditionalParameterValueProvidersByContext)
            {
                // The row is chosen per context, because whether DoNothing becomes VolumeSyncOnly
                // depends on the context name.
                var currentValueAsAdjustmentPosition = GetParameterAsUserControlFunctionForMappingLookup(additionalParameterContextAndValueProvider.Key, currentValue);
                var indexValue = GetContextIndexForMappingLookup(additionalParameterContextAndValueProvider.Key, currentValueAsAdjustmentPosition);

                // A value of -1 means the row is absent or the context has no column; the provider
                // then mirrors the main value unchanged.
                if (indexValue != -1)
                {
                    // An index other than -1 is only returned after ContainsPosition succeeded, so
                    // the row exists here.
                    _positionData.AdditionalParametersValuesMapping.TryGetPositionItem(currentValueAsAdjustmentPosition, out var positionItem);

                    // For example, with row VolumeSyncOnly and index 2, this writes that row's
                    // third stored value as a string.
                    additionalParameterContextAndValueProvider.Value.ParameterValue = positionItem.ParameterValues[indexValue].ToString();
                }
                else
                {
                    additionalParameterContextAndValueProvider.Value.ParameterValue = currentValue;
                }
            }
        }

        private UserControlFunction GetParameterAsUserControlFunctionForMappingLookup(string contextName, string mainParameterValue)
        {
            UserControlFunction mainParameterValueAsUserControlFunction = new UserControlFunction(mainParameterValue);
          
            // All six conditions must hold: an extended-press release key, an extended-press
            // gesture set to a volume control, a DoNothing value, and forcing active for this
            // context.
            if (_positionData.Key.IsExtendedPressGestureKey() 
                && E2EViaVolumeSyncKeys.Contains(_positionData.Key) 
                && _gestures.ContainsKey(UserControlGesture.GestureExtendedPress)
                && _gestures[UserControlGesture.GestureExtendedPress].Position.IsVolumeControl()
                && mainParameterValueAsUserControlFunction == _doNothingPosition
                && ShouldLeAudioStreamingE2EBeForcedOn(contextName))
            {
                mainParameterValueAsUserControlFunction = _volumeControlSyncPosition;
            }
            
            return mainParameterValueAsUserControlFunction;
        }

        private int GetContextIndexForMappingLookup(string contextName, UserControlFunction currentValueAsAdjustmentPosition)
        {
            // Without a matching row there is nothing to map, whatever the context.
            if (!_positionData.AdditionalParametersValuesMapping.ContainsPosition(currentValueAsAdjustmentPosition))
            {
                return -1;
            }
              
            if (ShouldLeAudioStreamingE2EBeForcedOn(contextName))
            {
                // Short press, rotate and tap keys use the forced column whenever forcing applies;
                // extended-press release keys use it only when their value was turned into
                // VolumeSyncOnly.
                if (IsE2EViaPositionKey(_positionData.Key)
                    || (E2EViaVolumeSyncKeys.Contains(_positionData.Key) && currentValueAsAdjustmentPosition == _volumeControlSyncPosition))
                {
                    var contextIndexWhereE2EIsForcedOn = string.Concat(CultureInfo.InvariantCulture, contextName, _forceE2ESuffix);
                    int parameterIndexForce = _positionData.AdditionalParametersValuesMapping.GetParameterIndex(contextIndexWhereE2EIsForcedOn);
                    // If no forced column exists, the plain context column below is used instead.
                    if (parameterIndexForce != -1)
                    {
                        return parameterIndexForce;
                    }
                }
            }

            // This can also be -1 when the mapping has no column for this context.
            return _positionData.AdditionalParametersValuesMapping.GetParameterIndex(contextName); ;
        }

        private bool ShouldLeAudioStreamingE2EBeForcedOn(string contextName)
        {
            // Forcing requires the private sync switch to be on and an LE Audio streaming or phone
            // call context. The forced-function set must also contain LeAudioMedia but not
            // PhoneCall.
            return _privateE2eContextualUiSyncEnabled.Position
                && IsLeAudioStreamingContext(contextName)
                && _functionsWhereE2EShouldBeForcedOn.Contains(UserControlFunctionType.LeAudioMedia)
                && !_functionsWhereE2EShouldBeForcedOn.Contains(UserControlFunctionType.PhoneCall);
        }

        private static bool IsLeAudioStreamingContext(string context)
        {
            return context == "#LeAudioStreamingLocalUiFeatureMap" 
                || context =="#LeAudioPhoneCallLocalUiFeatureMap";
        }

        private static bool IsE2EViaPositionKey(UserControlPositionDataKey key)
        {
            return key.IsShortPressGestureKey() 
                || key.IsRotateGestureKey()
                || key.IsTapGestureKey();
        }

        /// <summary>
        /// A new list is built on every access, so callers cannot change the key set.
        /// </summary>
        private static List<UserControlPositionDataKey> E2EViaVolumeSyncKeys => new List<UserControlPositionDataKey>
            {
            UserControlPositionDataKey.ExtendedPressRelease,
            UserControlPositionDataKey.ExtendedPressReleaseUp,
            UserControlPositionDataKey.ExtendedPressReleaseDown,
            UserControlPositionDataKey.ExtendedPressReleaseUpTransmitter,
            UserControlPositionDataKey.ExtendedPressReleaseDownTransmitter
        };
    }
}
