/*
 * Pulls the port number out of text naming a serial port, such as "USB Serial (COM12)", which
 * gives 12.
 */
namespace PRINOZO.FCP.Programmers
{
    using System.Globalization;
    using System.Text.RegularExpressions;

    using PRINOZO.Common.Extensions.System;

    public static class ComPortUtils
    {
        private static readonly Regex ComPortRegex = new Regex(@"(.*)(COM)(\d+)", RegexOptions.IgnoreCase);

        public static int ParseComPortNumber(string input)
        {
            input.ThrowIfNullOrWhiteSpace(nameof(input));
            // If nothing matches, group 3 is empty and int.Parse throws FormatException.
            return int.Parse(ComPortRegex.Match(input).Groups[3].Value, CultureInfo.InvariantCulture);
        }
    }
}
