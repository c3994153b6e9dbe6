/*
 * Declares a command that writes one byte array for a whole list of context requests in a single
 * asynchronous call. An IContextPropertyProvider is passed along with the data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.LogicalModel;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParametersV1 instead.")]
    public interface IWriteParametersCommand :
        IHasCommandCode,
        IHasCapabilityBit
    {
        Task WriteParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data, IContextPropertyProvider contextPropertyProvider);
    }
}
