/*
 * Requests a 32-bit hash of an NVM block from a target space, length and address. Length comes
 * before address in both signatures.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuHashNvmBlockV1Command : IIsSupportedCommand 
	{
		Task<uint> HashNvmBlockAsync(DfuNvmBlockTargetIdsV1 spaceId, uint length, uint address);
		IPiccoloCommand<uint> CreateCommand(DfuNvmBlockTargetIdsV1 spaceId, uint length, uint address);
		

	}
}
