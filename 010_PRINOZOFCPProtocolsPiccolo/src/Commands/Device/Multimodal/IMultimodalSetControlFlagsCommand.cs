/*
 * Contract for changing multimodal control flags.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.SetControlFlagsV1 instead.")]
    public interface IMultimodalSetControlFlagsCommand : IHasCapabilityBit, IHasCommandCode
    {
        /// <summary>
        /// setCommandFlagsToOne chooses whether the bits given in controlFlags are set to one or
        /// cleared to zero.
        /// </summary>
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, MultimodalControlFlags controlFlags);
    }
}
