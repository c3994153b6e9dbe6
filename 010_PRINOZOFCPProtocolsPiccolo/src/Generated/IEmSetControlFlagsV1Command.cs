/*
 * Sets or clears emergency-management inhibit and force bits; setBitsToOne picks which of the two.
 * Both masks default to zero.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IEmSetControlFlagsV1Command : IIsSupportedCommand 
	{
		Task SetControlFlagsAsync(bool setBitsToOne, byte inhibit = 0, byte force = 0);
		IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, byte inhibit = 0, byte force = 0);
		

	}
}
