/*
 * Resets the target preset's frequency translation enabled state, gain and bandwidth, copying the
 * star-normal values unless the environment forces them off or to zero. Nothing happens when
 * allowPositionChanges is false. Gain and bandwidth go through SetClosestEnabledPosition, while
 * the enabled state is assigned directly.
 */
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
	public class FrequencyTranslationEnvironmentsSubService : EnvironmentsSubServiceBase
	{
		[NeedsDependency]
		private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

		/// <summary>
		/// For example, Music gives false whatever star-normal holds, while Restaurant with
		/// star-normal true gives true.
		/// </summary>
		public static bool GetDefaultEnabledState(EnvironmentName environment, bool starNormalEnabled)
		{
			if (environment == EnvironmentName.Disabled
				|| environment == EnvironmentName.Music
				|| environment == EnvironmentName.Streaming)
				return false;

			return starNormalEnabled;
		}

		public static int GetDefaultGainValue(EnvironmentName environment, int starNormalGain)
		{
			// Any environment flagged IsDisabledEnvironment gets gain 0; all others copy the
			// star-normal gain.
			if (environment.IsDisabledEnvironment)
				return 0;

			return starNormalGain;
		}

		public static int GetDefaultBandwidthValue(EnvironmentName environment, int starNormalBandwidth)
		{
			if (environment.IsDisabledEnvironment)
				return 0;

			return starNormalBandwidth;
		}

		public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
		{
			if (!allowPositionChanges)
				return;

			var targetEnvironment = GetEnvironmentAdjustment(targetPresetIndex).Position;

			//Enabled
			var targetEnabledAdjustment = GetEnabledAdjustment(targetPresetIndex);
			if (targetEnabledAdjustment != null)
			{
				// Reads the star-normal adjustment without a null check, so it must exist whenever
				// the target adjustment does; the same holds for gain and bandwidth below.
				var targetEnabledValue = GetDefaultEnabledState(targetEnvironment, GetEnabledAdjustment(starNormalPresetIndex).Position);
				EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(targetEnabledAdjustment, adj => adj.Position = targetEnabledValue);
			}

			//Gain
			var targetGainAdjustment = GetGainAdjustment(targetPresetIndex);
			if (targetGainAdjustment != null)
			{
				int targetGain = GetDefaultGainValue(targetEnvironment, GetGainAdjustment(starNormalPresetIndex).Position);
				// Requests the closest enabled position to targetGain rather than assigning the
				// value directly.
				EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(targetGainAdjustment, adj => adj.SetClosestEnabledPosition(targetGain));
			}

			//Bandwidth
			var targetBandwidthAdjustment = GetBandwidthAdjustment(targetPresetIndex);
			if (targetBandwidthAdjustment != null)
			{
				var targetBandwidthValue = GetDefaultBandwidthValue(targetEnvironment, GetBandwidthAdjustment(starNormalPresetIndex).Position);
				EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(targetBandwidthAdjustment, adj => adj.SetClosestEnabledPosition(targetBandwidthValue));
			}
		}

		private IAdjustment<bool> GetEnabledAdjustment(int presetIndex) => _frequencyTranslationFeature?.FeaturePresets[presetIndex]?.IsFrequencyTranslationEnabled;
		private IAdjustment<int> GetGainAdjustment(int presetIndex) => _frequencyTranslationFeature?.FeaturePresets[presetIndex]?.FrequencyTranslationGain;
		private IAdjustment<int> GetBandwidthAdjustment(int presetIndex) => _frequencyTranslationFeature?.FeaturePresets[presetIndex]?.FrequencyTranslationBandwidth;
	}
}
