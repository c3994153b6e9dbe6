/*
 * Reads firmware-update package info. The async form accepts an optional cancellation token, while
 * CreateCommand takes no arguments at all.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetPackageInfoV1Command : IIsSupportedCommand 
	{
		Task<IDfuGetPackageInfoV1Response> GetPackageInfoAsync(CancellationToken cancellationToken = default);
		IPiccoloCommand<IDfuGetPackageInfoV1Response> CreateCommand();
		
	}
}
