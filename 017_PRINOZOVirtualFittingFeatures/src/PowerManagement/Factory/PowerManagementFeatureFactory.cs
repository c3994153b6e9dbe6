/*
 * Builds the power management feature from the "Power Management" entry in the context's feature
 * data. The feature is offered only when that entry exists and the CROS device type is not
 * MockWithHEData; creation then reads two position maps from the entry and passes them to the
 * feature with the context's adjustment factory, configuration and logger.
 */
namespace PRINOZO.VirtualFitting.Features.PowerManagement.Factory
{
	using System;
	using PRINOZO.VirtualFitting.Features.Framework;
	using PRINOZO.VirtualFitting.Features.Framework.Data;
	using PRINOZO.VirtualFitting.Features.PowerManagement.Implementation;

	public class PowerManagementFeatureFactory : FeatureFactory
	{
		private const string PowerManagementFeatureDataKey = "Power Management";

		public override bool IsComponentSupportedFor(FeatureFactoryContext context)
		{
			return context.FeatureDataDictionary.ContainsKey(PowerManagementFeatureDataKey)
				&& context.HearingAidConfiguration.CrosDeviceType != Common.ComponentFramework.Data.CrosDeviceType.MockWithHEData;
		}

		public override Type ComponentType => typeof(IPowerManagementFeature);

		public override object CreateComponent(FeatureFactoryContext context)
		{
			// The feature data entry is read by key without a check, so this assumes the key check
			// in IsComponentSupportedFor has passed.
			var powerOnDelayMap = context.PositionMapFactory.CreateStringBasedPositionMap<PowerOnDelayLength>(context.FeatureDataDictionary[PowerManagementFeatureDataKey], "PowerOnDelay", context.PresetConfiguration);
			var autoSleepMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(context.FeatureDataDictionary[PowerManagementFeatureDataKey], "AutoSleep", context.PresetConfiguration);

			var feature = new PowerManagementFeature(powerOnDelayMap, autoSleepMap, context.AdjustmentFactory, context.HearingAidConfiguration, context.Logger);

			return feature;
		}
	}
}
