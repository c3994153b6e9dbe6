/*
 * Base class for deserializing instrument values. Both public entry points lead into one routine.
 * That routine validates the input, then opens a transaction supplied by the subclass. It runs the
 * subclass's deserialization while IsDeserializing is true, then raises DeserializationCompleted
 * while IsNotifyingDeserializationCompleted is true. Each flag is reset in a finally block, so it
 * is cleared even when deserialization or an event handler throws. Handlers run while the
 * transaction is still open, and the transaction is disposed only after they return.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    public abstract class DeserializationNotifierBase : IDeserializationNotifier, ISerializationTransactionFactory
    {
        public event EventHandler DeserializationCompleted;
        public bool IsDeserializing { get; set; }
        public bool IsNotifyingDeserializationCompleted { get; private set; }

        public void Deserialize(ModeledInstrumentValues instrumentValues)
        {
            DeserializeCommon(instrumentValues);
        }

        public void DeserializeDigitalOnly(DigitalInstrumentValues instrumentValues)
        {
            DeserializeCommon(instrumentValues);
        }

        private void DeserializeCommon(InstrumentValues instrumentValues)
        {
            // Validation runs before the transaction is opened, so a validator that throws leaves
            // no transaction behind.
            ValidateDeserialization(instrumentValues);

            using (BeginSerializationTransaction())
            {
                IsDeserializing = true;

                try
                {
                    DeserializeProtected(instrumentValues);
                }
                finally
                {
                    IsDeserializing = false;
                }

                // This point is reached only if DeserializeProtected returned normally, so a
                // failed deserialization raises no completion event.
                IsNotifyingDeserializationCompleted = true;

                try
                {
                    DeserializationCompleted?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    IsNotifyingDeserializationCompleted = false;
                }
            }
        }

        protected virtual void ValidateDeserialization(InstrumentValues instrumentValues)
        {
        }

        protected abstract void DeserializeProtected(InstrumentValues instrumentValues);
        public abstract IDisposable BeginSerializationTransaction();
        public abstract event EventHandler<SerializationEventArgs> SerializationTransactionCompleted;
    }
}
