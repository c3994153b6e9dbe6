/*
 * No-op command: NoOpAsync yields no value, and the command's response type is INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuNoOpV1Command : IIsSupportedCommand 
	{
		Task NoOpAsync();
		IPiccoloCommand<INullResponse> CreateCommand();
		

	}
}
