/*
 * Splits the programming-mode factories into a shared base and two variants that differ only in
 * their enter command. The base carries the command code, the capability bit and the exit command.
 * The plain variant takes one timeout flag when entering programming mode, and V1a takes two.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    public interface IRequestProgrammingModeCommandFactoryBase :
        IHasCommandCode,
        IHasCapabilityBit
    {
        /// <summary>
        /// The exit command takes no arguments and yields a bool.
        /// </summary>
        IPiccoloCommand<bool> CreateExitProgrammingModeCommand();
    }

    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.")]
    public interface IRequestProgrammingModeCommandFactory :
        IRequestProgrammingModeCommandFactoryBase
    {
        IPiccoloCommand<bool> CreateEnterProgrammingModeCommand(bool forceReinitOnWirelessReconnectionTimeout);
    }

    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.")]
    public interface IRequestProgrammingModeCommandFactoryV1a :
    IRequestProgrammingModeCommandFactoryBase
    {
        /// <summary>
        /// The V1a variant adds a second flag, forceExitProgrammingModeOnWirelessInactivityTimeout,
        /// after the reconnection flag.
        /// </summary>
        IPiccoloCommand<bool> CreateEnterProgrammingModeCommand(bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout);
    }
}
