/*
 * Declares how to get a Piccolo command whose response is typed as DeviceAddress. A single flag
 * chooses whether the recovery address is read.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ReadMacAddressV1 instead.")]
    public interface IRadioFrequencyReadMacAddressCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The same isRecoveryAddress flag appears on the write factory, so use matching values
        /// when reading back an address you have just written.
        /// </summary>
        IPiccoloCommand<DeviceAddress> CreateCommand(bool isRecoveryAddress);
    }
}
