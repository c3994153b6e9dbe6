using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// The custom translators a factory offers, by the parameter each converts.
    /// </summary>
    public class CustomTranslatorAssociations
    {
        public CustomTranslatorAssociations(int capacity = 0)
        {
            Associations = new Dictionary<ParameterIdentifier, CustomTranslator>(capacity);
        }

        public Dictionary<ParameterIdentifier, CustomTranslator> Associations { get; }
    }
}
