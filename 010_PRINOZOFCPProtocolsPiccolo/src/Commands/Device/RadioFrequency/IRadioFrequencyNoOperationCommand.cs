/*
 * Contract for running the radio frequency no-operation command, which has no arguments and no
 * result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.NoOpV1 instead.")]
    public interface IRadioFrequencyNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunRadioFrequencyNoOperationCommandAsync();
    }
}
