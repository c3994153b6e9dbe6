/*
 * Command contract that reads information on one enum item, addressed by context index, parameter
 * index and enum item index.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetEnumInfoV1 instead.")]
    public interface IDebugReadEnumInformationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<DebugEnumInformation> ReadEnumInfoAsync(int contextIndex, int parameterIndex, int enumItemIndex);
    }
}
