/*
 * Contract for reading a MAC address as a DeviceAddress.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ReadMacAddressV1 instead.")]
    public interface IRadioFrequencyReadMacAddressCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// readRecoveryAddress chooses the recovery address instead of the normal one.
        /// </summary>
        Task<DeviceAddress> ReadMacAddressAsync(bool readRecoveryAddress);
    }
}
