using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// A discoverable factory of renaming translators; its component is the sequence of translators
    /// it creates for a context.
    /// </summary>
    public abstract class ParameterRenamingTranslatorFactory : ComponentFactory<IParameterRenamingTranslatorDiscoveryContext>
    {
        public override Type ComponentType => typeof(IEnumerable<ParameterRenamingTranslator>);
    }

    public abstract class ParameterRenamingTranslatorFactory<TTranslator> : ParameterRenamingTranslatorFactory
        where TTranslator : ParameterRenamingTranslator
    {
        public abstract IEnumerable<TTranslator> CreateTranslatorAssociations(IParameterRenamingTranslatorDiscoveryContext context);

        public override object CreateComponent(IParameterRenamingTranslatorDiscoveryContext context) => CreateTranslatorAssociations(context);
    }
}
