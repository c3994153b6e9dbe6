/*
 * Reads V1a firmware-update status, which adds a parcel-write flag, directly or as a command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetStatusV1aCommand : IIsSupportedCommand 
	{
		Task<IDfuGetStatusV1aResponse> GetStatusAsync();
		IPiccoloCommand<IDfuGetStatusV1aResponse> CreateCommand();
		

	}
}
