/*
 * Starts a host executable chosen from a custom-scheme URL that is passed as the only command-line
 * argument. Main runs a chain of steps: check the URL's prefix, read an osName value from the text
 * after it, map that value to an executable name, then launch that executable with the full URL.
 * Any step that returns an empty string ends the program without output.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ProFit.Host.Selector
{
    class Program
    {
        /// <summary>
        /// Matched as a case-insensitive prefix. Its length also marks where parameter parsing
        /// begins.
        /// </summary>
        private const string EXPECTED_START = "profitremotefitting://";

        public static void Main(string[] args)
        {
            var url = GetURLFromArgs(args);
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var osName = GetOSName(url);
            if (string.IsNullOrEmpty(osName))
            {
                return;
            }

            var processName = GetProcessName(osName);
            if (string.IsNullOrEmpty(processName))
            {
                return;
            }

            StartProFitHost(processName, url);
        }

        private static string GetURLFromArgs(string[] args)
        {
            if (args.Length != 1)
            {
                return string.Empty;
            }

            var argument = args.Single();
            if (!argument.StartsWith(EXPECTED_START, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            return argument;
        }

        private static string GetOSName(string url)
        {
            var OSName = string.Empty;

            // The text after the prefix is split on '&' and then on '='. Pieces without '=' are
            // dropped, and for a repeated key the first one wins. For example,
            // "osName=PB&x=1&osName=NOAH4" gives osName "PB". Keys are case-sensitive.
            var arguments = url
                .Substring(EXPECTED_START.Length)
                .Split('&')
                .Select(parameter => parameter.Split('='))
                .Where(kvp => kvp.Length > 1)
                .GroupBy(kvp => kvp[0])
                .ToDictionary(group => group.Key, group => group.First()[1]);

            var osNameExists = arguments.TryGetValue("osName", out OSName);
            if (!osNameExists)
            {
                return string.Empty;
            }

            return OSName;
        }

        private static string GetProcessName(string osName)
        {
            var processName = string.Empty;

            // Matching is exact and case-sensitive. Any other value returns an empty name, which
            // stops Main.
            switch (osName)
            {
                case "NOAH4":
                    processName = "Noah4Host";
                    break;
                case "PB":
                    processName = "PatientBase";
                    break;
                default:
                    return processName;
            }

            // For example, "PB" becomes "ProFit.Host.PatientBase".
            return string.Format(CultureInfo.InvariantCulture, "ProFit.Host.{0}", processName);
        }

        private static void StartProFitHost(string processName, string uri)
        {
            // The path is resolved beside the running executable, so the host .exe must sit in the
            // same folder.
            var hostProcessPath = Path.Combine(
                Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName),
                string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0}.exe",
                    processName));

            // If the executable is missing, the program ends quietly without an error.
            if (!File.Exists(hostProcessPath))
            {
                return;
            }

            var startInfo = new ProcessStartInfo(hostProcessPath);
            // ArgumentList hands over the whole URL as a single argument and quotes it as needed.
            startInfo.ArgumentList.Add(uri);
            Process.Start(startInfo);
        }
    }
}
