/*
 * Describes the lookup and coding service for a device's parameters. Callers find ParameterKeys by
 * name or by enumeration, fetch typed or untyped definitions, and decode, encode or quantize
 * values through the storage instead of through individual definitions. It also describes the
 * memory banks, mirrored areas and transient ranges that the definitions sit in, and it inherits
 * preset-index lookup and out-of-range notification.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// The physical definitions of a device's parameters and memory blocks, keyed by bank, block
    /// and parameter name: where each lives in memory and how its value is encoded there.
    /// </summary>
    public interface IParameterDefinitionStorage : IAvailablePresetIndicesProvider, IParameterValueIsOutOfRangeNotifier
    {
        int MemoryBankCount { get; }

        int AvailableParameterCount { get; }

        IEnumerable<MirroredParameterPair> MirroredParameterPairs { get; }

        IEnumerable<MirroredBufferArea> MirroredBuffers { get; }

        IDictionary<string, string> DualImageBlockRelationships { get; }

        IDictionary<string, AddressRangeCollection> TransientAddressRanges { get; }

        IReadOnlyDictionary<string, AddressRangeCollection> PresetChangeModifiedRanges { get; }

        IEnumerable<ParameterKey> AvailableParameters();

        /// <summary>
        /// One parameter name can map to several keys, since a key also carries bank and block.
        /// </summary>
        IEnumerable<ParameterKey> ParameterKeysFor(string parameterName);

        /// <summary>
        /// The typed lookup, by bank, block and parameter name.
        /// </summary>
        ParameterDefinition<T> DefinitionFor<T>(string memoryType, string memoryBlock, string parameterName);

        ParameterDefinition<T> DefinitionFor<T>(ParameterKey parameter);

        /// <summary>
        /// The untyped form, for callers that do not know the value type.
        /// </summary>
        ParameterDefinition DefinitionFor(ParameterKey parameter);

        /// <summary>
        /// Decodes only the requested keys from the buffer and returns their values boxed as
        /// object.
        /// </summary>
        IDictionary<ParameterKey, object> DecodeParameters(IRandomAccessBuffer buffer, IEnumerable<ParameterKey> parameters);

        /// <summary>
        /// Takes one key with a boxed value and returns the segments to write.
        /// </summary>
        IBufferSegment[] EncodeParameter(KeyValuePair<ParameterKey, object> parameterValue);

        /// <summary>
        /// Works on boxed values, so callers need not know the parameter's type.
        /// </summary>
        object QuantizeValue(ParameterKey parameter, object value);

        bool IsReadOnly(ParameterKey parameter);

        int ElementCountFor(ParameterKey key);

        IDictionary<ParameterKey, object> GetDefaultValuesFor(IEnumerable<ParameterKey> parameters);

        IDictionary<ParameterKey, object> GetMinValuesFor(IEnumerable<ParameterKey> parameters);

        IDictionary<ParameterKey, object> GetMaxValuesFor(IEnumerable<ParameterKey> parameters);

        IEnumerable<string> MemoryBanks();

        IEnumerable<string> MemoryBlocksInMemoryBank(string memoryBank);

        uint MemoryBankAddress(string memoryBankName);

        int MemoryBankSizeInBytes(string memoryBankName);
    }
}
