/*
 * Contract for reading radio frequency supported command codes, returned as a set of integers with
 * one per code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetCapabilitiesV1 instead.")]
    public interface IReadRadioFrequencyCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
