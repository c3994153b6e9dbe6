using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    /// <summary>
    /// Serializes the registered parameters to instrument values and deserializes instrument values into them.
    /// </summary>
    public interface ISerializationOrchestrator : IDeserializationNotifier, ISerializationTransactionFactory, IReadOnlyParameterRegistry
    {
        ReadOnlyModeledInstrumentValues Serialize(bool includeValuesNotToBeWrittenToAnAid = false);
        ReadOnlyModeledInstrumentValues SerializePreset(int preset);
        ReadOnlyModeledInstrumentValues SerializeStreaming();
        void Deserialize(ModeledInstrumentValues instrumentValues);
        void DeserializeDigitalOnly(DigitalInstrumentValues instrumentValues);
    }
}
