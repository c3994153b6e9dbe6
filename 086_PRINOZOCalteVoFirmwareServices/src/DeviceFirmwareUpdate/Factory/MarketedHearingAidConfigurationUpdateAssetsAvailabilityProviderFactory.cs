/*
 * Decides whether a device context can receive the marketed-configuration update package
 * availability provider, and builds that provider. IsComponentSupportedFor rejects contexts that
 * are not Piccolo or that lack DataAccess, logging the reason at info level and returning false.
 * CreateComponent repeats neither check and passes DataAccess and a DFU-category logger straight
 * to the provider, so the support check has to come first.
 */
using System;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;

namespace PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Factory;

public class MarketedHearingAidConfigurationUpdateAssetsAvailabilityProviderFactory : DeviceComponentFactory
{
    private const string LogCategory = "Marketed Device Update Package Availability Filter";

    public override bool IsComponentSupportedFor(IDeviceContext context)
    {
        if (!context.IsPiccolo)
        {
            context.Log.Info(LogCategory, $"{nameof(MarketedHearingAidConfigurationUpdateAssetsAvailabilityProviderFactory)} is only supported for Piccolo aids.");
            return false;
        }

        if (context.DataAccess == null)
        {
            context.Log.Info(LogCategory, $"context does not have a non-null {nameof(context.DataAccess)} property.");
            return false;
        }

        return true;
    }

    public override Type ComponentType => typeof(FCP.FirmwareServices.DeviceFirmwareUpdate.IDeviceFirmwareUpdatePackageAvailabilityProvider);

    public override object CreateComponent(IDeviceContext context)
    {
        return new Implementation.MarketedHearingAidConfigurationUpdatePackageAvailabilityProvider(context.DataAccess,
            context.Log.BindCategory("DFU"));
    }
}
