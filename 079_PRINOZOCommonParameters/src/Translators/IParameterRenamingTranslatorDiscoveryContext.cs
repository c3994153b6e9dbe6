using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// What a renaming translator factory learns of the parameters it may translate.
    /// </summary>
    public interface IParameterRenamingTranslatorDiscoveryContext
    {
        IEnumerable<ParameterIdentifier> AvailableParameters { get; }

        bool IsPiccolo { get; }

        int ElementCount(ParameterIdentifier parameter);
    }
}
