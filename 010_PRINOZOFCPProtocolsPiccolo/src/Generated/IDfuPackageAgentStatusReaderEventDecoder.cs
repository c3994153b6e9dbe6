/*
 * Decodes V1a status responses, and also offers async reads of V1a status and V1a package info.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuPackageAgentStatusReaderEventDecoder : ICanDecodeResponse<IDfuGetStatusV1aResponse>
	{
		Task<IDfuGetStatusV1aResponse> GetDeviceFirmwareUpgradeStatusAsync();
		Task<IDfuGetPackageInfoV1aResponse> GetDeviceFirmwareUpgradePackageInformationAsync();
	}
}
