using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Reads and writes the elements of one logical entity (a context or a group) in a byte buffer
    /// laid out as the entity is on the device.
    /// </summary>
    public interface IBufferBackedLogicalEntityReaderWriter<out T> : ICanReadLogicalParameters, ICanWriteLogicalParameters
        where T : class, ILogicalParameterEntityInstance
    {
        T Entity { get; }

        IReadOnlyList<AddressRange> PopulatedAddressRanges { get; }

        byte[] ReadBytesFromBuffer(int indexRelativeToEntityStart, int length);

        void WriteBytesToBuffer(byte[] sourceBuffer, int sourceIndex, int length, int destinationIndexRelativeToEntityStart);

        bool GetIsElementADescendantOfEntity(ElementKey elementKey);
    }

    public interface ILogicalGroupBufferBackedReaderWriter : IBufferBackedLogicalEntityReaderWriter<ILogicalParameterGroup>
    {
    }

    public interface ILogicalContextBufferBackedReaderWriter : IBufferBackedLogicalEntityReaderWriter<ILogicalParameterContext>
    {
        ILogicalGroupBufferBackedReaderWriter GetDescendentGroupLogicalEntityReaderWriter(int groupId);
    }
}
