/*
 * Returns a set of integer codes. The async getter takes an optional forceRead flag that defaults
 * to false, while CreateCommand takes no arguments at all.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetFeatureIdCapabilitiesV1Command : IIsSupportedCommand
	{
		Task<ISet<int>> GetFeatureIdCapabilitiesAsync(bool forceRead = false);

		IPiccoloCommand<ISet<int>> CreateCommand();
	}
}
