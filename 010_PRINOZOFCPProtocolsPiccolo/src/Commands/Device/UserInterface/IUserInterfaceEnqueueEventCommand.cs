/*
 * Declares an obsolete async command that posts a user interface event, given an int eventId and
 * UserInterfacePostEventControlFlags, and returns no data.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.PostEventV1 instead.")]
    public interface IUserInterfaceEnqueueEventCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task EnqueueUserInterfaceEventAsync(int eventId, UserInterfacePostEventControlFlags controlFlags);
    }
}
