/*
 * Converts raw values into typed .NET values and reports the .NET type of firmware parameters.
 * Firmware values are converted by the parameter type that the metadata gives for the key.
 * Manufacturer data area values arrive as strings and are parsed according to an MdaParameterType,
 * always with the invariant culture. For DateTimeOffset, text that is not a date falls back to
 * being read as a tick count.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.TeldeLia.Parameters.Conversion
{
    public static class ParameterValueConverter
    {
        public static object ConvertParameterValue(FirmwareMetadata metadata, ParameterKey key, object firmwareValue)
        {
            // First throws InvalidOperationException when no block has the key's block name. A
            // missing parameter instead ends in the ArgumentOutOfRangeException below, after plain
            // parameters are checked before bit-indexed ones.
            var memoryBlock = metadata.MemoryBanks.SelectMany(y => y.MemoryBlocks).First(x => x.Name == key.MemoryBlock);
            var firmwareParameter = memoryBlock.Parameters.FirstOrDefault(x => x.Name == key.Name);
            var parameterType = firmwareParameter?.ParameterType ?? memoryBlock.BitIndexedParameters.FirstOrDefault(x => x.Name == key.Name)?.ParameterType;

            if (parameterType == null)
            {
                throw new ArgumentOutOfRangeException(nameof(key), FormattableString.Invariant($"The parameter {key} could not be found in version {metadata.FirmwareConfigurationVersion}."));
            }

            return parameterType.Value.ConvertParameterValueToType(firmwareValue);
        }


        /// <summary>
        /// Returns null for any MdaParameterType not handled below, so such types yield no value
        /// rather than an error.
        /// </summary>
        public static object ConvertMdaParameterToType(string value, MdaParameterType expectedType)
        {
            if (expectedType == MdaParameterType.DateTime)
            {
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var convertedValue))
                {
                    return convertedValue;
                }

                // Reached only when TryParse fails. Convert.ToDateTime returns DateTime.MinValue
                // for a null string and throws FormatException for other unparsable text.
                return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }

            if (expectedType == MdaParameterType.String)
            {
                return value;
            }

            if (expectedType == MdaParameterType.Boolean)
            {
                try
                {
                    // Accepts only True or False text, ignoring case; anything else throws and is
                    // retried as an integer.
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Example: "1" or "5" becomes true and "0" becomes false. Text that is neither
                    // Boolean nor an integer throws from Convert.ToInt32.
                    return Convert.ToBoolean(Convert.ToInt32(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                }
            }

            if (expectedType == MdaParameterType.UnsignedInt)
            {
                // Throws FormatException for non-numeric text, and OverflowException for negative
                // values or values above UInt32.MaxValue.
                return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
            }

            if (expectedType == MdaParameterType.UnsignedLong)
            {
                return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            }

            if (expectedType == MdaParameterType.DateTimeOffset)
            {
                return ToDateTimeOffset(value);
            }

            return null;
        }

        /// <summary>
        /// Gets the formatted type for the parameter.
        /// </summary>
        /// <param name="parameter">The parameter to retrieve the type for.</param>
        /// <returns>The .Net type representation of the parameter.</returns>
        public static Type GetDotNetType(BitIndexedParameter parameter)
        {
            parameter.ThrowIfNull(nameof(parameter));

            // A bit-indexed parameter is treated as an array only when its collection type is
            // Array.
            return parameter.ParameterType.GetDotNetType(parameter.CollectionType == BitIndexedCollectionType.Array);
        }

        /// <summary>
        /// Gets the formatted type for the parameter.
        /// </summary>
        /// <param name="parameter">The parameter to retrieve the type for.</param>
        /// <returns>The .Net type representation of the parameter.</returns>
        public static Type GetDotNetType(FirmwareParameter parameter)
        {
            parameter.ThrowIfNull(nameof(parameter));

            // A firmware parameter counts as an array only when it has more than one element, so a
            // single element maps to the scalar type.
            return parameter.ParameterType.GetDotNetType(parameter.Elements.Count > 1);
        }

        private static DateTimeOffset ToDateTimeOffset(string value)
        {
            // A parsed date is pinned to a zero offset, and AdjustToUniversal first converts any
            // zone given in the text to UTC.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dateTime))
            {
                return new DateTimeOffset(dateTime, TimeSpan.Zero);
            }

            // ReSharper disable once StringLiteralTypo
            if (!long.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var dateTimeLong))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Could not convert '{value}' into a DateTimeOffset object."));
            }

            return new DateTimeOffset(dateTimeLong, TimeSpan.Zero);
        }
    }
}
