using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.Parameters.Translators
{
    /// <summary>
    /// Offers renaming translator factories the parameters of a digital parameter access, as it
    /// names them before any translation is set on it.
    /// </summary>
    public class CustomStructureTranslatorDiscoveryContext : IParameterRenamingTranslatorDiscoveryContext
    {
        private readonly IDigitalParameterAccess _parameterAccess;

        public CustomStructureTranslatorDiscoveryContext(IDigitalParameterAccess parameterAccess, bool isPiccolo)
        {
            _parameterAccess = parameterAccess;
            IsPiccolo = isPiccolo;
        }

        public IEnumerable<ParameterIdentifier> AvailableParameters => _parameterAccess.AvailableSimpleParameterNames;

        public bool IsPiccolo { get; }

        public int ElementCount(ParameterIdentifier parameter) => _parameterAccess.ElementCount(parameter);
    }
}
