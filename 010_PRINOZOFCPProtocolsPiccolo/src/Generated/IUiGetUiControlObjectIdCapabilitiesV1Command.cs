/*
 * Returns a set of integer codes without any input, either through
 * GetUiControlObjectIdCapabilitiesAsync or through an equivalent IPiccoloCommand.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetUiControlObjectIdCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetUiControlObjectIdCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
