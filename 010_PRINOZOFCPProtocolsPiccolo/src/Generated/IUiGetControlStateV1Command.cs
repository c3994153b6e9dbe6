/*
 * Returns a byte array for a given UiControlObjectIds value. CreateCommand takes the same
 * argument, so the identifier is fixed when the command is built.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetControlStateV1Command : IIsSupportedCommand
	{
		Task<byte[]> GetControlStateAsync(UiControlObjectIds objectId);

		IPiccoloCommand<byte[]> CreateCommand(UiControlObjectIds objectId);
	}
}
