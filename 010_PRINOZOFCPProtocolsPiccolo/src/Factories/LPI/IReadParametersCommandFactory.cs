using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="Commands.ReadParametersCommand"/>s.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParametersV1 instead.")]
    public interface IReadParametersCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates a Read Parameters command for reading parameters by their identifiers from the specified context.
        /// </summary>
        /// <param name="contexts">The collection of protocol contexts containing the context identifiers
        /// and the parameter identifiers inside each context for which we wish to receive responses.</param>
        /// <returns>
        /// An <see cref="ReadParametersCommand"/> that can be transmitted to the target.
        /// </returns>
        IPiccoloCommand CreateCommand(IList<ProtocolContextRequest> contexts);
    }
}
