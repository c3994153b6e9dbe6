/*
 * Builds an EzairoProtocol over a wired connection, with a logger bound to that connection (the
 * common logger when none is given), and probes the device by refreshing its status once.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.Commands;

    public static class EzairoDeviceSendReceiveConnectionExtensions
    {
        public static Protocol CreateNativeEzairoProtocol(this IWiredDeviceConnection deviceConnection, Logger logger = null)
        {
            logger = logger ?? Logger.Common();

            EzairoProtocol protocol = null;
            try
            {
                protocol = new EzairoProtocol(deviceConnection, logger.BindCategory(deviceConnection));
                protocol.GetComponent<IRefreshStatusCommand>().RefreshStatus();
            }
            catch (Exception)
            {
                // Any failure, during construction or during the status probe, disposes whatever
                // was built and yields null, so callers must check for null instead of catching an
                // exception.
                protocol?.Dispose();
                protocol = null;
            }

            return protocol;
        }
    }
}
