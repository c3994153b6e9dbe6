/*
 * Sets or clears inhibit and force bits; setBitsToOne picks which of the two. Both byte masks
 * default to zero, so a caller may pass just one of them.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuSetControlFlagsV1Command : IIsSupportedCommand 
	{
		Task SetControlFlagsAsync(bool setBitsToOne, byte inhibit = 0, byte force = 0);
		IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, byte inhibit = 0, byte force = 0);
		

	}
}
