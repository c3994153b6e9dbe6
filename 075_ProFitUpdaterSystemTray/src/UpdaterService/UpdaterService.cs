/*
 * Talks to the updater web API. CheckForUpdateAsync posts the client's configuration as JSON to
 * the Update endpoint, stores the result in UpdaterConfiguration and refreshes the tray icon, and
 * LogEventForUpdateAsync posts an event record to the LogEvent2 endpoint. Both use one lazily
 * created HttpClient whose base address comes from configuration or a fallback URL. Logging
 * failures are written to the local log and swallowed, while failures during the update check
 * reach the caller.
 */
using Newtonsoft.Json;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System;
using System.Management;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;


namespace ProFitUpdater.SystemTray.UpdaterService
{
    public static class UpdaterService
    {
        private static HttpClient _httpClient = null;

        /// <summary>
        /// Read on every use, so request URIs follow the current configuration, while the client's
        /// BaseAddress keeps the value from when it was created.
        /// </summary>
        private static string BaseAddress =>
           UpdaterConfiguration.UpdaterApiUrl ?? "https://updates.example/api/";

        public static HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient();
                    // This reads the property again, but _httpClient is already set, so the getter
                    // returns the new client instead of creating another.
                    HttpClient.BaseAddress = new Uri(BaseAddress);
                }

                return _httpClient;
            }
        }

        public static async Task<Update> CheckForUpdateAsync()
        {
            // Uses the updater Web API
            string jsonString = @"
				{
					""ClientID"":""{0}"",
					""ClientID2"":""{1}"",
					""Application"":""ProFit"",
					""ApplicationProperties"":
						[
							{""Name"":""manufacturer"",""TypeName"":""System.String"",""Value"":""{2}""},
							{""Name"":""targetAudience"",""TypeName"":""System.String"",""Value"":""{3}""},
							{""Name"":""locale"",""TypeName"":""System.String"",""Value"":""{4}""},
							{""Name"":""Version"",""TypeName"":""System.String"",""Value"":""{5}""},
							{""Name"":""Country"",""TypeName"":""System.String"",""Value"":""{6}""},
							{""Name"":""MachineName"",""TypeName"":""System.String"",""Value"":""{7}""}
						],
					""TestMode"":""false""
				}";
            // The first ID is the part of ClientId2 before the first '+', e.g. "abc+123" gives
            // "abc"; without a '+', both fields get the whole value.
            string clientID = UpdaterConfiguration.ClientId2.Split('+')[0];
            string clientID2 = UpdaterConfiguration.ClientId2;
            string manufacturer = UpdaterConfiguration.Manufacturer;
            string targetAudience = UpdaterConfiguration.TargetAudience;
            string locale = UpdaterConfiguration.Locale;
            string version = UpdaterConfiguration.ProFitVersion;
            string country = UpdaterConfiguration.Country;
            // Only the machine name is URL-encoded; the other values are inserted unchanged.
            jsonString = jsonString.
                Replace("{0}", clientID).
                Replace("{1}", clientID2).
                Replace("{2}", manufacturer).
                Replace("{3}", targetAudience).
                Replace("{4}", locale).
                Replace("{5}", version).
                Replace("{6}", country).
                Replace("{7}", HttpUtility.UrlEncode(Environment.MachineName));

            using (StringContent jsonContent = new StringContent(jsonString, Encoding.UTF8, "application/json"))
            {
                // A non-success status does not throw here, and its body is still parsed below.
                var response = await HttpClient.PostAsync(new Uri(BaseAddress + "/Update"), jsonContent);

                string result = await response.Content.ReadAsStringAsync();
                UpdateReturnObject jsonResult = JsonConvert.DeserializeObject<UpdateReturnObject>(result);

                // Records when a check last came back with no update.
                if (jsonResult.Update == null)
                {
                    UpdaterConfiguration.LastCheckedForUpdatesWithNoUpdateFound = DateTime.Now;
                }

                // Set even when no update came back, so an earlier version is cleared to null
                // before the tray icon is refreshed.
                UpdaterConfiguration.AvailableUpdateVersion = jsonResult?.Update?.VersionAsString;
                ((App)System.Windows.Application.Current).UpdateSystemTrayIcon();

                // Return an Update object
                return jsonResult.Update;
            }
        }

        public static async Task LogEventForUpdateAsync(Guid updateId, UpdateEvent eventName)
        {
            string modalityName = "";
            string modalityLocale = "";
            // The processor address width is narrowed to a byte, e.g. 64, and is 0 when it cannot
            // be found.
            byte osPlatform = (byte)OSBitWidth;

            await LogEventAsync(new LogEvent2Model(UpdaterConfiguration.ClientId2, updateId, Environment.MachineName, UpdaterConfiguration.Country, eventName.ToString(), "ProFit", UpdaterConfiguration.ProFitVersion, UpdaterConfiguration.Manufacturer, UpdaterConfiguration.TargetAudience, UpdaterConfiguration.Locale, modalityName, modalityLocale, Environment.OSVersion.VersionString, osPlatform));
        }

        private static async Task LogEventAsync(LogEvent2Model logEvent)
        {
            try
            {
                string webapiurl = UpdaterConfiguration.UpdaterApiUrl ?? "https://updates.example/api/";
                using (StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(logEvent), Encoding.UTF8, "application/json"))
                {
                    // The response is not checked, so a rejected entry is not detected; only
                    // exceptions such as network failures reach the catch.
                    var response = await HttpClient.PostAsync(new Uri(webapiurl + "/Log/LogEvent2"), jsonContent);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so event logging never fails the caller.
                BasicLogManager.GetLogger(typeof(UpdaterService)).Error("DownloadManager.CancelAll", ex);
            }
        }

        private static short OSBitWidth
        {
            get
            {
                short rtnval = 0;
                try
                {
                    var scope = new ManagementScope();
                    // WMI reports the address width in bits for each processor; the loop uses only
                    // the first result.
                    var query = new ObjectQuery("SELECT AddressWidth FROM Win32_Processor");
                    var searcher = new ManagementObjectSearcher(scope, query);

                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        rtnval = ClipToShort((ushort)queryObj["AddressWidth"]);
                        break;
                    }
                }
                catch
                {
                    // unable to determine the bit width of the operarating system. Returning 0
                }
                return rtnval;
            }
        }

        private static short ClipToShort(ushort value)
        {
            // Values above 32767 become 32767, e.g. 64 stays 64 and 40000 becomes 32767.
            return (value <= short.MaxValue) ? (short)value : short.MaxValue;
        }
    }
}
