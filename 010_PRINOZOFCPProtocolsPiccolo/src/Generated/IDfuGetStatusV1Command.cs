/*
 * Reads V1 firmware-update status, either awaited directly or built as a command object.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetStatusV1Command : IIsSupportedCommand 
	{
		Task<IDfuGetStatusV1Response> GetStatusAsync();
		IPiccoloCommand<IDfuGetStatusV1Response> CreateCommand();
		
	}
}
