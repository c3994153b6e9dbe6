/*
 * Builds the power-on-delay adjustment and an optional auto-sleep adjustment from position maps,
 * then links them to the matching feature on the other ear once binaural dependencies are
 * resolved. Auto sleep is first synchronized between the two sides and then mirrored. Power-on
 * delay is only mirrored, through a rule qualified by IgnoreWhenDeserializing and
 * IgnoreWhenAffectedAdjustmentDisabled. Disconnecting disposes both links so a later resolution
 * can create fresh ones. When a deserialization notifier is injected, the first completed
 * deserialization on a device that is part of a CROS system pins power-on delay to Short and
 * disables it.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Binaural.Framework;

namespace PRINOZO.VirtualFitting.Features.PowerManagement.Implementation
{
    public class PowerManagementFeature : IPowerManagementFeature, IBinauralDependencyResolutionListener, IDependencyResolutionListener
    {
        /// <summary>
        /// Other ear's instance, filled in by the binaural framework; every use goes through a
        /// null-conditional check, so a missing other side only skips the links.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IPowerManagementFeature _otherSide;

        /// <summary>
        /// Optional dependency; without it the CROS handler in OnDependenciesResolved is never
        /// attached.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Set after the first DeserializationCompleted event whatever its outcome, so later
        /// deserializations never re-apply the CROS lock.
        /// </summary>
        private bool _hasPerformedCrosCheck = false;
        /// <summary>
        /// Handles returned by DependsOn; disposing one removes that cross-ear link.
        /// </summary>
        private IDisposable _powerOnDelayBinauralAdjustmentDependency;
        private IDisposable _autoSleepBinauralAdjustmentDependency;

        public IAdjustment<PowerOnDelayLength> PowerOnDelay { get; }
        public IAdjustment<bool> IsAutoSleepEnabled { get; }

        /// <summary>
        /// autoSleepPositionMap may be null, leaving IsAutoSleepEnabled null and skipping all
        /// auto-sleep binaural work; the other map, the factory, the configuration and the logger
        /// must be non-null.
        /// </summary>
        public PowerManagementFeature(IPositionMap<PowerOnDelayLength> powerOnDelayPositionMap, IPositionMap<bool> autoSleepPositionMap,
             IAdjustmentFactory adjustmentFactory, IHearingAidConfiguration hearingAidConfiguration, Logger logger)
        {
            powerOnDelayPositionMap.ThrowIfNull(nameof(powerOnDelayPositionMap));
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(nameof(PowerManagementFeature));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));

            PowerOnDelay = adjustmentFactory.CreateAdjustment(powerOnDelayPositionMap, nameof(IPowerManagementFeature), nameof(PowerOnDelay), _categorizedLogger);

            if (autoSleepPositionMap != null)
            {
                IsAutoSleepEnabled = adjustmentFactory.CreateAdjustment(autoSleepPositionMap, nameof(IPowerManagementFeature), nameof(IsAutoSleepEnabled), _categorizedLogger);
            }
        }

        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            _categorizedLogger.Info("In binaural dependency resolution resolved method for power management.");

            // Both sides must have an auto-sleep adjustment before they can be linked.
            if (IsAutoSleepEnabled != null && _otherSide?.IsAutoSleepEnabled != null)
            {
                _categorizedLogger.Info("Before synchronizing adjustments, auto sleep enabled position: " + IsAutoSleepEnabled.Position);
                _categorizedLogger.Info("Before synchronizing adjustments, other side auto sleep enabled position: " + _otherSide.IsAutoSleepEnabled.Position);
                // Both sides are brought to a common position before the mirror link exists, so
                // the link starts from agreeing values.
                BinauralConflictResolution.SynchronizeBinauralAdjustments(IsAutoSleepEnabled, _otherSide.IsAutoSleepEnabled, true);
                _categorizedLogger.Info("After synchronizing adjustments, Auto sleep enabled position: " + IsAutoSleepEnabled.Position);
                _categorizedLogger.Info("After synchronizing adjustments, other side auto sleep enabled position: " + _otherSide.IsAutoSleepEnabled.Position);
                // From here on, changes to the other side's auto sleep are mirrored onto this
                // side.
                _autoSleepBinauralAdjustmentDependency = IsAutoSleepEnabled.DependsOn(_otherSide.IsAutoSleepEnabled, MirrorPositionRule<bool>.Common);
            }

            if (PowerOnDelay != null)
            {
                // If we don't have the other side, this setting is
                // not necessary as it applies exactly binaurally.
                if (_otherSide?.PowerOnDelay != null)
                {
                    // No initial synchronization is done here, unlike auto sleep; only later
                    // changes on the other side reach this side.
                    _powerOnDelayBinauralAdjustmentDependency = PowerOnDelay.DependsOn(
                        _otherSide.PowerOnDelay,
                        MirrorPositionRule<PowerOnDelayLength>.Common
                            .IgnoreWhenDeserializing()
                            .IgnoreWhenAffectedAdjustmentDisabled());
                }
            }
        }

        /// <summary>
        /// Fields are nulled after disposal, so a repeated disconnect does nothing and the next
        /// resolution can store new links.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            _autoSleepBinauralAdjustmentDependency?.Dispose();
            _autoSleepBinauralAdjustmentDependency = null;
            _powerOnDelayBinauralAdjustmentDependency?.Dispose();
            _powerOnDelayBinauralAdjustmentDependency = null;
        }

        public void OnDependenciesResolved()
        {
            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += (sender, args) =>
                {
                    // CrosDeviceType is read from the configuration at event time, not at
                    // construction.
                    if (!_hasPerformedCrosCheck && _hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem())
                    {
                        // The adjustment is enabled while its position and options change and
                        // disabled afterwards, leaving it fixed at Short.
                        PowerOnDelay.Enabled = true;
                        PowerOnDelay.Position = PowerOnDelayLength.Short;
                        // With a map holding Short, Medium and Long, Medium and Long are disabled
                        // and only Short remains selectable.
                        foreach (var option in PowerOnDelay.PositionMap.OrderedPositions
                            .Where(x => x != PowerOnDelayLength.Short))
                        {
                            PowerOnDelay.PositionMap[option].Enabled = false;
                        }
                        PowerOnDelay.Enabled = false;
                    }
                    _hasPerformedCrosCheck = true;
                };
            }
        }
    }
}
