using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Reads the encoded values of logical parameter elements: the elements in the order their
    /// values stand in the returned bytes.
    /// </summary>
    public interface ICanReadLogicalParameters
    {
        Task<Tuple<IReadOnlyCollection<ElementKey>, byte[]>> ReadElementValuesAsync(IReadOnlyCollection<ElementKey> elementKeys, IContextPropertyProvider propertyProvider);
    }

    /// <summary>
    /// Writes the encoded values of logical parameter elements, in the order given, each the given
    /// number of bits wide.
    /// </summary>
    public interface ICanWriteLogicalParameters
    {
        Task WriteParameterValuesAsync(IReadOnlyCollection<ElementKey> elementsToWrite, byte[] elementData, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider);
    }
}
