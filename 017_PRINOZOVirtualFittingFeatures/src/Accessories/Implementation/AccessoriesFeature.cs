/*
 * Combines a set of accessory presets with two BLE accessory sub-features and raises a one-time
 * volume-control change notice after deserialization. The deserialization notifier is marked as an
 * optional dependency and may stay null. When OnDependenciesResolved runs, the class subscribes to
 * the notifier. On the first DeserializationCompleted it raises IsControllingVolumeChanged with
 * true and then unsubscribes.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
    public class AccessoriesFeature : FeatureWithPresetsBase<IAccessoriesFeaturePreset>, IAccessoriesFeature, IBleAccessoriesFeature, IHasFeaturePresets<IAccessoriesFeaturePreset>, IFeature, ICanControlVolume, IDependencyResolutionListener
    {
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        public AccessoriesFeature(
            IEnumerable<IAccessoriesFeaturePreset> featurePresets,
            IBleNonPairableAccessoriesSubFeature bleNonPairableAccessories,
            IBleAccessoriesSubFeature bleAccessories) : base(featurePresets)
        {
            BleNonPairableAccessories = bleNonPairableAccessories.ThrowIfNull(nameof(bleNonPairableAccessories));
            // This sub-feature is stored without a null check, unlike the non-pairable one, so
            // BleAccessories can be null.
            BleAccessories = bleAccessories;
        }

        [FulfillsDependencies]
        [SubMembersNeedDependencies]
        public IBleNonPairableAccessoriesSubFeature BleNonPairableAccessories { get; }

        [FulfillsDependencies]
        [SubMembersNeedDependencies]
        public IBleAccessoriesSubFeature BleAccessories { get; }

        /// <summary>
        /// This is true whenever the non-pairable sub-feature is set, and it does not change with
        /// deserialization, even though the change event is raised afterwards.
        /// </summary>
        public bool IsControllingVolume => BleNonPairableAccessories != null;


        public event EventHandler<IsControllingVolumeChangedEventArgs> IsControllingVolumeChanged;

        public void OnDependenciesResolved()
        {
            // With no notifier present nothing subscribes, so IsControllingVolumeChanged is never
            // raised.
            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += _deserializationNotifier_DeserializationCompleted;
            }
        }

        private void _deserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            IsControllingVolumeChanged?.Invoke(this, new IsControllingVolumeChangedEventArgs(true));
            // Unsubscribing inside the handler makes the notice fire once per subscription, so
            // later deserializations do not raise it again.
            _deserializationNotifier.DeserializationCompleted -= _deserializationNotifier_DeserializationCompleted;
        }
    }
}
