/*
 * Emergency-management no-op: NoOpAsync yields nothing, and the command's response type is
 * INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IEmNoOpV1Command : IIsSupportedCommand 
	{
		Task NoOpAsync();
		IPiccoloCommand<INullResponse> CreateCommand();
		

	}
}
