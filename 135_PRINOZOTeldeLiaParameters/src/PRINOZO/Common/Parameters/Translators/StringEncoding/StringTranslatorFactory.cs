using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.StringEncoding
{
    /// <summary>
    /// Offers the device's stored strings as string parameters, as its sibling
    /// MdaStringTranslatorFactory does for the manufacturer data area. No file of this source names
    /// those parameters, so its dictionary is empty and it supports no device.
    /// </summary>
    public class StringTranslatorFactory : StringTranslatorFactoryBase
    {
        protected override Dictionary<ParameterIdentifier, StringTranslatorTargetDefinition> ParameterDictionary { get; } =
            new Dictionary<ParameterIdentifier, StringTranslatorTargetDefinition>();
    }
}
