using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Capabilities
{
    /// <summary>
    /// Interface for piccolo commands required to determine the build dependent command set.
    /// </summary>
    public interface ICapabilitiesCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets the capability this command factory supports.
        /// </summary>
        CapabilityType CapabilityType { get; }

        /// <summary>
        /// Creates the command instance.
        /// </summary>
        /// <returns>An instance of the command.</returns>
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
