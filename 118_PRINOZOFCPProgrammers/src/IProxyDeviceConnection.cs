namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Provides a abstraction for indirectly working with a device connection while allowing the client to replace the underlying device connection
    /// </summary>
    public interface IProxyDeviceConnection
    {
        /// <summary>
        /// Swaps the underlying connection so that callers holding the proxy use the new one.
        /// </summary>
        void ReplaceActiveConnection(IDeviceConnection connection);
    }

    /// <summary>
    /// Provides access to an instance of <see cref="IProxyDeviceConnection"/>
    /// </summary>
    public interface IProxyDeviceConnectionProvider
    {
        /// <summary>
        /// Gets the proxy device connection instance.
        /// </summary>
        IProxyDeviceConnection Connection { get; }
    }
}
