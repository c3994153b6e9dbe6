/*
 * Derives an integer ID from the decimal digits of a serial number. Each digit is replaced by its
 * index in Key, the results are joined back into one number and reduced modulo 1048575, and a
 * result of 0 or 1 is raised in steps of 83.
 */
namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
    using System;
    using System.Globalization;
    using System.Linq;

    public class NearFieldMagneticInductionAddressEncoder
    {
        private static readonly int[] Key = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        public static int GenerateId(int serialnumber)
        {
            return NfmiHashtag(serialnumber.ToString(CultureInfo.InvariantCulture));
        }

        public static int GenerateId(string serialnumber)
        {
            return NfmiHashtag(serialnumber);
        }

        // Returns a value between 2 and 1048574
        private static int NfmiHashtag(string sNumber)
        {
            // Every character must be a decimal digit. A sign, space or letter makes int.Parse
            // throw FormatException, so a negative int serial also fails.
            var digits = sNumber.Select(digit => int.Parse(digit.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture))
                .ToArray();

            var encodedDigits = new int[digits.Length];

            for (var i = 0; i < digits.Length; i++)
            {
                var encodedDigit = GetCodedValue(Key, digits[i]);
                encodedDigits[i] = encodedDigit;
            }

            // An empty serial, or one with more than 20 digits, makes ulong.Parse throw. For
            // example, "0" reduces to 0, and the loop then returns 83.
            var encodedValue = (int)(
                ulong.Parse(string.Join(string.Empty, encodedDigits), CultureInfo.InvariantCulture)
                % 1048575);

            // 0 and 1 are reserved and we need to avoid these values.
            for (; encodedValue == 0 || encodedValue == 1; encodedValue += 83)
            {
                // Continue until values 0 or 1 have been avoided.
            }

            return encodedValue;
        }

        private static int GetCodedValue(int[] key, int val)
        {
            return Array.IndexOf(key, val);
        }
    }
}
