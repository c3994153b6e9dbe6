using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="WriteParametersCommand"/>s.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParametersV1 instead.")]
    public interface IWriteParametersCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates a write parameters command which is used to write element values to specific contexts which describe their offsets into a data array.
        /// 
        /// This method returns an uncompressed write command. If you wish to use compressed write commands, use the ILogicalParametersWriteCommandFactory
        /// <see cref="IWriteLogicalParametersCommandFactory.IsCompressedWriteCommand"/>
        /// </summary>
        /// <param name="contexts">A list of all the contexts involved in this write.</param>
        /// <param name="data">The data we are writing to the hearing instrument expressed as raw bytes.  Data must be 8-byte about for each context sent in the Piccolo message.</param>
        /// <param name="contextPropertyProvider">A context property provider that defines properties of the contexts which are necessary to send a write command.</param>
        /// <returns>A <see cref="Commands.WriteParametersCommand"/> that can be transmitted to the hearing instrument.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(IList<ProtocolContextRequest> contexts, byte[] data, IContextPropertyProvider contextPropertyProvider);
    }
}
