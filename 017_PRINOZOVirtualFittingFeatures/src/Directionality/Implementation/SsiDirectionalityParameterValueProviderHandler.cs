/*
 * Ties the beamformer's omni-channel parameter to the directionality-mode position map and to an
 * immersion-directionality on/off adjustment. GetOverriddenDirectionalityModePositionMap must run
 * first, because it caches where three named parameters sit in each position's value list and
 * those indices drive every later lookup. The provider list handed to
 * SetDirectionalityParameterProviders is read at the same indices. Changes to the omni-channel
 * value from elsewhere pass through the subscribed handler, which works out the matching mode,
 * fills the with- and without-immersion providers and sets the immersion flag.
 * UpdateDirectionalityParameterValue goes the other way, writing the selected position's values to
 * the omni-channel provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation
{
    public class SsiDirectionalityParameterValueProviderHandler : IDirectionalityParameterValueProviderHandler
    {
        /// <summary>
        /// May be null, in which case SubscribeToParameterValueChange does nothing.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<int>> _omniChannelParameterValueProvider;
        /// <summary>
        /// Set only while UpdateDirectionalityParameterValue writes the omni-channel value, so the
        /// change handler ignores the event caused by this class's own write instead of feeding it
        /// back.
        /// </summary>
        private bool _isCurrentlySettingParameterValues;
        /// <summary>
        /// Indices into each position's parameter value list. They stay 0 until
        /// GetOverriddenDirectionalityModePositionMap assigns them, and
        /// SetDirectionalityParameterProviders treats a negative value as absent.
        /// </summary>
        private int _beamFormingOmniChannelsWithoutImmersionDirIndex;
        private int _beamFormingOmniChannelsWithImmersionDirIndex;
        private int _beamFormingBetaAdaptationIndex;
        /// <summary>
        /// Filled by SetDirectionalityParameterProviders. Each stays null, or keeps an earlier
        /// value, when its index is negative or past the end of the list.
        /// </summary>
        private IParameterValueProvider _omniChannelWithoutImmersionDirParameterValueProvider;
        private IParameterValueProvider _omniChannelWithImmersionDirParameterValueProvider;
        private IParameterValueProvider _betaAdaptationEnableParameterValueProvider;

        public SsiDirectionalityParameterValueProviderHandler(
            IParameterValueProvider<IReadOnlyList<int>> omniChannelParameterValueProvider)
        {
            _omniChannelParameterValueProvider = omniChannelParameterValueProvider;
        }

        public IPositionMap<DirectionalityMode> GetOverriddenDirectionalityModePositionMap(
            IPositionMap<DirectionalityMode> directionalityModePositionMap,
            IPositionMapFactory positionMapFactory = null,
            IAdjustment<DirectionalityMode> directionalityMode = null)
        {
            // Stored in fields because the returned search function and the change handler read
            // them later, at the time they run.
            _beamFormingOmniChannelsWithoutImmersionDirIndex = directionalityModePositionMap.GetParameterIndex("#BF_OmniChannels_NoImmersionDir");
            _beamFormingOmniChannelsWithImmersionDirIndex = directionalityModePositionMap.GetParameterIndex("#BF_OmniChannels_WithImmersionDir");
            _beamFormingBetaAdaptationIndex = directionalityModePositionMap.GetParameterIndex("BF_BetaAdaptationEnable");

            // The replacement find-best-position behaviour matches on the omni-channel provider's
            // live value rather than only on the candidate values.
            return positionMapFactory.OverrideFindBestPositionBehavior(
                directionalityModePositionMap,
                CreateFindBestDirectionalityModePositionFunc(_omniChannelParameterValueProvider, directionalityMode));
        }

        public void SetDirectionalityParameterProviders(IList<IParameterValueProvider> directionalityParameterValueProviders)
        {
            // Each provider is taken only if its index is non-negative and inside the list. For
            // example, with indices 2, 5 and 7 and a list of six providers, the beta-adaptation
            // provider is not set.
            if (_beamFormingOmniChannelsWithoutImmersionDirIndex >= 0 && directionalityParameterValueProviders.Count > _beamFormingOmniChannelsWithoutImmersionDirIndex)
            {
                _omniChannelWithoutImmersionDirParameterValueProvider = directionalityParameterValueProviders[_beamFormingOmniChannelsWithoutImmersionDirIndex];
            }
            if (_beamFormingOmniChannelsWithImmersionDirIndex >= 0 && directionalityParameterValueProviders.Count > _beamFormingOmniChannelsWithImmersionDirIndex)
            {
                _omniChannelWithImmersionDirParameterValueProvider = directionalityParameterValueProviders[_beamFormingOmniChannelsWithImmersionDirIndex];
            }
            if (_beamFormingBetaAdaptationIndex >= 0 && directionalityParameterValueProviders.Count > _beamFormingBetaAdaptationIndex)
            {
                _betaAdaptationEnableParameterValueProvider = directionalityParameterValueProviders[_beamFormingBetaAdaptationIndex];
            }
        }

        public void SubscribeToParameterValueChange(
            IAdjustment<bool> isImmersionDirectionalityEnabled,
            IAdjustment<DirectionalityMode> directionalityMode)
        {
            if (_omniChannelParameterValueProvider == null)
            {
                return;
            }

            // Each call adds another handler, and nothing in this class removes it.
            _omniChannelParameterValueProvider.ParameterValueChanged += (sender, args) => 
            {
                if (_isCurrentlySettingParameterValues)
                {
                    return;
                }

                var omniChannelParamValues = _omniChannelParameterValueProvider.ParameterValue;
                // True only when the new value equals the Directional position's with-immersion
                // list. SequenceEqual compares element by element in order, so [1,2] and [2,1]
                // differ.
                var isCurrentOmniChannelsParametersWithImmersionDir = ConvertToList(directionalityMode.PositionMap[DirectionalityMode.Directional].ParameterValues[_beamFormingOmniChannelsWithImmersionDirIndex])
                    .SequenceEqual(omniChannelParamValues);
                // Despite its name, this is true when the new value equals the with-immersion list
                // of any position, not only Directional.
                var isMatchDirectionalPosition = directionalityMode.PositionMap.OrderedPositionItems.Any(
                    x => ConvertToList(x.ParameterValues[_beamFormingOmniChannelsWithImmersionDirIndex])
                        .SequenceEqual(omniChannelParamValues));

                var bestDirectionalityMode = FindBestDirectionalityModePositionFromParameterValues(
                    _omniChannelParameterValueProvider,
                    directionalityMode.PositionMap,
                    _betaAdaptationEnableParameterValueProvider.ParameterValue as IReadOnlyList<bool>);               

                // Falls back to the current position when no position matches both the
                // omni-channel value and the beta-adaptation value.
                var currentMode = bestDirectionalityMode != DirectionalityMode.None ? bestDirectionalityMode : directionalityMode.Position;

                // When the new value matched a with-immersion list, the without-immersion provider
                // receives the raw value and the with-immersion provider receives currentMode's
                // table value. Otherwise the roles swap and the raw value goes to the
                // with-immersion provider.
                if (_omniChannelWithoutImmersionDirParameterValueProvider != null)
                {
                    _omniChannelWithoutImmersionDirParameterValueProvider.ParameterValue = isMatchDirectionalPosition ? 
                        omniChannelParamValues : 
                        ConvertToList(directionalityMode.PositionMap[currentMode].ParameterValues[_beamFormingOmniChannelsWithoutImmersionDirIndex]);
                }

                if (_omniChannelWithImmersionDirParameterValueProvider != null)
                {
                    _omniChannelWithImmersionDirParameterValueProvider.ParameterValue = !isMatchDirectionalPosition ? 
                        omniChannelParamValues :
                        ConvertToList(directionalityMode.PositionMap[currentMode].ParameterValues[_beamFormingOmniChannelsWithImmersionDirIndex]);
                }
                
                // Immersion is turned on only for a with-immersion match from a position other
                // than Directional. For example, with Directional [1,2] and Adaptive [3,4] as
                // with-immersion lists, a new value [3,4] gives true, while [1,2] or an unmatched
                // [5,6] gives false.
                if (isImmersionDirectionalityEnabled != null)
                {
                    if (isMatchDirectionalPosition && !isCurrentOmniChannelsParametersWithImmersionDir)
                    {
                        isImmersionDirectionalityEnabled.Position = true;
                    }
                    else
                    {
                        isImmersionDirectionalityEnabled.Position = false;
                    }
                }
            };
        }

        public void UpdateDirectionalityParameterValue(
            IAdjustment<bool> isImmersionDirectionalityEnabled,
            IAdjustment<DirectionalityMode> directionalityMode)
        {
            // Without an immersion adjustment nothing is written, even if the mode has changed.
            if (isImmersionDirectionalityEnabled == null)
            {
                return;
            }
            
            // Takes the current position's with-immersion or without-immersion list, depending on
            // the immersion flag.
            var omniChannelsParameterValues = (isImmersionDirectionalityEnabled.Position ?
                directionalityMode.PositionMap[directionalityMode.Position].ParameterValues[_beamFormingOmniChannelsWithImmersionDirIndex] :
                directionalityMode.PositionMap[directionalityMode.Position].ParameterValues[_beamFormingOmniChannelsWithoutImmersionDirIndex]) as IReadOnlyList<object>;

            // If the provider raises ParameterValueChanged during the assignment, the handler sees
            // this flag and returns. The finally block clears it even when the assignment throws.
            _isCurrentlySettingParameterValues = true;
            try
            {
                _omniChannelParameterValueProvider.ParameterValue = ConvertToList(omniChannelsParameterValues);
            }
            finally
            {
                _isCurrentlySettingParameterValues = false;
            }
        }

        /// <summary>
        /// The returned function reads the beta-adaptation list from the candidate values at the
        /// cached index. It compares omni channels against the provider's current value, not
        /// against the candidate's own omni-channel entry.
        /// </summary>
        private Func<IPositionMap<DirectionalityMode>, IEnumerable<object>, DirectionalityMode> CreateFindBestDirectionalityModePositionFunc(
            IParameterValueProvider<IReadOnlyList<int>> omniChannelParameterValueProvider,
            IAdjustment<DirectionalityMode> directionalityMode)
        {
            return (positionMap, parameterValues) =>
            {
                parameterValues.ThrowIfNull("parameterValues");
                
                var betaAdaptationParamValues = parameterValues.AsReadOnlyList().ElementAt(_beamFormingBetaAdaptationIndex) as IReadOnlyList<bool>;
                var bestDirectionalMode = FindBestDirectionalityModePositionFromParameterValues(omniChannelParameterValueProvider, positionMap, betaAdaptationParamValues);

                // When nothing matches, the adjustment's current position is returned, so the
                // search keeps the selection instead of moving to None.
                return bestDirectionalMode != DirectionalityMode.None ? bestDirectionalMode : directionalityMode.Position;
            };
        }

        private DirectionalityMode FindBestDirectionalityModePositionFromParameterValues(
            IParameterValueProvider<IReadOnlyList<int>> omniChannelParameterValueProvider,
            IPositionMap<DirectionalityMode> positionMap,
            IReadOnlyList<bool> betaAdaptationParamValues)
        {
            // Takes the first position in map order whose with- or without-immersion omni list
            // equals the provider value and whose beta-adaptation list equals the given one.
            // FirstOrDefault gives null when no position qualifies, and that becomes None below.
            var bestDirectionalityModePos = positionMap.OrderedPositions.FirstOrDefault(pos => 
            (ConvertToList(positionMap[pos].ParameterValues[_beamFormingOmniChannelsWithImmersionDirIndex])
                .SequenceEqual(omniChannelParameterValueProvider.ParameterValue) 
                || ConvertToList(positionMap[pos].ParameterValues[_beamFormingOmniChannelsWithoutImmersionDirIndex])
                .SequenceEqual(omniChannelParameterValueProvider.ParameterValue))
                && ConvertToBoolList(positionMap[pos].ParameterValues[_beamFormingBetaAdaptationIndex])
                .SequenceEqual(betaAdaptationParamValues));

            if (bestDirectionalityModePos != null)
            {
                return bestDirectionalityModePos;
            }

            return DirectionalityMode.None;
        }

        /// <summary>
        /// Position values are stored as lists of object. These helpers cast and convert them to
        /// typed lists so SequenceEqual can compare them with typed provider values.
        /// </summary>
        private static IReadOnlyList<int> ConvertToList<T>(T input) where T : class
        {
            return (input as IReadOnlyList<object>).ConvertToTypedEnumerable<int>().ToList();
        }

        private static IReadOnlyList<bool> ConvertToBoolList<T>(T input) where T : class
        {
            return (input as IReadOnlyList<object>).ConvertToTypedEnumerable<bool>().ToList();
        }        
    }
}
