/*
 * Defines the event-argument types passed internally for BLE central and peripheral operations
 * such as scanning, connecting, discovering services, characteristics and descriptors, and reading
 * or writing their values. Most derive from FailableEventArgs, which holds an optional
 * ErrorMessage and reports an error only when that message exists and its code is not NoError.
 * Types that wrap an RPC request take their initial error from the request's Error field. The
 * remaining failable types start with NoError, and their payload fields and any error are assigned
 * after construction.
 */
using Telriria.Programmer.Core.RPC.Model;
using System.Collections.Generic;
using System;

namespace Telriria.Programmer.Core.InternalEvents
{
    /// <summary>
    /// Base class that lets every failable event carry an optional error, set either by code or as
    /// a whole ErrorMessage.
    /// </summary>
    internal abstract class FailableEventArgs : EventArgs
    {
        /// <summary>
        /// A null ErrorMessage means success. The BLEErrorCode constructor leaves it null when
        /// given NoError.
        /// </summary>
        internal ErrorMessage? ErrorMessage;

        internal BLEErrorCode? ErrorCode
        {
            // Returns null unless IsErrored, so an ErrorMessage whose code is NoError reads as
            // null rather than as NoError.
            get => IsErrored ? ErrorMessage?.ErrorCode : null;
            set
            {
                // Assigning null does nothing, so this property cannot clear an error; clearing it
                // needs ErrorMessage set to null directly.
                if (!value.HasValue) return;
                // Creates the message only when absent, so an existing ErrorMessage keeps its
                // other content and only its ErrorCode is overwritten.
                if (ErrorMessage == null)
                    ErrorMessage = new ErrorMessage();
                ErrorMessage.ErrorCode = value.Value;
            }
        }

        public bool IsErrored
        {
            // Both checks are needed: a message can exist while holding NoError, for example after
            // ErrorCode was assigned NoError.
            get => ErrorMessage != null && ErrorMessage.ErrorCode != BLEErrorCode.NoError;
        }

        public FailableEventArgs(BLEErrorCode errorCode)
        {
            ErrorMessage = errorCode == BLEErrorCode.NoError ? null : new ErrorMessage() { ErrorCode = errorCode };
        }

        public FailableEventArgs(ErrorMessage errorMessage)
        {
            // Stores the reference as given; IsErrored copes with both a null message and one that
            // carries NoError.
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Derives from EventArgs rather than FailableEventArgs, so a state update carries no error
    /// information.
    /// </summary>
    internal class InternalCentralStateUpdateEvent : EventArgs
    {
        /// <summary>
        /// The type is qualified so it resolves to the RPC model enum rather than
        /// Telriria.Programmer.BLECentralState from the enclosing namespace.
        /// </summary>
        public RPC.Model.BLECentralState NewState;
    }

    internal class InternalPeripheralUpdateEvent : FailableEventArgs
    {
        public UpdatePeripheralRequest UpdateMessage;

        /// <summary>
        /// The base constructor reads updateMessage.Error before the field is assigned, so the
        /// request's error becomes this event's error.
        /// </summary>
        internal InternalPeripheralUpdateEvent(UpdatePeripheralRequest updateMessage) : base(updateMessage.Error)
        {
            UpdateMessage = updateMessage;
        }
    }

    internal class InternalPeripheralDiscoverEvent : FailableEventArgs
    {
        public BLEPeripheral Peripheral;
        public Dictionary<string, byte[]> AdvertisementData;
        public bool IsConnectable;

        /// <summary>
        /// Starts without error; the code that raises the event fills Peripheral, AdvertisementData
        /// and IsConnectable, and any error, afterwards.
        /// </summary>
        internal InternalPeripheralDiscoverEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalCharacteristicValueChangedEvent : FailableEventArgs
    {
        public CharacteristicValueRequest RequestCharacteristic { get; private set; }
        /// <summary>
        /// The constructor never sets this flag, so it stays false unless it is assigned after
        /// construction.
        /// </summary>
        public bool IsWriteResponse = false;
        public InternalCharacteristicValueChangedEvent(CharacteristicValueRequest requestCharacteristic) : base(requestCharacteristic.Error)
        {
            RequestCharacteristic = requestCharacteristic;
        }
    }

    internal class InternalDescriptorValueChangedEvent : FailableEventArgs
    {
        public DescriptorValueRequest RequestDescriptor { get; private set; }

        public InternalDescriptorValueChangedEvent(DescriptorValueRequest requestDescriptor)
            : base(requestDescriptor.Error)
        {
            RequestDescriptor = requestDescriptor;
        }
    }

    internal class InternalPeripheralScanningEvent : FailableEventArgs
    {
        public ScanForPeripheralsRequest Request;

        public InternalPeripheralScanningEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalPeerConnectionEvent : FailableEventArgs
    {
        public string PeerID;

        public InternalPeerConnectionEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    /// <summary>
    /// ServiceUUIDs is the input filter and Response holds the result; both are assigned after
    /// construction.
    /// </summary>
    internal class InternalLoadConnectedPeripheralsEvent : FailableEventArgs
    {
        public IList<UUID> ServiceUUIDs;

        public LoadPairedPeripheralsResponse Response;

        public InternalLoadConnectedPeripheralsEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalPeripheralConnectDisconnectEvent : FailableEventArgs
    {
        public UUID DeviceUUID;

        internal InternalPeripheralConnectDisconnectEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalPeripheralReadRSSIRequestEvent : FailableEventArgs
    {
        public UUID DeviceUUID;

        internal InternalPeripheralReadRSSIRequestEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalDiscoverServicesEvent : FailableEventArgs
    {
        public DiscoverServicesRequest Request;

        internal InternalDiscoverServicesEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalDiscoverIncludedServicesEvent : FailableEventArgs
    {
        public DiscoverIncludedServicesRequest Request;

        internal InternalDiscoverIncludedServicesEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalDiscoverCharateristicsEvent : FailableEventArgs
    {
        public DiscoverCharacteristicsRequest Request;

        internal InternalDiscoverCharateristicsEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalCharacteristicValueEvent : FailableEventArgs
    {
        public UpdateCharacteristicValueRequest Request;

        internal InternalCharacteristicValueEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalSetNotifyCharacteristicEvent : FailableEventArgs
    {
        public SetNotifyValueRequest Request;

        internal InternalSetNotifyCharacteristicEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalDiscoverDescriptorRequestEvent : FailableEventArgs
    {
        public DiscoverDescriptorsRequest Request;

        internal InternalDiscoverDescriptorRequestEvent() : base(BLEErrorCode.NoError)
        {
        }
    }

    internal class InternalDescriptorValueEvent : FailableEventArgs
    {
        public DescriptorValueRequest Request;

        internal InternalDescriptorValueEvent() : base(BLEErrorCode.NoError)
        {
        }
    }
}
