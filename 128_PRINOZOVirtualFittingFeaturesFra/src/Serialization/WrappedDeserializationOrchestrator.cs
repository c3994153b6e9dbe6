/*
 * Forwards serialization, registry queries, transaction scopes and the completion event to an
 * inner orchestrator, while deserialization runs through this class's own inherited notifier path
 * first. That path ends in DeserializeProtected, which picks the inner deserialize method by the
 * runtime type of the values. A caller can therefore hold one object that both reports
 * deserialization and reuses the inner orchestrator's registered parameters and state.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;

    public class WrappedDeserializationOrchestrator : DeserializationNotifierBase, ISerializationOrchestrator, IReadOnlyParameterRegistry
    {
        private readonly ISerializationOrchestrator _innerSerializationOrchestrator;

        public WrappedDeserializationOrchestrator(ISerializationOrchestrator innerSerializationOrchestrator)
        {
            // A null inner orchestrator is rejected here, so every later forward can use it
            // without checks.
            innerSerializationOrchestrator.ThrowIfNull(nameof(innerSerializationOrchestrator));
            _innerSerializationOrchestrator = innerSerializationOrchestrator;
        }

        public IReadOnlyCollection<ParameterIdentifier> RegisteredParameters
        {
            get { return _innerSerializationOrchestrator.RegisteredParameters; }
        }

        /// <summary>
        /// Handlers are attached to the inner orchestrator's event rather than stored here, so they
        /// receive exactly the events the inner instance raises.
        /// </summary>
        public override event EventHandler<SerializationEventArgs> SerializationTransactionCompleted
        {
            add
            {
                _innerSerializationOrchestrator.SerializationTransactionCompleted += value;
            }

            remove
            {
                _innerSerializationOrchestrator.SerializationTransactionCompleted -= value;
            }
        }

        public ReadOnlyModeledInstrumentValues Serialize(bool includeValuesNotToBeWrittenToAnAid = false)
        {
            return _innerSerializationOrchestrator.Serialize(includeValuesNotToBeWrittenToAnAid);
        }

        public ReadOnlyModeledInstrumentValues SerializePreset(int preset)
        {
            return _innerSerializationOrchestrator.SerializePreset(preset);
        }

        public ReadOnlyModeledInstrumentValues SerializeStreaming()
        {
            return _innerSerializationOrchestrator.SerializeStreaming();
        }

        protected override void DeserializeProtected(InstrumentValues instrumentValues)
        {
            // Modeled values go to the inner full Deserialize; any other values are cast to
            // DigitalInstrumentValues, so a type that is neither throws InvalidCastException.
            if (instrumentValues is ModeledInstrumentValues mivToDeserialize)
            {
                _innerSerializationOrchestrator.Deserialize(mivToDeserialize);
            }
            else
            {
                DigitalInstrumentValues divToDeserialize = (DigitalInstrumentValues)instrumentValues;
                _innerSerializationOrchestrator.DeserializeDigitalOnly(divToDeserialize);
            }
        }

        /// <summary>
        /// The scope belongs to the inner orchestrator, so disposing the returned handle ends that
        /// inner scope.
        /// </summary>
        public override IDisposable BeginSerializationTransaction()
        {
            return _innerSerializationOrchestrator.BeginSerializationTransaction();
        }

        public bool GetIsParameterRegisteredAsReadOnly(ParameterIdentifier parameterIdentifier)
        {
            return _innerSerializationOrchestrator.GetIsParameterRegisteredAsReadOnly(parameterIdentifier);
        }
    }
}
