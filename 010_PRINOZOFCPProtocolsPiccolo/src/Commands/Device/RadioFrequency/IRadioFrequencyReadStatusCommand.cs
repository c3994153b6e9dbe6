/*
 * Contract for reading radio state as RadioStatuses, a flags enum in which several bits may be set
 * together.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetStatusV1a instead.")]
    public interface IRadioFrequencyReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<RadioStatuses> ReadRadioFrequencyStatusAsync();
    }
}
