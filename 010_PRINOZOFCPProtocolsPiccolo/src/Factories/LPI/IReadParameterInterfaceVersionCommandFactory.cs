using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for reading the LPI version.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetVersionV1 instead.")]
    public interface IReadParameterInterfaceVersionCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates the Read Parameter Interface Version command.
        /// </summary>
        IPiccoloCommand<ILogicalParameterInterfaceVersion> CreateCommand();
    }
}
