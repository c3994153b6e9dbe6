/*
 * Sets the CROS/BiCROS mode of a CROS preset when its environment changes. A fixed table maps
 * environments to an enforced mode. ApplyEnvironmentChanges looks up the target environment in
 * that table and writes the mode it finds; for environments not in the table it writes the star
 * normal preset's mode instead. The adjustment is disabled whenever the enforced mode is
 * HearingAidOnly.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Collections.Generic;
using static PRINOZO.VirtualFitting.Services.Environments.EnvironmentChangeAdjustmentHelper;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
	public class CrosEnvironmentsSubService : EnvironmentsSubServiceBase
	{
		/// <summary>
		/// The getter applies ?. to this field, so without the feature the mode update is skipped
		/// entirely.
		/// </summary>
		[NeedsDependency]
		private readonly ICrosFeature _crosFeature;

		/// <summary>
		/// Telephone, telecoil, streaming, mute and disabled environments lock to HearingAidOnly;
		/// the listed listening environments map to BiCros; any environment absent here has no
		/// enforced mode.
		/// </summary>
		private static readonly Dictionary<EnvironmentName, CrosBiCrosMode> _absoluteCrosBiCrosModePositions = new Dictionary<EnvironmentName, CrosBiCrosMode>()
		{
			{ EnvironmentName.Telephone, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.AutomaticTelephone, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.Telecoil, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.AutomaticTelecoil, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.Streaming, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.ReceiveStreamingFromAcoustic, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.ReceiveStreamingFromNonAcoustic, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.TelecoilLoop, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.Mute, CrosBiCrosMode.HearingAidOnly },
			{ EnvironmentName.Disabled, CrosBiCrosMode.HearingAidOnly },

			{ EnvironmentName.Crowd, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Music, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Normal, CrosBiCrosMode.BiCros },
			{ EnvironmentName.NormalOffset0db, CrosBiCrosMode.BiCros },
			{ EnvironmentName.NormalOffsetMinus40db, CrosBiCrosMode.BiCros },
			{ EnvironmentName.NormalOffsetMinus6db, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Outdoors, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Restaurant, CrosBiCrosMode.BiCros },
			{ EnvironmentName.SmallGroup, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Television, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Theatre, CrosBiCrosMode.BiCros },
			{ EnvironmentName.Traffic, CrosBiCrosMode.BiCros }
		};

		/// <summary>
		/// TryGetValue leaves the out value at its default when the environment is absent, and the
		/// caller's ?? treats that as no enforced mode.
		/// </summary>
		public static CrosBiCrosMode GetAbsoluteDefaultCrosBiCrosMode(EnvironmentName environment)
		{
			_absoluteCrosBiCrosModePositions.TryGetValue(environment, out var targetCrosMode);

			return targetCrosMode;
		}

		public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
		{
			var targetEnvironment = GetEnvironmentAdjustment(targetPresetIndex, true).Position;

			#region CrosMode

			var crosModeTargetAdjustment = GetCrosModeAdjustment(targetPresetIndex);

			if (crosModeTargetAdjustment != null)
			{
				var targetCrosMode = GetAbsoluteDefaultCrosBiCrosMode(targetEnvironment);

				// Only HearingAidOnly counts as fixed; a BiCros default is still written, but the
				// adjustment stays enabled.
				var isCrosModeFixed = (targetCrosMode == CrosBiCrosMode.HearingAidOnly);

				if (allowPositionChanges)
				{
					// Use star preset position if environment has no default enforced
					targetCrosMode = targetCrosMode ?? GetCrosModeAdjustment(starNormalPresetIndex).Position;

					// Example: Television writes BiCros, while an environment missing from the
					// table copies the star normal preset's mode.
					crosModeTargetAdjustment.ExecutePositionChangeAction((a) => a.Position = targetCrosMode);
				}

				// Runs even when allowPositionChanges is false, so the enabled state follows the
				// environment even when the position is kept.
				crosModeTargetAdjustment.UpdateAdjustmentEnabledStateIfNeeded(!isCrosModeFixed);
			}

			#endregion
		}

		private IAdjustment<CrosBiCrosMode> GetCrosModeAdjustment(int presetIndex) => _crosFeature?.FeaturePresets[presetIndex]?.CrosBiCrosMode;
	}
}
