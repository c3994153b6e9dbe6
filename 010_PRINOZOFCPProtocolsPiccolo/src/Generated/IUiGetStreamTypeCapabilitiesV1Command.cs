/*
 * Declares a capability query returning ISet<int>, so duplicate codes collapse into one entry. The
 * command form carries the same result type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamTypeCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetStreamTypeCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
