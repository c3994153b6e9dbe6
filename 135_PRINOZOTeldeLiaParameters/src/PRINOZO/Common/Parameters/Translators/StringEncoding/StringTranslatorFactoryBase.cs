using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.StringEncoding
{
    /// <summary>
    /// Offers each stored byte-array parameter of ParameterDictionary that a device has as a string
    /// parameter, decoded with the encoding its definition names.
    /// </summary>
    public abstract class StringTranslatorFactoryBase : ParameterRenamingTranslatorFactory<ParameterRenamingTranslator<string>>
    {
        /// <summary>Stored parameters by the string parameter each is offered as.</summary>
        protected abstract Dictionary<ParameterIdentifier, StringTranslatorTargetDefinition> ParameterDictionary { get; }

        public override bool IsComponentSupportedFor(IParameterRenamingTranslatorDiscoveryContext context)
        {
            return ParameterDictionary.Keys.Any(parameter => context.AvailableParameters.Contains(parameter));
        }

        public override IEnumerable<ParameterRenamingTranslator<string>> CreateTranslatorAssociations(IParameterRenamingTranslatorDiscoveryContext context)
        {
            foreach (var source in ParameterDictionary.Where(p => context.AvailableParameters.Contains(p.Key)))
            {
                yield return new EncodedStringStructureTranslator(source.Key, source.Value, context.ElementCount(source.Key));
            }
        }
    }
}
