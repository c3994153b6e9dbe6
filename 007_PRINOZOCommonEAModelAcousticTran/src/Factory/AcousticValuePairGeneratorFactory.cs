using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Factory
{
    /// <summary>
    /// Creates the generator of acoustic value pairs, which builds each parameter's translator from
    /// the definition and translator type maps.
    /// </summary>
    public class AcousticValuePairGeneratorFactory : ComponentFactory<EAModelCreationContext>
    {
        public override bool IsComponentSupportedFor(EAModelCreationContext context) => true;

        public override Type ComponentType => typeof(IAcousticValuePairGenerator);

        public override object CreateComponent(EAModelCreationContext context) => new AcousticValuePairGenerator(context.Logger);
    }
}
