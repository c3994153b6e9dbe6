/*
 * Declares the receiver event surface: a manager that subscribes or unsubscribes a chosen subset
 * of three receiver events, and one sub-manager per event. Each sub-manager exposes its
 * RICGroupEventCode and a .NET event carrying the typed notification. The subscribe and
 * unsubscribe calls take one flag per sub-manager, in the same order as the properties below.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IReceiverEventsManager
    {
        /// <summary>
        /// Every flag defaults to false, so a caller passes only the ones it wants set, for example
        /// SubscribeManyAsync(controlsChanged: true).
        /// </summary>
        Task SubscribeManyAsync(Boolean statusChanged = false, Boolean controlsChanged = false, Boolean sensorModeRequestCompleted = false);
        Task SubscribeAllAsync();

        Task UnsubscribeManyAsync(Boolean statusChanged = false, Boolean controlsChanged = false, Boolean sensorModeRequestCompleted = false);
        Task UnsubscribeAllAsync();

        IReceiverStatusChangedEventManager StatusChanged { get; }
        IReceiverControlsChangedEventManager ControlsChanged { get; }
        IReceiverSensorModeRequestCompletedEventManager SensorModeRequestCompleted { get; }
    }

    public interface IReceiverStatusChangedEventManager : IEnsEventManager
    {
        RICGroupEventCode EventCode { get; }

        event EventHandler<IRicStatusChangedV1Notification> StatusChangedReceived;
    }

    public interface IReceiverControlsChangedEventManager : IEnsEventManager
    {
        RICGroupEventCode EventCode { get; }

        event EventHandler<IRicControlsChangedV1Notification> ControlsChangedReceived;
    }

    public interface IReceiverSensorModeRequestCompletedEventManager : IEnsEventManager
    {
        RICGroupEventCode EventCode { get; }

        event EventHandler<IRicSensorModeRequestCompletedV1Notification> SensorModeRequestCompletedReceived;
    }
}
