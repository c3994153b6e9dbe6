using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.TeldeLia.Parameters.Translators.DateTimeEncoding
{
  /// <summary>
  /// Translator for date/time expressed as seconds since the epoch.
  /// </summary>
  public class SecondsSinceStructureTranslator : ParameterRenamingTranslator<DateTimeOffset>
  {
    private readonly SecondsSinceTranslator _translator;
    private readonly ParameterIdentifier _unsafeParameter;

    /// <summary>
    /// Initializes a new instance of the <see cref="SecondsSinceStructureTranslator"/> class.
    /// </summary>
    /// <param name="unsafeParameter">The unsafe parameter holding the seconds value.</param>
    /// <param name="parameter">The readable target parameter.</param>
    /// <param name="translator">The seconds-since translator.</param>
    public SecondsSinceStructureTranslator(ParameterIdentifier unsafeParameter, ParameterIdentifier parameter,
      SecondsSinceTranslator translator) : base(parameter, new[] { unsafeParameter })
    {
      _translator = translator;
      _unsafeParameter = unsafeParameter;
    }

    /// <summary>
    /// Returns an element count where the value may be overridden by derived classes.
    /// </summary>
    /// <returns>
    /// A non-null value indicating the element count.
    /// </returns>
    public override int? OverrideElementCount => 1;

    /// <inheritdoc />
    public override DateTimeOffset Deserialize(DigitalInstrumentValues variables)
    {
      // The stored value must be a boxed uint, otherwise the cast throws.
      var uint32 = (uint)variables[_unsafeParameter]!;
      return _translator.Deserialize(uint32);
    }

    /// <inheritdoc />
    public override DigitalInstrumentValues Serialize(DateTimeOffset structureToSerialize,
      IDictionary<ParameterIdentifier, object> parameters)
    {
      // A date before the epoch throws here, so nothing is written for it.
      uint uint32 = _translator.Serialize(structureToSerialize);
      return new DigitalInstrumentValues { [_unsafeParameter] = uint32 };
    }
  }
}
