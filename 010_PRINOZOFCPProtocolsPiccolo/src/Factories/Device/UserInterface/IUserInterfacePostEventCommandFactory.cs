/*
 * Declares a factory contract for a command posting an int event id with control flags, yielding
 * INullResponse, plus that byte-sized flags enum.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.PostEventV1 instead.")]
    public interface IUserInterfacePostEventCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int eventId, UserInterfacePostEventControlFlags controlFlags);
    }

    [Flags]
    public enum UserInterfacePostEventControlFlags : byte
    {
        None = 0,
        /// <summary>
        /// Bits 0 to 3 match the first four execute-feature flags by name and value;
        /// InhibitIndicator | InhibitEarToEar is 0x05.
        /// </summary>
        InhibitIndicator = 1 << 0,
        InhibitLocal = 1 << 1,
        InhibitEarToEar = 1 << 2,
        InhibitGatt = 1 << 3
    }
}
