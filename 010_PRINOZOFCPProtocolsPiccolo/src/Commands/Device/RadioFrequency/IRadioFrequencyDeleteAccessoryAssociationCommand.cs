/*
 * Contract for deleting accessory associations, either one by context index or the remote-control
 * association.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.DeleteAccessoryV1 instead.")]
    public interface IRadioFrequencyDeleteAccessoryAssociationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task DeleteAccessoryAssociationAsync(int accessoryAssociationContextIndex);

        /// <summary>
        /// Read SupportsDeletingBleRemoteControlAccessoryAssociation before calling this.
        /// </summary>
        Task DeleteBleRemoteControlAccessoryAssociationAsync();

        /// <summary>
        /// Reports whether the remote-control deletion is available for this implementation.
        /// </summary>
        bool SupportsDeletingBleRemoteControlAccessoryAssociation
        {
            get;
        }
    }
}
