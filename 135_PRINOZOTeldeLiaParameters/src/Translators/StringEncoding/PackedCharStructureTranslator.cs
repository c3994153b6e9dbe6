using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.TeldeLia.Parameters.Translators.StringEncoding
{
  /// <summary>
  /// Create a <see cref="string"/> from a uint32 where each byte is considered
  /// a separate character.
  /// </summary>
  public class PackedCharStructureTranslator : ParameterRenamingTranslator<string>
  {
    /// <summary>
    /// The translator holds the byte-to-character rule, while this class only moves the single raw
    /// value in and out of the parameter set.
    /// </summary>
    private readonly CustomTranslator<uint, string> _translator;
    private readonly ParameterIdentifier _unsafeParameter;

    /// <summary>
    /// Initializes a new instance of the <see cref="PackedCharStructureTranslator"/> class.
    /// </summary>
    /// <param name="unsafeParameter">The unsafe parameter holding the packed value.</param>
    /// <param name="parameter">The readable target parameter.</param>
    /// <param name="translator">The packed character translator.</param>
    public PackedCharStructureTranslator(ParameterIdentifier unsafeParameter, ParameterIdentifier parameter,
      CustomTranslator<uint, string> translator) : base(parameter, new[] { unsafeParameter })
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
    public override string Deserialize(DigitalInstrumentValues variables)
    {
      // The stored value must be a boxed uint; a missing entry or any other numeric type makes
      // this unboxing cast throw.
      var uint32 = (uint)variables[_unsafeParameter]!;
      return _translator.Deserialize(uint32);
    }

    /// <inheritdoc />
    public override DigitalInstrumentValues Serialize(string structureToSerialize,
      IDictionary<ParameterIdentifier, object> parameters)
    {
      // Text longer than four characters is cut by the packed translator, so a round trip may
      // return a shorter string.
      uint uint32 = _translator.Serialize(structureToSerialize);
      // Only the unsafe source is written back, because the readable target is derived from it.
      return new DigitalInstrumentValues { [_unsafeParameter] = uint32 };
    }
  }
}
