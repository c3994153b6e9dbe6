using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// How one element (or a whole multi-element parameter) of the logical model is encoded into
    /// the bits a device exchanges.
    /// </summary>
    public interface IElementDefinition
    {
        ElementKey DefinitionKey { get; }

        int BitCount { get; }

        int SizeInBytes { get; }

        bool IsReadOnly { get; }

        object RawMinValue { get; }

        object RawMaxValue { get; }

        object DecodeValueAsObject(byte[] buffer, OutOfRangeCallback outOfRange);

        byte[] EncodeValue(object value, OutOfRangeCallback outOfRange);

        object CastAsObject(object obj);
    }
}
