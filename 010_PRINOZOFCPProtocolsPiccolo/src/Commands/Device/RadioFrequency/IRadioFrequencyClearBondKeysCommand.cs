/*
 * Contract for clearing all stored bond keys at once. No argument narrows the call to a single
 * key.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ClearBondKeysV1 instead.")]
    public interface IRadioFrequencyClearBondKeysCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ClearAllBondKeysAsync();
    }
}
