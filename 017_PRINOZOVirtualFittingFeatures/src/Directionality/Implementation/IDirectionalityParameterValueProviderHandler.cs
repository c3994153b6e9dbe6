/*
 * Handles the directionality parameter value providers. It can substitute an overridden mode
 * position map, receive the provider list, subscribe to immersion and mode changes, and push
 * updated parameter values from those two adjustments.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation
{
	public interface IDirectionalityParameterValueProviderHandler
	{
		/// <summary>
		/// Takes the current mode map, a factory for building maps and the mode adjustment, and
		/// returns the map to use in its place.
		/// </summary>
		IPositionMap<DirectionalityMode> GetOverriddenDirectionalityModePositionMap(
			IPositionMap<DirectionalityMode> directionalityModePositionMap,
			IPositionMapFactory positionMapFactory,
			IAdjustment<DirectionalityMode> directionalityMode);

		void SetDirectionalityParameterProviders(IList<IParameterValueProvider> directionalityParameterValueProviders);

		void SubscribeToParameterValueChange(
			IAdjustment<bool> isImmersionDirectionalityEnabled,
			IAdjustment<DirectionalityMode> directionalityMode);

		void UpdateDirectionalityParameterValue(
			IAdjustment<bool> isImmersionDirectionalityEnabled,
			IAdjustment<DirectionalityMode> directionalityMode);
	}
}
