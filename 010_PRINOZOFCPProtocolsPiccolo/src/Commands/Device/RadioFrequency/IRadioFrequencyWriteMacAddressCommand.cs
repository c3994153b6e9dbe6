/*
 * Contract for writing a radio MAC address.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.WriteMacAddressV1 instead.")]
    public interface IRadioFrequencyWriteMacAddressCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// isRecoveryAddress chooses the recovery slot, matching readRecoveryAddress on
        /// IRadioFrequencyReadMacAddressCommand.
        /// </summary>
        Task WriteRadioFrequencyMacAddressAsync(
            DeviceAddress macAddress,
            bool isRecoveryAddress);
    }
}
