using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Packs element values into the byte stream a device's logical parameter commands carry, and
    /// unpacks them.
    /// </summary>
    public interface ILogicalParameterCodec : IElementValueIsOutOfRangeNotifier
    {
        (byte[] EncodedData, IDictionary<ElementKey, byte> ElementBitOffsets) EncodeParameters(IEnumerable<KeyValuePair<IElementDefinition, object>> elementValues);

        IDictionary<IElementDefinition, DecodedElementInfo> DecodeParameters(byte[] data, IEnumerable<IElementDefinition> definitions);
    }
}
