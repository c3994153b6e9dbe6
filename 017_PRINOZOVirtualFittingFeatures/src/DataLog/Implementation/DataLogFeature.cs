/*
 * Wraps a hearing aid's data-logging switch as an optional bool adjustment and carries a display
 * flag for acoustic percentages. After the binaural framework has filled the other-side reference,
 * the explicitly implemented resolution callback first aligns this side's switch with the other
 * ear's, in a direction chosen by the CROS device type. It then ties the two switches together
 * with a mirror rule that is skipped while deserializing. Disconnecting disposes that link.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.DataLog.Implementation
{
    public class DataLogFeature : IDataLogFeature, IBinauralDependencyResolutionListener
    {
        /// <summary>
        /// Read only in the binaural callback to decide how a mismatch between the ears is
        /// reconciled.
        /// </summary>
        private readonly CrosDeviceType _crosDeviceType;
        /// <summary>
        /// Filled by the binaural composition through the attribute; the callback reads it without
        /// a null check.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IDataLogFeature _otherSideDataLogFeature;
        private IDisposable _dataLogEnabledChangedBinauralAdjustmentDependency;

        public IAdjustment<bool> IsDataLoggingEnabled { get; }

        public bool DisplayAcousticPercentagesToUser { get; }

        public DataLogFeature(IPositionMap<bool> isDataLoggingEnabledPositionMap, IAdjustmentFactory adjustmentFactory, CrosDeviceType crosDeviceType, bool displayAcousticPercentages, Logger logger)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            // The logger is null-checked here and bound to this class's name; the bound logger
            // goes to the adjustment.
            ICategorizedLogger categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(nameof(DataLogFeature));

            if (isDataLoggingEnabledPositionMap != null)
            {
                // IsDataLoggingEnabled stays null when the device data has no such map. The
                // binaural handler below then skips linking.
                IsDataLoggingEnabled = adjustmentFactory.CreateAdjustment<bool>(isDataLoggingEnabledPositionMap, nameof(IDataLogFeature), nameof(isDataLoggingEnabledPositionMap), null, categorizedLogger);
            }
            
            _crosDeviceType = crosDeviceType;
            DisplayAcousticPercentagesToUser = displayAcousticPercentages;
        }

        public void OnDependenciesResolved()
        {
        }

        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            var otherSideDataLogFeatureIsDataLoggingEnabledAdjustment = _otherSideDataLogFeature.IsDataLoggingEnabled;
            // Both ears need the adjustment; if either lacks it no alignment happens and no link
            // is created, so the disconnect handle stays null.
            if (otherSideDataLogFeatureIsDataLoggingEnabledAdjustment == null || IsDataLoggingEnabled == null)
            {
                return;
            }
            
            // Examples: a primary CROS device with this side false and the other true becomes
            // true; a non-CROS device with this side true and the other false turns false, while
            // this side false and the other true is left as is here; any other CROS type keeps its
            // position.
            var isDataLoggingEnabledPositionsNotMatching = otherSideDataLogFeatureIsDataLoggingEnabledAdjustment.Position != IsDataLoggingEnabled.Position;
            if (_crosDeviceType == CrosDeviceType.Primary && isDataLoggingEnabledPositionsNotMatching)
            {
                IsDataLoggingEnabled.Position = otherSideDataLogFeatureIsDataLoggingEnabledAdjustment.Position;
            }
            else if (_crosDeviceType == CrosDeviceType.None && isDataLoggingEnabledPositionsNotMatching && IsDataLoggingEnabled.Position)
            {
                IsDataLoggingEnabled.Position = false;
            }

            // The alignment above runs before this link exists, so that one-time change is not
            // passed through the rule; the wrapped mirror rule is ignored while positions are
            // deserialized.
            IAdjustmentPositionDependencyRule<bool, bool> isDataLoggingEnabledAdjustmentDependencyRule = MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing<bool, bool>();
            _dataLogEnabledChangedBinauralAdjustmentDependency = IsDataLoggingEnabled.DependsOn<bool>(_otherSideDataLogFeature.IsDataLoggingEnabled, isDataLoggingEnabledAdjustmentDependencyRule);
        }

        public void OnBinauralDisconnectReferences()
        {
            // Disposing removes the mirror link; nulling makes a repeat call a no-op and lets a
            // later resolution store a new handle.
            _dataLogEnabledChangedBinauralAdjustmentDependency?.Dispose();
            _dataLogEnabledChangedBinauralAdjustmentDependency = null;
        }
    }
}
