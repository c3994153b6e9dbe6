/*
 * Declares how to get a Piccolo command that writes a DeviceAddress. A flag chooses whether the
 * recovery address is the target, and the response is typed as INullResponse.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.WriteMacAddressV1 instead.")]
    public interface IRadioFrequencyWriteMacAddressCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Pass the same isRecoveryAddress value to the read factory to read back the address that
        /// was written.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(DeviceAddress macAddress, bool isRecoveryAddress);
    }
}
