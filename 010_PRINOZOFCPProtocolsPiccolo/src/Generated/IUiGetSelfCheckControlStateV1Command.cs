/*
 * Declares a single-byte query: the async getter and CreateCommand both yield a byte and take no
 * parameters.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetSelfCheckControlStateV1Command : IIsSupportedCommand
	{
		Task<byte> GetSelfCheckControlStateAsync();

		IPiccoloCommand<byte> CreateCommand();
	}
}
