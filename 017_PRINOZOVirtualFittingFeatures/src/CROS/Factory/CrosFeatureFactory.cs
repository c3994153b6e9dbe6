/*
 * Builds the CROS/BiCROS feature for a hearing aid whose configuration marks it as part of a CROS
 * system. IsComponentSupportedFor decides whether the factory applies. CreateComponent then reads
 * the CROS feature data, creates one CrosFeaturePreset per product preset, optionally adds a
 * balance map, and wraps them all in a CrosFeature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.CROS.Factory
{
    public class CrosFeatureFactory : FeatureFactory
    {
        public const string CrosFeatureDataKey = "CROS/BiCROS";
        public const string CrosBalanceKey = "BiCrosBalance";

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // A CROS device without the CROS/BiCROS data entry is treated as a configuration error
            // and throws instead of returning false.
            if (context.HearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem() &&
                !context.FeatureDataDictionary.ContainsKey(CrosFeatureDataKey))
            {
                throw new InvalidDataException("You cannot create this Aid with CrosDeviceType." + context.HearingAidConfiguration.CrosDeviceType + ".  This Hearing Aid Configuration does not support CROS:  " + context.HearingAidConfiguration);
            }
            // The result is true only when both conditions hold. A non-CROS device gives false
            // whether or not the data key exists.
            return context.HearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem() &&
                context.FeatureDataDictionary.ContainsKey(CrosFeatureDataKey);
        }

        public override Type ComponentType => typeof(ICrosFeature);

        public override object CreateComponent(FeatureFactoryContext context)
        {
            var adjustmentFactory = context.AdjustmentFactory;
            var positionMapFactory = context.PositionMapFactory;
            var crosFeatureData = GetCrosFeatureData(context);

            var presets = context.PresetConfiguration.ProductPresets;
            var crosPresets = new List<ICrosFeaturePreset>(presets.Count);
            // Each product preset index gets its own position map for the CrosBiCrosMode entry,
            // scoped to that preset.
            foreach (int preset in presets)
            {
                var crosBiCrosModePositionMap = positionMapFactory.CreateStringBasedPositionMap<CrosBiCrosMode>(
                    crosFeatureData, "CrosBiCrosMode", context.PresetConfiguration, preset);

                crosPresets.Add(new CrosFeaturePreset(
                    preset,
                    adjustmentFactory,
                    crosBiCrosModePositionMap,
                    context.Logger));
            }

            // This stays null unless the Cros factory options ask for a balance adjustment, and
            // CrosFeature receives the null as is.
            IPositionMap<int> balancePositionMap = null;
            if (context.FactoryOptions.Cros.IncludeBalanceAdjustment)
            {
                balancePositionMap = positionMapFactory.CreateNonStringBasedPositionMap<int>(crosFeatureData, CrosBalanceKey, context.PresetConfiguration);
            }

            return new CrosFeature(
                context.HearingAidConfiguration.CrosDeviceType,
                crosPresets,
                context.AdjustmentFactory,
                balancePositionMap,
                context.Logger);
        }

        private static FeatureData GetCrosFeatureData(FeatureFactoryContext context)
        {
            // TryGetValue leaves the variable null when the key is missing, so a missing key and a
            // key mapped to null both reach the throw below.
            context.FeatureDataDictionary.TryGetValue(CrosFeatureDataKey, out FeatureData crosFeatureData);

            if (crosFeatureData == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"No CROS/BiCROS feature data is available for this CROS/BiCROS {context.HearingAidConfiguration.CrosDeviceType}."));
            }
            return crosFeatureData;
        }
    }
}
