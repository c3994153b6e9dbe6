/*
 * Sends one firmware-update request code and yields a DfuErrors result, either awaited directly or
 * through a built command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuRequestV1Command : IIsSupportedCommand 
	{
		Task<DfuErrors> RequestAsync(DfuRequestsV1 request);
		IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1 request);
		

	}
}
