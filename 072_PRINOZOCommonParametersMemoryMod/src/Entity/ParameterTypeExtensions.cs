using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// Extensions around the underlying <see cref="ParameterType"/>s.
    /// </summary>
    public static class ParameterTypeExtensions
    {
        /// <summary>
        /// Gets the firmware type, sans collection support, for any potential <see cref="Type"/> reference.
        /// </summary>
        /// <param name="type"><see cref="Type"/> to retrieve the Firmware Structures <see cref="FirmwareStructures.ParameterTypes"/> for.</param>
        /// <exception cref="ArgumentOutOfRangeException">Type <paramref name="type"/> is not a recognized <see cref="ParameterType"/>.</exception>
        public static ParameterType GetFirmwareType(this Type type)
        {
            // Only the type codes listed here map; Int64, SByte, Char, Decimal, DateTime and any
            // non-primitive type (type code Object) throw.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return ParameterType.Bool;

                case TypeCode.Byte:
                    return ParameterType.Byte;

                // Int16 and Int32 both map to Integer, and UInt16 and UInt32 both map to
                // UnsignedInt. Mapping back through GetDotNetType therefore gives int or uint, not
                // the original width.
                case TypeCode.Int16:
                    return ParameterType.Integer;

                case TypeCode.UInt16:
                    return ParameterType.UnsignedInt;

                case TypeCode.Int32:
                    return ParameterType.Integer;

                case TypeCode.UInt32:
                    return ParameterType.UnsignedInt;

                case TypeCode.UInt64:
                    return ParameterType.UnsignedLong;

                // Single and Double both map to FixedPoint, so this method never returns
                // FloatingPoint.
                case TypeCode.Single:
                    return ParameterType.FixedPoint;

                case TypeCode.Double:
                    return ParameterType.FixedPoint;

                // Every string maps to Enumeration, never to Utf8.
                case TypeCode.String:
                    return ParameterType.Enumeration;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(type),
                        type,
                        FormattableString.Invariant($"The parameter has an unsupported type: {type}."));
            }
        }

        /// <summary>
        /// Gets the raw, underlying <see cref="Type"/> from a <see cref="ParameterType"/>.
        /// </summary>
        /// <param name="parameterType">The <see cref="ParameterType"/> to extract the <see cref="Type"/> from.</param>
        /// <param name="isCollection">If the <see cref="Type"/> should be wrapped in a .Net collection.</param>
        /// <returns>The raw <see cref="Type"/> \ collection of <see cref="Type"/>'s of the <paramref name="parameterType"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Unsupported <paramref name="parameterType"/>.</exception>
        public static Type GetDotNetType(this ParameterType parameterType, bool isCollection)
        {
            // FixedPoint and FloatingPoint share double. Utf8 and DateTime have no case here and
            // throw.
            switch (parameterType)
            {
                case ParameterType.Bool:
                    return isCollection ? typeof(List<bool>) : typeof(bool);

                case ParameterType.Integer:
                    return isCollection ? typeof(List<int>) : typeof(int);

                case ParameterType.FixedPoint:
                case ParameterType.FloatingPoint:
                    return isCollection ? typeof(List<double>) : typeof(double);

                case ParameterType.Byte:
                    return isCollection ? typeof(List<byte>) : typeof(byte);

                case ParameterType.UnsignedInt:
                    return isCollection ? typeof(List<uint>) : typeof(uint);

                case ParameterType.UnsignedLong:
                    return isCollection ? typeof(List<ulong>) : typeof(ulong);

                case ParameterType.Enumeration:
                    return isCollection ? typeof(List<string>) : typeof(string);

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(parameterType),
                        parameterType,
                        FormattableString.Invariant($"The parameter has an unsupported type: {parameterType}."));
            }
        }

        /// <summary>
        /// Converts a <see cref="ParameterType"/> and associated raw value into an exact type value.
        /// </summary>
        /// <param name="parameterType">The <see cref="ParameterType"/> with which to use to convert <paramref name="value"/>.</param>
        /// <param name="value">The value to interpret as <see cref="Type"/> <paramref name="parameterType"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">Unsupported <paramref name="parameterType"/>.</exception>
        public static object ConvertParameterValueToType(this ParameterType parameterType, object value)
        {
            // Treat strings seperately because there are instances where they are System.Enumerable.
            if (value is string || value is not IEnumerable items)
            {
                // Null is not IEnumerable, so it is also converted as a single element.
                return ConvertParameterElementToType(parameterType, value);
            }

            // Attempt to convert.
            switch (parameterType)
            {
                // Bool and double lists are converted element by element through
                // ConvertParameterElementToType, so they get its fallback conversions. The other
                // kinds go through ConvertToTypedEnumerable instead.
                case ParameterType.Bool:
                    return items.OfType<object>().Select(v => (bool)ConvertParameterElementToType(ParameterType.Bool, v)).ToList();

                case ParameterType.Integer:
                    return items.ConvertToTypedEnumerable<int>().ToList();

                case ParameterType.FixedPoint:
                case ParameterType.FloatingPoint:
                    // FloatingPoint elements are converted as FixedPoint because both resolve to
                    // double.
                    return items.OfType<object>().Select(v => (double)ConvertParameterElementToType(ParameterType.FixedPoint, v)).ToList();

                case ParameterType.Byte:
                    return items.ConvertToTypedEnumerable<byte>().ToList();

                case ParameterType.UnsignedInt:
                    return items.ConvertToTypedEnumerable<uint>().ToList();

                case ParameterType.UnsignedLong:
                    return items.ConvertToTypedEnumerable<ulong>().ToList();

                case ParameterType.Enumeration:
                    return items.ConvertToTypedEnumerable<string>().ToList();

                default:
                    throw new ArgumentOutOfRangeException(nameof(parameterType), parameterType, "Parameter Type not supported.");
            }
        }

        private static object ConvertParameterElementToType(ParameterType type, object value)
        {
            var dotNetType = GetDotNetType(type, isCollection: false);
            // Only bool and double targets have a fallback. For every other type, a failed
            // ChangeType passes its exception to the caller.
            try
            {
                // ChangeType only returns null or uses the default input, so consumers can be confident they won't get null back.
                return Convert.ChangeType(value, dotNetType, CultureInfo.InvariantCulture)!;
            }
            catch (Exception) when (dotNetType == typeof(bool))
            {
                // Convert.ToBoolean throws on non-integral values - i.e. decimal numbers like 1.0.                
                return ToBoolean(value);
            }
            catch (Exception) when (dotNetType == typeof(double))
            {
                // Convert.ChangeType cannot translate from an enum, but can translate from a string.
                return Convert.ChangeType(value.ToString(), dotNetType, CultureInfo.InvariantCulture)!;
            }
        }

        private static bool ToBoolean(object value)
        {
            // NumberStyles.Any accepts signs, decimal points, exponents and thousands separators.
            // For example, "1.0" parses to 1 and "1e3" parses to 1000.
            if (!double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double number))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot convert '{value}' to a boolean."));
            }

            // Any non-zero number becomes true and zero becomes false, so "1.0" gives true and
            // "0.00" gives false.
            return (bool)Convert.ChangeType(number, typeof(bool), CultureInfo.InvariantCulture)!;
        }
    }
}
