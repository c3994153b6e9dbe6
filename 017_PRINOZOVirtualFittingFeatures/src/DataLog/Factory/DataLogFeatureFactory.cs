/*
 * Builds the data-logging feature when the device's feature data has a DataLog entry. It reads an
 * optional logging-enabled position map and an optional capability string that decides whether
 * acoustic percentages are shown, then passes both, the CROS device type and the logger to the
 * feature.
 */
using System;
using PRINOZO.VirtualFitting.Features.DataLog.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.DataLog.Factory
{
    /// <summary>
    /// Factory for the DataLog feature.
    /// </summary>
    public class DataLogFeatureFactory : FeatureFactory
    {
        private const string DataLogFeatureDataKey = "DataLog";
        private const string DataLogEnabledFeatureDataKey = "IsDataLoggingEnabled";
        private const string HideAcousticPercentagesCapabilityKey = "HideAcousticPercentages";

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Only the key is checked here; GetDataLogFeatureData still throws if the stored entry
            // is null.
            return context.FeatureDataDictionary.ContainsKey(DataLogFeatureDataKey);
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IDataLogFeature);

        /// <inheritdoc />
        public override object CreateComponent(FeatureFactoryContext context)
        {
            var presetConfiguration = context.PresetConfiguration;
            var positionMapFactory = context.PositionMapFactory;
            var dataLogFeatureData = GetDataLogFeatureData(context);
            // The feature accepts a null map and then simply has no logging-enabled adjustment.
            var isDataLoggingEnabledPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(dataLogFeatureData, DataLogEnabledFeatureDataKey, presetConfiguration);
            string hideAcousticPercentagesString = null;
            // With no capabilities or no such key the string stays null, which counts as not
            // hidden. Example: "true" gives true here, so false is passed as the display flag; an
            // absent key passes true. Any text bool.Parse rejects throws FormatException.
            dataLogFeatureData.Capabilities?.TryGetValue(HideAcousticPercentagesCapabilityKey, out hideAcousticPercentagesString);
            var acousticPercentagesEnabled = hideAcousticPercentagesString != null && bool.Parse(hideAcousticPercentagesString);
            return new DataLogFeature(isDataLoggingEnabledPositionMap, context.AdjustmentFactory, context.HearingAidConfiguration.CrosDeviceType, !acousticPercentagesEnabled, context.Logger);
        }

        private static FeatureData GetDataLogFeatureData(FeatureFactoryContext context)
        {
            context.FeatureDataDictionary.TryGetValue(DataLogFeatureDataKey, out var dataLogFeatureData);
            if (dataLogFeatureData == null)
            {
                // Reached when the key is missing or maps to null, e.g. if CreateComponent is
                // called without a successful IsComponentSupportedFor check.
                throw new InvalidOperationException("No DataLog feature data is available for the device.");
            }

            return dataLogFeatureData;
        }
    }
}
