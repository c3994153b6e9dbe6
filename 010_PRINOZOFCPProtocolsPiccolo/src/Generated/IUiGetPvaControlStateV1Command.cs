/*
 * Returns a single byte, either awaited or wrapped in an IPiccoloCommand<byte>. Neither member
 * takes arguments.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetPvaControlStateV1Command : IIsSupportedCommand
	{
		Task<byte> GetPvaControlStateAsync();

		IPiccoloCommand<byte> CreateCommand();
	}
}
