/*
 * Reads the emergency-management inhibit and force flag bytes, either awaited directly or built as
 * a command object.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IEmGetControlFlagsV1Command : IIsSupportedCommand 
	{
		Task<IEmGetControlFlagsV1Response> GetControlFlagsAsync();
		IPiccoloCommand<IEmGetControlFlagsV1Response> CreateCommand();
		
	}
}
