/*
 * Builds the emergency management feature when the feature data holds the "Emergency Management"
 * entry. IsComponentSupportedFor gates on that key. CreateComponent reads the same entry and turns
 * its named settings into position maps. It passes those maps, the adjustment factory, the logger
 * and the options flag for adjustment rules to the feature's constructor. The patient profile map
 * is optional in two ways: options can exclude it, and otherwise it is built only if the data
 * contains it.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.EmergencyManagement.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Features.EmergencyManagement.Factory
{
    public class EmergencyManagementFeatureFactory : FeatureFactory
    {
        private const string EmergencyManagementFeatureDataKey = "Emergency Management";

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Only the key's presence is checked; CreateComponent indexes the dictionary with the
            // same key and expects this check to have passed.
            return context.FeatureDataDictionary.ContainsKey(EmergencyManagementFeatureDataKey);
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));
            var adjustmentFactory = context.AdjustmentFactory;

            var featureData = context.FeatureDataDictionary[EmergencyManagementFeatureDataKey];

            var isFallDetectionEnabledPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<bool>(featureData, "IsFallDetectionEnabled", context.PresetConfiguration);
            var isManualEmergencyManagementEnabledPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<bool>(featureData, "IsManualEmergencyManagementEnabled", context.PresetConfiguration);
            // Sensitivity needs the string-based map because its values are
            // FallDetectionSensitivity string enumeration instances, not bool or int.
            var fallDetectionSensitivityPositionMap = context.PositionMapFactory.CreateStringBasedPositionMap<FallDetectionSensitivity>(featureData, "FallDetectionSensitivity", context.PresetConfiguration);
            var emergencyMessageCancellationTimeoutPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<int>(featureData, "EmergencyMessageCancellationTimeout", context.PresetConfiguration);
            // A null map here makes the feature skip PatientProfile, so that adjustment stays
            // null.
            var patientProfilePositionMap = !context.FactoryOptions.EmergencyManagement.ExcludePatientProfileAdjustment
                ? context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData, "PatientProfile", context.PresetConfiguration)
                : null;

            return new EmergencyManagementFeature(
                isFallDetectionEnabledPositionMap,
                isManualEmergencyManagementEnabledPositionMap,
                fallDetectionSensitivityPositionMap,
                emergencyMessageCancellationTimeoutPositionMap,
                patientProfilePositionMap,
                adjustmentFactory,
                context.Logger,
                context.FactoryOptions.EmergencyManagement.AllowAdjustmentRules);
        }

        /// <summary>
        /// The interface type is what the framework registers the created component under.
        /// </summary>
        public override Type ComponentType => typeof(IEmergencyManagementFeature);
    }
}
