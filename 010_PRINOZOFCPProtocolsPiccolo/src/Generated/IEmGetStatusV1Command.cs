/*
 * Reads the emergency-management status as a single bool, either awaited directly or built as a
 * command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IEmGetStatusV1Command : IIsSupportedCommand 
	{
		Task<bool> GetStatusAsync();
		IPiccoloCommand<bool> CreateCommand();
		
	}
}
