/*
 * Registers HearingAidConfigurationAccess as the IHearingAidConfigurationAccess component and
 * reports it as supported for every device context.
 */
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory
{
    public class HearingAidConfigurationAccessFactory : DeviceComponentFactory
    {
        public override object CreateComponent(IDeviceContext context)
        {
            // The returned instance has no dependencies yet; the fields it marks NeedsDependency
            // are left unset here.
            return new HearingAidConfigurationAccess();
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return true;
        }

        public override Type ComponentType { get { return typeof(IHearingAidConfigurationAccess); } }
    }
}
