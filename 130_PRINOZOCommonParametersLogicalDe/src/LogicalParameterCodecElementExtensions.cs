namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;

    /// <summary>Decodes element values read by element key (LogicalElementAccess, 066).</summary>
    public static class LogicalParameterCodecElementExtensions
    {
        /// <summary>
        /// Decodes the data read for the element keys, in their order, with the elements' definitions, and gives each
        /// key its decoded value.
        /// </summary>
        public static IDictionary<ElementKey, object> DecodeElementValues(this ILogicalParameterCodec logicalParameterCodec, byte[] data,
            IReadOnlyCollection<ElementKey> elementKeys, IElementDefinitionStorage elementDefinitionStorage)
        {
            var definitions = elementKeys.Select(key => elementDefinitionStorage.ElementToDefinitionMap[key]).ToList();
            var decoded = logicalParameterCodec.DecodeParameters(data, definitions);
            return elementKeys.Zip(definitions, (key, definition) => (key, decoded[definition].DecodedValue))
                .ToDictionary(pair => pair.key, pair => pair.DecodedValue);
        }
    }
}
