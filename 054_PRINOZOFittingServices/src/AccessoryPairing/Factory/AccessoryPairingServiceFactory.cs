/*
 * Supplies the accessory pairing service only when the firmware platform is at least Enzo2Bmw and
 * some context feature implements IAccessoriesFeature. Creation takes that feature's BLE
 * accessories sub-feature and passes it to the service twice: once as itself and once cast to the
 * service-access interface.
 */
namespace PRINOZO.Fitting.Services.AccessoryPairing.Factory
{
    using Common.Definition.FirmwareStructures;
    using System;
    using VirtualFitting.Features.Accessories;
    using AccessoryPairingManager;
    using Framework;
    using System.Linq;
    using AccessoryPairing.Implementation;

    /// <summary>
    /// Factory for creating an <see cref="IAccessoryPairingService"/>.
    /// </summary>
    public class AccessoryPairingServiceFactory : FittingServiceFactory
    {
        /// <summary>
        /// Gets an instance of the object that this factory will create.
        /// </summary>
        public override Type ComponentType => typeof(IAccessoryPairingService);

        /// <inheritdoc/>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Only the first matching feature counts; any later matches are ignored.
            var accessoryFeature = context.VirtualFittingFeatures.FirstOrDefault(service => service is IAccessoriesFeature);
            // Both conditions must hold; a new enough platform with no accessories feature is
            // still unsupported.
            return context.FirmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Enzo2Bmw) && accessoryFeature != null;
        }

        /// <inheritdoc />
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // The lookup is repeated here, so a missing feature ends in a descriptive exception
            // instead of later null use.
            var accessoriesFeature = (IAccessoriesFeature)context.VirtualFittingFeatures.FirstOrDefault(service => service is IAccessoriesFeature);
            if (accessoriesFeature == null)
            {
                throw new InvalidOperationException("The AccessoryPairingService requires the AccessoryFeature to be present.  Please check your Factories or the Melverex data which dictates if the AccessoryFeature gets created.");
            }

            IBleAccessoriesSubFeature bleAccessoryFeature = accessoriesFeature.BleAccessories;
            if (bleAccessoryFeature == null)
            {
                throw new InvalidOperationException("The AccessoryPairingService requires the AccessoryFeature to populate the BleAccessories sub-feature.  Please check the Melverex data which dictates if the AccessoryFeature creates the BleAccessories sub-feature.");
            }

            // The as cast yields null when the sub-feature lacks the service-access interface, and
            // that null goes straight to the service constructor's check.
            return new AccessoryPairingService(bleAccessoryFeature, bleAccessoryFeature as IBleAccessoriesSubFeatureServiceAccess);
        }
    }
}
