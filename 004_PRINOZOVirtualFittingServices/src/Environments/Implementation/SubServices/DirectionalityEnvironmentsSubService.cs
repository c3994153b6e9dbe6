/*
 * Sets the directionality adjustments of a target preset when its environment changes. A fixed
 * table gives many environments their own default mode, and any other environment takes the mode
 * of the star-normal preset. That mode is then fitted to the adjustment's position map, and it is
 * overridden by the other side's mode when only the other side is in TelecoilLoop. The chosen mode
 * decides whether directionality-plus is forced off and disabled, or enabled and copied from
 * star-normal. Immersion directionality is forced off outside Normal, and the DNN settings of the
 * preset are reset.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
	public class DirectionalityEnvironmentsSubService : EnvironmentsSubServiceBase
	{
		/// <summary>
		/// Environments listed here get a fixed default whatever star-normal holds; an environment
		/// not listed, such as Normal, falls through to the star-normal mode in
		/// GetDefaultDirectionalityMode.
		/// </summary>
		private static readonly Dictionary<EnvironmentName, DirectionalityMode> _absoluteDirectionalityModePositions =
			new Dictionary<EnvironmentName, DirectionalityMode>
			{
				{ EnvironmentName.Crowd, DirectionalityMode.Adaptive },
				{ EnvironmentName.Restaurant, DirectionalityMode.Adaptive },
				{ EnvironmentName.SmallGroup, DirectionalityMode.Adaptive },
				{ EnvironmentName.Television, DirectionalityMode.Adaptive },
				{ EnvironmentName.Theatre, DirectionalityMode.Adaptive },
				{ EnvironmentName.Traffic, DirectionalityMode.Adaptive },
				{ EnvironmentName.MaskMode, DirectionalityMode.Directional },

				{ EnvironmentName.AutomaticTelecoil, DirectionalityMode.Omni },
				{ EnvironmentName.AutomaticTelephone, DirectionalityMode.Omni },
				{ EnvironmentName.Disabled, DirectionalityMode.Omni },
				{ EnvironmentName.Music, DirectionalityMode.Omni },
				{ EnvironmentName.Mute, DirectionalityMode.Omni },
				{ EnvironmentName.NormalOffset0db, DirectionalityMode.Omni },
				{ EnvironmentName.NormalOffsetMinus6db, DirectionalityMode.Omni },
				{ EnvironmentName.NormalOffsetMinus40db, DirectionalityMode.Omni },
				{ EnvironmentName.Outdoors, DirectionalityMode.Omni },
				{ EnvironmentName.ReceiveStreamingFromAcoustic, DirectionalityMode.Omni },
				{ EnvironmentName.ReceiveStreamingFromNonAcoustic, DirectionalityMode.Omni },
				{ EnvironmentName.Streaming, DirectionalityMode.Omni },
				{ EnvironmentName.Telecoil, DirectionalityMode.Omni },
				{ EnvironmentName.TelecoilLoop, DirectionalityMode.Omni },
				{ EnvironmentName.Telephone, DirectionalityMode.Omni }
			};

		[NeedsDependency]
		private readonly IDirectionalityFeature _directionalityFeature;

		/// <summary>
		/// Optional binaural partner; when absent this field stays null and every other-side lookup
		/// yields null through the ?. chains.
		/// </summary>
		[NeedsBinauralDependency(Required = false)]
		private readonly IDirectionalityFeature _otherSideDirectionalityFeature;

		/// <summary>
		/// Ordering constraint: this sub-service must run after the frequency translation
		/// sub-service.
		/// </summary>
		public override IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(FrequencyTranslationEnvironmentsSubService) };

		public static DirectionalityMode GetDefaultDirectionalityMode(EnvironmentName environment, IPositionMap<DirectionalityMode> directionalityModePositionMap,
			DirectionalityMode starNormalDirectionalityMode = null, EnvironmentName otherSideEnvironment = null, DirectionalityMode otherSideDirectionalityMode = null)
		{
			// When the environment is not in the table and no star-normal mode was given, null is
			// returned, meaning there is no default.
			if (!_absoluteDirectionalityModePositions.TryGetValue(environment, out var defaultMode))
			{
				if (starNormalDirectionalityMode == null)
					return null;

				defaultMode = starNormalDirectionalityMode;
			}

			//For any adaptive mode adjustments that don't support Adaptive, we need to change to Omni for mask based environments (traffic) otherwise Dynamic
			if (defaultMode == DirectionalityMode.Adaptive
				&& !directionalityModePositionMap.ContainsPosition(defaultMode))
			{
				// Traffic falls back to Omni and every other environment falls back to Dynamic;
				// for example, Restaurant on a map without Adaptive ends as Dynamic.
				var alternate = environment == EnvironmentName.Traffic ? DirectionalityMode.Omni : DirectionalityMode.Dynamic;
				defaultMode = directionalityModePositionMap.ContainsPosition(DirectionalityMode.Adaptive) ? DirectionalityMode.Adaptive : alternate;
			}

			// Overrides everything above: when the other side is in TelecoilLoop and this side is
			// not, this side copies the other side's mode. Both other-side values must be
			// non-null, so fittings without a partner skip this step.
			if (otherSideEnvironment != null && otherSideDirectionalityMode != null && environment != EnvironmentName.TelecoilLoop && otherSideEnvironment == EnvironmentName.TelecoilLoop)
				defaultMode = otherSideDirectionalityMode;

			return defaultMode;
		}

		/// <summary>
		/// Omni or Directional force directionality-plus to false; any other mode, or null, returns
		/// null, which makes ApplyEnvironmentChanges enable it and copy the star-normal value.
		/// </summary>
		public static bool? GetDefaultDirectionalityPlusValue(DirectionalityMode targetDirectionalityMode)
		{
			if (targetDirectionalityMode != null && targetDirectionalityMode.IsAnyOf(DirectionalityMode.Omni, DirectionalityMode.Directional))
				return false;

			return null;
		}

		/// <summary>
		/// Only Normal returns null, which keeps the star-normal immersion value; every other
		/// environment forces false.
		/// </summary>
		public static bool? GetDefaultImmersionDirectionalityValue(EnvironmentName targetEnvironment)
		{
			if (targetEnvironment != EnvironmentName.Normal)
				return false;

			return null;
		}

		public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
		{
			//Get the environment for this side...
			var targetEnvironment = GetEnvironmentAdjustment(targetPresetIndex).Position;
			var targetDirectionalityAdjustment = GetDirectionalityAdjustment(targetPresetIndex);

			if (targetDirectionalityAdjustment != null)
			{
				// Reads the star-normal directionality without a null check, so the star-normal
				// preset must have the adjustment whenever the target preset does.
				var defaultMode = GetDefaultDirectionalityMode(targetEnvironment, targetDirectionalityAdjustment.PositionMap,
					GetDirectionalityAdjustment(starNormalPresetIndex).Position,
					GetEnvironmentAdjustment(targetPresetIndex, false)?.Position,
					GetDirectionalityAdjustment(targetPresetIndex, false)?.Position); //get the directionality from the other side (if there is one)
				// The mode is written only when the map holds it, yet the unapplied mode still
				// drives the directionality-plus decision below.
				if (allowPositionChanges && targetDirectionalityAdjustment.PositionMap.ContainsPosition(defaultMode))
					targetDirectionalityAdjustment.SetPositionEvenIfDisabled(defaultMode);

				var targetDirectionalityPlusAdjustment = GetDirectionalityPlusAdjustment(targetPresetIndex);
				if (targetDirectionalityPlusAdjustment != null)
				{
					var defaultDirectionalityPlusValue = GetDefaultDirectionalityPlusValue(defaultMode);
					// A null result from GetDefaultDirectionalityPlusValue goes to the else
					// branch.
					if (defaultDirectionalityPlusValue == false)
					{
						if (allowPositionChanges)
							EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(targetDirectionalityPlusAdjustment, adj => adj.SetPositionEvenIfDisabled(false));

						// The enabled-state updates run even when allowPositionChanges is false;
						// only the position write is gated.
						EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(targetDirectionalityPlusAdjustment, false);
						EnvironmentChangeAdjustmentHelper.UpdatePositionEnabledStateIfNeeded(targetDirectionalityPlusAdjustment, true, positionEnabled: true);
					}
					else
					{
						EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(targetDirectionalityPlusAdjustment, true);
						EnvironmentChangeAdjustmentHelper.UpdatePositionEnabledStateIfNeeded(targetDirectionalityPlusAdjustment, true, positionEnabled: false);
						if (allowPositionChanges)
						{
							// Assumes the star-normal preset has a directionality-plus adjustment
							// whenever the target preset does.
							var starNormalDirectionalityPlusValue = GetDirectionalityPlusAdjustment(starNormalPresetIndex).Position;
							EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(targetDirectionalityPlusAdjustment, adj => adj.Position = starNormalDirectionalityPlusValue);
						}
					}
				}
			}

			//apply to the immersion direcitonality feature
			var targetDirectionalityImmersionAdjustment = GetImmersionDirectionalityAdjustment(targetPresetIndex);
			if (allowPositionChanges && targetDirectionalityImmersionAdjustment != null)
			{
				var defaultDirectionalityImmersionValue = GetDefaultImmersionDirectionalityValue(targetEnvironment);
				// For example, Restaurant yields false, while Normal copies the star-normal
				// preset's immersion position.
				var targetDirectionalityImmesionValue = defaultDirectionalityImmersionValue != null ? defaultDirectionalityImmersionValue.Value : GetImmersionDirectionalityAdjustment(starNormalPresetIndex).Position;
				EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(targetDirectionalityImmersionAdjustment, adj => adj.Position = targetDirectionalityImmesionValue);
			}

			if (allowPositionChanges && _directionalityFeature != null)
			{
				var preset = _directionalityFeature.FeaturePresets[targetPresetIndex];
				// The DNN reset only happens for presets that implement the internal-access
				// interface; other presets are left untouched.
				if (preset is IDirectionalityFeaturePresetInternalAccess directionalityPresetInternal)
				{
					preset.ResetDnnDirectionalityToDefaultPosition();
					preset.IsDnnBasedSpatialAwarenessEnabled
						?.TrySetPosition(directionalityPresetInternal.GetDefaultDnnBasedSpatialAwarenessPosition(true));
				}
			}
		}

		/// <summary>
		/// With getThisSide false, this reads the partner's preset at the same index, and it is
		/// null when there is no partner.
		/// </summary>
		private IAdjustment<DirectionalityMode> GetDirectionalityAdjustment(int presetIndex, bool getThisSide = true)
		{
			if (getThisSide)
				return _directionalityFeature?.FeaturePresets[presetIndex]?.DirectionalityMode;

			return _otherSideDirectionalityFeature?.FeaturePresets[presetIndex]?.DirectionalityMode;
		}
		private IAdjustment<bool> GetDirectionalityPlusAdjustment(int presetIndex) => _directionalityFeature?.FeaturePresets[presetIndex]?.IsDirectionalityPlusEnabled;
		private IAdjustment<bool> GetImmersionDirectionalityAdjustment(int presetIndex) => _directionalityFeature?.FeaturePresets[presetIndex]?.IsImmersionDirectionalityEnabled;

	}
}
