/*
 * Reads V1a package info, which adds a control-parcel count. The async form accepts a cancellation
 * token; CreateCommand takes none.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuGetPackageInfoV1aCommand : IIsSupportedCommand 
	{
		Task<IDfuGetPackageInfoV1aResponse> GetPackageInfoAsync(CancellationToken cancellationToken = default);
		IPiccoloCommand<IDfuGetPackageInfoV1aResponse> CreateCommand();
		
	}
}
