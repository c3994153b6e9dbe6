using System;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    /// <summary>
    /// Groups parameter changes: the changes made while a transaction is open are reported together when the
    /// outermost one is disposed.
    /// </summary>
    public interface ISerializationTransactionFactory
    {
        event EventHandler<SerializationEventArgs> SerializationTransactionCompleted;

        IDisposable BeginSerializationTransaction();
    }
}
