using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// Offers the parameters of a set of values; a value that is a list counts its items as elements.
    /// </summary>
    public class ParameterRenamingTranslatorDiscoveryContext : IParameterRenamingTranslatorDiscoveryContext
    {
        private readonly InstrumentValues _values;

        public ParameterRenamingTranslatorDiscoveryContext(InstrumentValues values, bool isPiccolo)
        {
            _values = values;
            IsPiccolo = isPiccolo;
        }

        public IEnumerable<ParameterIdentifier> AvailableParameters => _values.Keys;

        public bool IsPiccolo { get; }

        public int ElementCount(ParameterIdentifier parameter) => _values[parameter] is IList list ? list.Count : 1;
    }
}
