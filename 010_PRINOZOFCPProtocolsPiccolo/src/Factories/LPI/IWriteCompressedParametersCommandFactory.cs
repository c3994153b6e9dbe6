using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="WriteCompressedParametersCommand"/>s.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCompressedParametersV1a instead.")]
    public interface IWriteCompressedParametersCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates a write compressed parameters command which is used to write element values to specific contexts which describe their bit plane order.
        /// 
        /// Compressed writes use a special compression algorithm, element index independent, to minimize efficiency loss.
        /// Maximum entry size in bits is emitted from a call to this method.
        /// 
        /// </summary>
        /// <param name="contexts">A list of all the contexts involved in this write.</param>
        /// <param name="data">The data we are writing to the hearing instrument expressed as raw bytes. 
        /// Data must be 8-byte aligned inside the full context expressed in 64-bit compression words.</param>
        /// <param name="elementBitCounts">Specifies the bit sizes of each element in the data argument. Always initialized.</param>
        /// <param name="contextPropertyProvider">A context property provider that defines properties of the contexts which are necessary to send a write command.</param>
        /// <returns>A <see cref="WriteCompressedParametersCommand"/> that can be transmitted to the hearing instrument.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(IList<ProtocolContextRequest> contexts, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider);
    }
}
