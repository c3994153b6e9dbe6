/*
 * Groups the seven device event managers so callers can subscribe or unsubscribe several in one
 * call. Each bool of SubscribeManyAsync and UnsubscribeManyAsync matches one manager property
 * below by name and defaults to false. SubscribeAllAsync and UnsubscribeAllAsync cover every
 * manager and need no arguments.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceEventsManager
    {
        /// <summary>
        /// Keep the parameter order identical here and in UnsubscribeManyAsync, since callers may
        /// pass the flags positionally.
        /// </summary>
        Task SubscribeManyAsync( bool statusChanged = false, bool serviceException = false, bool nvmError = false, bool serviceUnavailable = false, bool connectionInactive = false, bool servicesReset = false, bool piccoloKeepAliveTimeout = false );
        Task SubscribeAllAsync();
        Task UnsubscribeManyAsync( bool statusChanged = false, bool serviceException = false, bool nvmError = false, bool serviceUnavailable = false, bool connectionInactive = false, bool servicesReset = false, bool piccoloKeepAliveTimeout = false );
        Task UnsubscribeAllAsync();

        IDeviceStatusChangedEventManager StatusChanged { get; }
        IDeviceServiceExceptionEventManager ServiceException { get; }
        IDeviceNvmErrorEventManager NvmError { get; }
        IDeviceServiceUnavailableEventManager ServiceUnavailable { get; }
        IDeviceConnectionInactiveEventManager ConnectionInactive { get; }
        IDeviceServicesResetEventManager ServicesReset { get; }
        IDevicePiccoloKeepAliveTimeoutEventManager PiccoloKeepAliveTimeout { get; }
    }
}
