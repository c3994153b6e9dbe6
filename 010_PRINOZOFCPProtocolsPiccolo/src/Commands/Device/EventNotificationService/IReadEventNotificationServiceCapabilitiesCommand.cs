/*
 * Contract for reading the command codes the event notification service supports. It returns one
 * integer per code in a set, in the same shape as the other capability reads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetCapabilitiesV1 instead.")]
    public interface IReadEventNotificationServiceCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
