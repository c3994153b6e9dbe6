using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Interface to the Piccolo protocol and supporting commands.
    /// </summary>
    public interface IPiccoloProtocol : IProtocol, IBuildDependentCommandSet
    {
        /// <summary>
        /// Gets the instance of the Subscription Manager.
        /// </summary>
        IEnsSubscriptionManager SubscriptionManager { get; }

        /// <summary>
        /// Gets the Packet Transport to be used.
        /// </summary>
        IPacketTransport PacketTransport { get; }

        /// <summary>
        /// Gets Piccolo Generated Services.
        /// </summary>
        IPiccoloProtocolServices Services { get; }

        /// <summary>
        /// Gets Piccolo Virtual Commands.
        /// </summary>
        IPiccoloVirtualCommands VirtualCommands { get; }

        /// <summary>
        /// Gets the Piccolo Command Processor.
        /// </summary>
        IPiccoloCommandProcessor CommandProcessor { get; }
    }
}
