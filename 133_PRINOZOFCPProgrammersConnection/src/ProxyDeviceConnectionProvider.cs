/*
 * Holds a single proxy connection, checked for null and fixed at construction, and exposes it
 * through a read-only property.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using PRINOZO.Common.Extensions.System;

    public class ProxyDeviceConnectionProvider : IProxyDeviceConnectionProvider
    {
        public ProxyDeviceConnectionProvider(IProxyDeviceConnection connection)
        {
            Connection = connection.ThrowIfNull(nameof(connection));
        }

        public IProxyDeviceConnection Connection { get; }
    }
}
