using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// A discoverable factory of custom translators; its component is a CustomTranslatorAssociations.
    /// </summary>
    public abstract class CustomTranslatorFactory : ComponentFactory<ICustomTranslatorDiscoveryContext>
    {
        public override Type ComponentType => typeof(CustomTranslatorAssociations);

        public abstract CustomTranslatorAssociations CreateTranslatorAssociations(ICustomTranslatorDiscoveryContext context);

        public override object CreateComponent(ICustomTranslatorDiscoveryContext context) => CreateTranslatorAssociations(context);
    }
}
