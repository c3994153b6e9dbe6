/*
 * Command contract that reads debug information for one parameter, addressed by a context id
 * together with a parameter id.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetParameterInfoV1 instead.")]
    public interface IDebugReadParameterInformationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ParameterDebugInformation> ReadParameterInfoAsync(int contextId, int parameterId);
    }
}
