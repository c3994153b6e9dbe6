using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.Parameters.FirmwareStructures
{
    /// <summary>
    /// Implements a version constraint using a regular expression built out of a that string.
    /// </summary>
    public class VersionConstraint
    {
        /// <summary>
        /// Regular expression that determines if the string is a number.
        /// </summary>
        private static readonly Regex NumberRegex = new(@"^([0-9]+)$");

        /// <summary>
        /// Regular expression that determines if the string is a number range.
        /// </summary>
        private static readonly Regex RangeRegex = new(@"^\[(\d+)\-(\d+)\]$");

        /// <summary>
        /// Regular expression that determines if the string is a number alternation.
        /// </summary>
        private static readonly Regex AlternationRegex = new(@"^(\d+\|)+\d+$");

        /// <summary>
        /// The version constraint as a regular expression.
        /// </summary>
        private readonly Regex _constraintRegex;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionConstraint"/> class.
        /// </summary>
        /// <param name="versions">
        /// A string containing the allowed <see cref="FirmwareConfigurationVersion"/> in the format E001.P004.++.++.*, separated by comma.
        /// The following notation is supported: <list type="number">
        /// <item>Numbers: 1, 2, 3, 4.</item>
        /// <item>Ranges: [1-4], [11-14].</item>
        /// <item>Wildcard: *.</item>
        /// <item>Alternations: 1|3|4, 12|13|14.</item>
        /// </list>
        /// </param>
        public VersionConstraint(string versions)
        {
            if (string.IsNullOrWhiteSpace(versions))
            {
                // Null, empty or whitespace input is rejected, so the final pattern always has at
                // least one alternative.
                throw new ArgumentNullException(nameof(versions), @"At least one version has to be specified.");
            }

            // Empty items from stray commas are dropped, as in "a,,b". Items made only of spaces
            // are not dropped, and they then fail the five-component check.
            var regexes = versions.Split(',').Where(version => !string.IsNullOrEmpty(version)).Select(ConvertToRegex).ToList();

            // The anchors wrap the whole alternation. Each comma item is therefore matched against
            // the full version string and never against a part of it.
            var regexString = "^(?:" + string.Join("|", regexes) + ")$";

            _constraintRegex = new Regex(regexString);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="version"/> meets the constraint.
        /// </summary>
        /// <param name="version">The string that represents a firmware configuration version.</param>
        /// <returns>A value indicating whether the <paramref name="version"/> meets the constraint.</returns>
        public bool IsWithinConstraint(string version)
        {
            return _constraintRegex.IsMatch(version);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="version"/> meets the constraint.
        /// </summary>
        /// <param name="version">The <see cref="FirmwareConfigurationVersion" />.</param>
        /// <returns>A value indicating whether the <paramref name="version"/> meets the constraint.</returns>
        public bool IsWithinConstraint(FirmwareConfigurationVersion version)
        {
            return IsWithinConstraint(version.String);
        }

        /// <summary>
        /// Converts a firmware configuration version string to a regular expression.
        /// </summary>
        /// <param name="version">The firmware configuration version string.</param>
        /// <returns>The firmware configuration version as a regular expression.</returns>
        private static string ConvertToRegex(string version)
        {
            var regexBuilder = new StringBuilder();
            // Components are compared as plain text after trimming the whole item. Spaces inside a
            // component make it unsupported.
            var components = version.Trim().Split('.');

            // Validate format
            if (components.Length != 5)
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                "The version {0} does not fit the format PlatformId.PlatformVersion.FirmwareId.FittingBreakingVersion.FittingCompatibleVersion",
                        version));
            }

            // PlatformId.PlatformVersion.FirmwareId.FittingBreakingVersion.FittingCompatibleVersion

            for (var i = 0; i < components.Length; i++)
            {
                if (components[i] == "*")
                {
                    // A wildcard matches any run of digits in that position.
                    regexBuilder.Append(@"\d+");
                }
                else
                {
                    Match match;
                    if ((match = NumberRegex.Match(components[i])).Success)
                    {
                        var number = int.Parse(match.Value, CultureInfo.InvariantCulture);
                        // A one-digit number also matches with one leading zero. For example, 4
                        // matches "4" or "04", and 12 matches only "12". Values like "004" still
                        // parse to 4, but the pattern will not match "004".
                        regexBuilder.Append(number % 10 == number
                            ? "0?" + number
                            : number.ToString(CultureInfo.InvariantCulture));
                    }
                    else if ((match = RangeRegex.Match(components[i])).Success)
                    {
                        var lowerBound = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        var upperBound = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);

                        // A reversed range such as [5-2] throws. An equal pair such as [3-3]
                        // matches the single value 3.
                        if (lowerBound > upperBound)
                        {
                            throw new InvalidOperationException(
                                string.Format(CultureInfo.InvariantCulture,
                                    "The low bound version is greater than the high bound version component {0}.",
                                    components[i]));
                        }

                        regexBuilder.Append("(");
                        var pipe = "";
                        // The range is expanded into a list of alternatives. For example, [8-11]
                        // gives (0?8|0?9|10|11), so a wide range makes a long pattern.
                        for (var c = lowerBound; c <= upperBound; c++)
                        {
                            regexBuilder.Append(pipe);
                            regexBuilder.Append(c < 10
                                ? "0?" + c
                                : c.ToString(CultureInfo.InvariantCulture));
                            pipe = "|";
                        }

                        regexBuilder.Append(")");
                    }
                    else if (AlternationRegex.Match(components[i]).Success)
                    {
                        var numbers = components[i].Split('|');
                        regexBuilder.Append("(");
                        var pipe = "";
                        foreach (var number in numbers)
                        {
                            regexBuilder.Append(pipe);
                            // The alternation pattern allows only digits and pipes, so the trim
                            // here changes nothing. An entry such as "1| 2" fails that pattern and
                            // throws as unsupported.
                            var parsedNumber = int.Parse(number.Trim(), CultureInfo.InvariantCulture);
                            regexBuilder.Append(parsedNumber < 10
                                ? "0?" + parsedNumber
                                : parsedNumber.ToString(CultureInfo.InvariantCulture));
                            pipe = "|";
                        }

                        regexBuilder.Append(")");
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.InvariantCulture,
                                "The version component {0} is not supported by the version regex generator.",
                                components[i]));
                    }
                }

                // The separators are escaped dots, so "1.2" never matches "1x2".
                if (i < components.Length - 1)
                {
                    regexBuilder.Append(@"\.");
                }
            }

            return regexBuilder.ToString();
        }
    }
}
