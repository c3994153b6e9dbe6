/*
 * Posts one emergency-management event code together with a flag for playing an indicator. The
 * response type is INullResponse, so no value comes back.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IEmPostEventV1Command : IIsSupportedCommand 
	{
		Task PostEventAsync(EmergencyManagementEvents code, bool playIndicator);
		IPiccoloCommand<INullResponse> CreateCommand(EmergencyManagementEvents code, bool playIndicator);
		

	}
}
