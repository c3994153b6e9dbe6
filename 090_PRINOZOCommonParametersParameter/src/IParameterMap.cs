using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    /// <summary>
    /// Maps the names the program uses for parameters to the firmware parameters (a volatile and a
    /// non-volatile key) that hold them, and back.
    /// </summary>
    public interface IParameterMap : IContainsParameterName
    {
        IEnumerable<ParameterKey> AllParameterKeys { get; }

        IEnumerable<MirroredParameterPair> AllMirroredParameterPairs { get; }

        IEnumerable<ParameterIdentifier> AllSimpleParameterNames { get; }

        MirroredParameterPair this[ParameterIdentifier parameterId] { get; }

        ParameterIdentifier this[ParameterKey parameterKey] { get; }

        bool Contains(ParameterKey parameterKey);
    }
}
