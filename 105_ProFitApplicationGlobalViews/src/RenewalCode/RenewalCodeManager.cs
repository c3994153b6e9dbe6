/*
 * Runs a licensing executable as a hidden child process and reads its standard output as JSON.
 * GetLicenseStatus sends the "get" operation with the quoted license directory.
 * ApplyUpdatedLicense serializes the renewal code and account number into a request, sends it as
 * one escaped argument after "update", and logs before and after the call. QuoteArgument and
 * RunLicensingAppAndGetResponse are internal, so the serial-number decryptor can drive the same
 * executable.
 */
using PRINOZO.Common.Logging;
using Newtonsoft.Json;
using ProFit.Framework.Components;
using ProFit.Framework.Components.LicenseRenewal;
using ProFit.Framework.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace ProFit.Application.GlobalViews.RenewalCode
{
    public sealed class RenewalCodeManager
    {
        internal const string LicensingAppName = "ProFit.Application.Licensing.exe";

        public static RenewalLicenseStatus GetLicenseStatus()
        {
            string data = RunLicensingAppAndGetResponse(
                "get",
                $"\"{AppPathManager.CommonApplicationDataLicenseDirectory}\"");

            // The reply is deserialized as it stands; the process exit code is not checked.
            return JsonConvert.DeserializeObject<RenewalLicenseStatus>(data);
        }

        public static RenewalLicenseStatus ApplyUpdatedLicense(string renewalCode, string accountNumber)
        {
            Framework.Components.IBasicLog log = Framework.Components.BasicLogManager.GetLogger(nameof(RenewalCodeManager));
            
            log.Info($"Requesting license update for {accountNumber}");

            string request = JsonConvert.SerializeObject(new RenewalLicenseRequest(renewalCode, accountNumber));
            RenewalLicenseStatus status = JsonConvert.DeserializeObject<RenewalLicenseStatus>(RunLicensingAppAndGetResponse(
                "update",
                $"\"{AppPathManager.CommonApplicationDataLicenseDirectory}\" {QuoteArgument(request)}"));
            
            log.Info($"License result {status}");

            return status;
        }

        /// <summary>
        /// Example: a\"b has one backslash before the quote and becomes "a\\\"b". The run of
        /// backslashes is doubled, and one more backslash escapes the quote. Null becomes an empty
        /// quoted argument.
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char character in value ?? string.Empty)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes that are not followed by a quote are copied unchanged, since they
                // stay literal to the parser.
                builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(character);
                backslashes = 0;
            }
            // A trailing run is doubled so it cannot escape the closing quote; for example C:\dir\
            // becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }

        internal static string RunLicensingAppAndGetResponse(string operation, string arguments)
        {
            // Resolves to the net472 folder next to the executing assembly, then LicensingAppName
            // inside it.
            ProcessStartInfo startInfo = new(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "net472", LicensingAppName));
            startInfo.Arguments = operation + " " + arguments;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using Process process = Process.Start(startInfo);
            process.WaitForExit();
            // The whole output is returned only after the process has exited.
            return process.StandardOutput.ReadToEnd();
        }
    }
}
