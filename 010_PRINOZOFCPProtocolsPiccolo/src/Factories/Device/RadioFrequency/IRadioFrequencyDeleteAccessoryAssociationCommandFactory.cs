/*
 * Declares two ways to build a command that removes an accessory association: by context index, or
 * for the BLE remote control. A flag reports whether the second is supported.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.DeleteAccessoryV1 instead.")]
    public interface IRadioFrequencyDeleteAccessoryAssociationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The index is a plain int, and the contract does not say which values are valid.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommandToDeleteAccessoryAssociationByContextIndex(int accessoryAssociationContextIndex);

        IPiccoloCommand<INullResponse> CreateCommandToDeleteBleRemoteControlAccessoryAssociation();

        /// <summary>
        /// Nothing in the contract stops a caller from using the BLE remote control method when
        /// this is false, so check it before calling.
        /// </summary>
        bool SupportsDeletingBleRemoteControlAccessoryAssociation { get; }
    }
}
