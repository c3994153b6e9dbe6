/*
 * Declares an obsolete async write of compressed parameter bytes for a list of contexts. The bytes
 * are supplied with per-element bit counts keyed by ElementKey and an IContextPropertyProvider.
 */
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCompressedParametersV1a instead.")]
    public interface IWriteCompressedParametersCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task WriteCompressedParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data,
            IDictionary<ElementKey, byte> elementBitCounts,
            IContextPropertyProvider contextPropertyProvider);
    }
}
