/*
 * Event data for a finished serialization. It holds the serialized read-only instrument values and
 * an optional set of parameter identifiers to leave out when writing to the live device. That set
 * is null when the caller omits it.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    public class SerializationEventArgs : EventArgs
    {
        private readonly ReadOnlyModeledInstrumentValues _serializedData;

        public SerializationEventArgs(ReadOnlyModeledInstrumentValues serializedData, IReadOnlyCollection<ParameterIdentifier> parametersToExcludeFromWritingToLiveDevice = null)
        {
            _serializedData = serializedData;
            ParametersToExcludeFromWritingToLiveDevice = parametersToExcludeFromWritingToLiveDevice;
        }

        public ReadOnlyModeledInstrumentValues SerializedData => _serializedData;
        public IReadOnlyCollection<ParameterIdentifier> ParametersToExcludeFromWritingToLiveDevice { get; }
    }
}
