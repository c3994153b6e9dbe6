/*
 * Contract for driving one switch matrix output pin, chosen by number, to a true or false value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetSwmOutputValueV1 instead.")]
    public interface INfmiSetSwitchMatrixOutputValueCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetSwitchMatrixOutputValueAsync(int pinNumber, bool pinValue);
    }
}
