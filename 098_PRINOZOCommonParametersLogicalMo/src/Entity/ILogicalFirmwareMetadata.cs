using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// The logical parameter model of one logical parameter interface version.
    /// </summary>
    public interface ILogicalFirmwareMetadata
    {
        ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }

        IReadOnlyList<ILogicalParameterContext> Contexts { get; }
    }
}
