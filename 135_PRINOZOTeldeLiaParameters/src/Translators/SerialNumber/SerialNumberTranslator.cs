using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.TeldeLia.Parameters.Translators.SerialNumber
{
  /// <summary>
  /// Specific use Translator to translate unsafe code page space to single human readable Parameter for Serial Number.
  ///
  /// Reverse singular translations for Unsafe Parameters.
  /// </summary>
  public class SerialNumberTranslator : ParameterRenamingTranslator<string>
  {
    /// <summary>
    /// Serial Number Readable Parameter.
    /// </summary>
    public ParameterIdentifier SerialNumberParameter { get; }

    /// <summary>
    /// Serial Number Unsafe Parameter.
    /// </summary>
    public ParameterIdentifier SerialNumberUnsafeParameter { get; }

    /// <summary>
    /// Serial Number Length Parameter.
    /// </summary>
    public ParameterIdentifier SerialNumberLengthParameter { get; }

    /// <summary>
    /// Instantiates a new Serial Number Translator.
    /// </summary>
    /// <param name="serialNumberClassParameter"> Serial Number Readable Parameter Name</param>
    /// <param name="serialNumberUnsafeParameter"> Serial Number Unsafe Parameter Name </param>
    /// <param name="serialNumberLengthParameterParameter"> Serial Number Length Parameter Name </param>
    public SerialNumberTranslator(ParameterIdentifier serialNumberClassParameter,
      ParameterIdentifier serialNumberUnsafeParameter, ParameterIdentifier serialNumberLengthParameterParameter) :
      base(serialNumberClassParameter, new[] { serialNumberUnsafeParameter, serialNumberLengthParameterParameter })
    {
      SerialNumberParameter = serialNumberClassParameter;
      SerialNumberUnsafeParameter = serialNumberUnsafeParameter;
      SerialNumberLengthParameter = serialNumberLengthParameterParameter;
    }

    /// <summary>
    /// Returns an element count where the value may be overridden by derived classes.
    /// </summary>
    /// <returns>
    /// A non-null value indicating the element count.
    /// </returns>
    public override int? OverrideElementCount => 1;

    /// <inheritdoc />
    public override DigitalInstrumentValues Serialize(string structureToSerialize,
      IDictionary<ParameterIdentifier, object> parameters)
    {
      // Null and empty both store "0" with length zero, which Deserialize turns back into an empty
      // string.
      if (string.IsNullOrEmpty(structureToSerialize))
      {
        return new DigitalInstrumentValues
        {
          [SerialNumberUnsafeParameter] = "0",
          [SerialNumberLengthParameter] = 0
        };
      }

      // The digits are stored as text and the length keeps leading zeros; for example "00123"
      // stores length 5.
      return new DigitalInstrumentValues
      {
        [SerialNumberUnsafeParameter] = structureToSerialize,
        [SerialNumberLengthParameter] = structureToSerialize.Length
      };
    }

    /// <inheritdoc />
    public override string Deserialize(DigitalInstrumentValues variables)
    {
      var unsafeCodePageValue = variables[SerialNumberUnsafeParameter];
      // The length is read before the null check, so a missing length entry fails here first.
      var length = Convert.ToInt64(variables[SerialNumberLengthParameter], CultureInfo.InvariantCulture);

      if (unsafeCodePageValue == null)
      {
        throw new InvalidOperationException("serial number is not defined.");
      }

      // Zero length gives an empty string whatever the stored number holds.
      if (length == 0)
      {
        return string.Empty;
      }

      // The maximum serial number that can be present is 11 digits.
      const long max_length = 11;
      if (length > max_length)
      {
        throw new FormatException($"serial number longer than {max_length.ToString(CultureInfo.InvariantCulture)} digits");
      }

      // The stored value must convert to a non-negative whole number; a value that has non-digit
      // characters throws a FormatException.
      ulong writtenSerialNumber = Convert.ToUInt64(unsafeCodePageValue, CultureInfo.InvariantCulture);
      // Zero-padding to the stored length restores leading zeros; for example 123 with length 5
      // gives "00123". When the number has more digits than the length, nothing is cut off.
      string format = "D" + length;
      string humanReadableSerialNumber = writtenSerialNumber.ToString(format, CultureInfo.InvariantCulture);

      return humanReadableSerialNumber;
    }
  }
}
