/*
 * Declares a query that yields a set of integer codes, either awaited directly or built as an
 * IPiccoloCommand with the same result type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetBleStreamTypeCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetBleStreamTypeCapabilitiesAsync();

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
