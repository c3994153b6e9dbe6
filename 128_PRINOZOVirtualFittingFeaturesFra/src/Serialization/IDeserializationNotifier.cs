using System;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    /// <summary>
    /// Tells whether parameter values are being deserialized, and when that has completed.
    /// </summary>
    public interface IDeserializationNotifier
    {
        event EventHandler DeserializationCompleted;

        bool IsDeserializing { get; }
        bool IsNotifyingDeserializationCompleted { get; }
    }
}
