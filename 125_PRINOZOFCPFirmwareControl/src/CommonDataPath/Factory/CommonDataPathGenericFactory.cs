/*
 * Exposes one already-built ICommonDataPath as a device component: every CreateComponent call
 * returns the same instance given to the constructor, whatever the context.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using System;

namespace PRINOZO.FCP.FirmwareControl.CommonDataPath.Factory
{
    public class CommonDataPathGenericFactory : DeviceComponentFactory
    {
        private readonly ICommonDataPath _commonDataPath;

        public CommonDataPathGenericFactory(ICommonDataPath commonDataPath)
        {
            _commonDataPath = commonDataPath;
        }

        public override object CreateComponent(IDeviceContext context)
        {
            return _commonDataPath;
        }

        /// <summary>
        /// Always true, so this factory is never filtered out for any device context.
        /// </summary>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return true;
        }

        public override Type ComponentType
        {
            get { return typeof (ICommonDataPath); }
        }
    }
}
