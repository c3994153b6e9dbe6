/*
 * Turns command-line arguments into a StringDictionary: leading '-' and '/' characters are
 * stripped, "key=value" maps key to value and a bare word maps to null.
 */
using System;
using System.Collections.Specialized;

namespace ProFit.Framework.Components
{
    public static class StringExtensions
    {
        public static StringDictionary ParseCommandLineArguments(this string[] args)
        {
            var result = new StringDictionary();

            foreach (var item in args)
            {
                var arg = item;

                while (arg.StartsWith("-") || arg.StartsWith("/"))
                {
                    arg = arg.Substring(1);
                }

                if (String.IsNullOrWhiteSpace(arg))
                    continue;

                // Splits at the first '=' only, so "--mode=a=b" gives key "mode" and value "a=b",
                // while "=x" has a blank key and is skipped. A repeated key keeps its last value.
                var equalsIndex = arg.IndexOf('=');

                if (equalsIndex < 0)
                {
                    result[arg] = null;
                }
                else
                {
                    var key = arg.Substring(0, equalsIndex);

                    if (String.IsNullOrWhiteSpace(key))
                        continue;

                    var value = arg.Substring(equalsIndex + 1);

                    result[key] = value;
                }
            }

            return result;
        }
    }
}
