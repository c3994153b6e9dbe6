using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators.StringEncoding;

namespace PRINOZO.TeldeLia.Parameters.Translators.StringEncoding
{
  /// <summary>
  /// Translator Factory producing translators that use Unsafe Code pages to create parameter values
  /// </summary>
  public class MdaStringTranslatorFactory : StringTranslatorFactoryBase
  {
    /// <summary>
    /// Built lazily on first access and kept afterwards; it is not static, so each factory instance
    /// holds its own map.
    /// </summary>
    private Dictionary<ParameterIdentifier, StringTranslatorTargetDefinition> _parameterDictionary;

    /// <summary>
    /// The parameter dictionary driving the unsafe translator instances to be produced
    /// </summary>
    protected override Dictionary<ParameterIdentifier, StringTranslatorTargetDefinition> ParameterDictionary
    {
      get
      {
        // Patient names are decoded as UTF-16 little-endian (Encoding.Unicode), so each character
        // takes two bytes of the stored value.
        return _parameterDictionary ??= new Dictionary<ParameterIdentifier, StringTranslatorTargetDefinition>(1)
        {
          [new ParameterIdentifier("MDA_PatientNameUnsafe")] =
            new(new ParameterIdentifier("MDA_PatientName"), Encoding.Unicode)
        };
      }
    }
  }
}
