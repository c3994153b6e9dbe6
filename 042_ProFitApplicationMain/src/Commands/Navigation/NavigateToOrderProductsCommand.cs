/*
 * Launches online product ordering for the current patient by posting patient and audiogram data
 * to a remote form. Execute first makes sure a patient is selected and then resolves the target
 * endpoint, either from app settings or by fetching JSON from the redirect URL. It then writes a
 * temporary HTML page with one hidden field per value from GetParameters; the page submits itself
 * on load. The page is opened through the base class's LaunchUrl and deleted in the background
 * after twenty seconds. The audiogram helpers turn threshold curves and speech XML into
 * comma-separated strings, encoding each threshold as a single character.
 */
using System.Collections.Generic;
using ProFitStringEnums;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Newtonsoft.Json;
using System.Configuration;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Xml;
using System.Linq;
using System.Globalization;
using System.Web;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToOrderProductsCommand : NavigateToWebCommandBase
    {
        /// <summary>
        /// The side names double as the values matched against Speech/Side in the audiogram XML,
        /// and MCL and UCL also serve as form field names in GetParameters.
        /// </summary>
        private const string BIN = "Bin";
        private const string LEFT = "Left";
        private const string RIGHT = "Right";
        private const string SRT = "SRT";
        private const string MCL = "MCL";
        private const string UCL = "UCL";

        /// <summary>
        /// Availability of the command is gated by the UIOrderOnlineAccess configuration feature
        /// passed to the base class.
        /// </summary>
        public NavigateToOrderProductsCommand()
            : base(UIActionCategory.None, UIConfigurationFeature.UIOrderOnlineAccess)
        { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.OnlineOrderingLinkMenuText);

        protected override string ConnectedToolTip => UITranslator.GetString(ProFitStringKeys.OrderOnlineWhenConnected);

        /// <summary>
        /// GetHearingAidOrderEndPoint sends a GET request to this redirect URL and expects a JSON
        /// HttpEndPoint in reply.
        /// </summary>
        protected override string Url => GetRedirectUrl("ProFitOnlineOrdering.aspx");

        /// <summary>
        /// Flow: patient check, tracking, endpoint lookup, local HTML generation, launch, then
        /// delayed deletion. Each early return happens before any file is written.
        /// </summary>
        public override void Execute(object parameter)
        {
            // When no patient is confirmed, nothing is tracked or opened.
            if (OfficeSystemRoot.Instance.PromptForCurrentPatientIfNecessary(false) == false)
            {
                return;
            }

            TrackData.TrackOnlineOrderFormLaunched("Product Services", "Hearing Aid");

            HttpEndPoint endPoint = GetHearingAidOrderEndPoint();

            // Null means there is no config override and the redirect lookup failed; that failure
            // has already been logged.
            if (endPoint == null)
            {
                return;
            }

            // Only POST is accepted because the generated page submits an HTML form with method
            // POST, so a GET endpoint from config or the redirect reply throws here.
            if (endPoint.Method != HttpEndPointMethod.Post)
            {
                throw new System.InvalidOperationException($"Unsupported endpoint method: {endPoint.Method}");
            }

            var tempPath = Path.GetTempPath();
            // The tick count in the name gives each launch its own file in the temp folder, so
            // repeated launches don't overwrite one another.
            var htmlPath = Path.Combine(tempPath, $"ProFitOrderProducts_{DateTime.Now.Ticks}.html");
            GenerateLocalHtml(endPoint.Url, htmlPath);

            LaunchUrl(htmlPath);

            // Clean up the file
            Task.Run(() =>
            {
                // The file is removed twenty seconds later on a thread-pool task, so Execute
                // returns right away while the opened page still has time to read it.
                Thread.Sleep(1000 * 20);
                File.Delete(htmlPath);
            });

        }

        /// <summary>
        /// Builds the form fields: names, birth date as "month,year", and four comma-separated
        /// threshold lists (air and bone, left and right). The UCL and MCL keys are added only when
        /// the client's audiogram has XML; otherwise those fields are missing from the form
        /// entirely.
        /// </summary>
        protected Dictionary<string, string> GetParameters()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "FirstName", OfficeSystemRoot.Instance.CurrentClient.FirstName },
                { "LastName", OfficeSystemRoot.Instance.CurrentClient.LastName },
                {"BirthDate", GetDOB()},
                {"LeftAir", GetAudiogramAir(Side.Left) },
                {"RightAir", GetAudiogramAir(Side.Right)},
                {"LeftBone", GetAudiogramBone(Side.Left)},
                {"RightBone", GetAudiogramBone(Side.Right) }
            };

            var aGDoc = OfficeSystemRoot.Instance.CurrentClient.Audiogram.Xml;
            if (aGDoc != null)
            {
                OrderProductsAudiogramSpeech[] spInfo = GetAudiogramSpeech(aGDoc);
                parameters.Add(UCL, GetAudiogramUCL(spInfo));
                parameters.Add(MCL, GetAudiogramMCL(spInfo));
            }

            return parameters;
        }       

        /// <summary>
        /// Resolution order: a non-empty OverrideOnlineOrderingEndPointUrl app setting wins
        /// outright. Otherwise the redirect URL is queried, and only a 200 reply is deserialized.
        /// </summary>
        protected HttpEndPoint GetHearingAidOrderEndPoint()
        {
            // Check for overrides in the app config
            var overrideUrl = ConfigurationManager.AppSettings["OverrideOnlineOrderingEndPointUrl"];
            var overrideMethod = ConfigurationManager.AppSettings["OverrideOnlineOrderingEndPointMethod"];
            if (!string.IsNullOrEmpty(overrideUrl))
            {
                // An override with no method setting defaults to POST. A method setting that
                // doesn't name a HttpEndPointMethod member makes Enum.Parse throw, and that call
                // sits outside the try below.
                var endPointMethod = HttpEndPointMethod.Post;
                if (!string.IsNullOrEmpty(overrideMethod))
                {
                    endPointMethod = (HttpEndPointMethod)Enum.Parse(typeof(HttpEndPointMethod), overrideMethod);
                }
                return new HttpEndPoint() { Method = endPointMethod, Url = overrideUrl };
            }

            try
            {
                var request = new HttpClient();
                // RunSync blocks the calling thread until the request completes.
                HttpResponseMessage response = AsyncHelper.RunSync(() => request.GetAsync(this.Url));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<HttpEndPoint>(AsyncHelper.RunSync(() => response.Content.ReadAsStringAsync()));
                }

                // Any non-200 status is logged with the URL and produces null rather than an
                // exception.
                Logger.LogInfoEntry($"Order Products: ERROR - Redirect site returned status {response.StatusCode} (url: {Url})", null);
                return null;
            }
            catch
            {
                Logger.LogInfoEntry("Order Products: ERROR - Redirect error connecting to redirect site (url: " + Url + ")", null);
                return null;
            }
        }

        /// <summary>
        /// Writes a minimal page whose body onload handler submits theForm, so opening the file
        /// posts all parameters to postUrl without user action.
        /// </summary>
        protected void GenerateLocalHtml(string postUrl, string filePath)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<script language='Javascript'>");
            sb.AppendLine("function submitForm() {");
            sb.AppendLine("\tvar theForm = document.getElementById('theForm');");
            sb.AppendLine("    theForm.submit();");
            sb.AppendLine("}");
            sb.AppendLine("</script>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body onload='submitForm()'>");
            sb.AppendLine($"<form id='theForm' action='{postUrl}' method='POST'>");
            foreach (var item in GetParameters())
            {
                // Null or whitespace values become empty fields rather than being skipped, so
                // every key from GetParameters appears in the form.
                string value = string.IsNullOrWhiteSpace(item.Value) ? string.Empty : item.Value;

                // Clean up input
                value = CleanFormInputValue(value);
                value = HttpUtility.HtmlAttributeEncode(value);

                sb.AppendLine($"    <input type='hidden' name='{item.Key}' value='{value}'/>");

            }
            sb.AppendLine("</form>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // save off to an HTML file
            using (StreamWriter sw = File.CreateText(filePath))
            {
                sw.Write(sb.ToString());
            }

            // Set everyone read access
            try
            {
                // A failure to widen permissions is only logged as a warning, and the file is
                // still launched.
                AppPathManager.SetFilePermissionsToEveryone(filePath);
            }
            catch (Exception e)
            {
                Logger.LogInfoEntry($"Order Products: WARNING - Failed setting file permissions on {filePath}:\n{e}", null);
            }
        }

        /// <summary>
        /// Removes every listed punctuation character; for example "O'Brien (Jr.)" becomes "OBrien
        /// Jr.". Letters, digits, spaces, commas, periods and hyphens remain.
        /// </summary>
        protected string CleanFormInputValue(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            return System.Text.RegularExpressions.Regex.Replace(input, @"[<>&""'`=\/\\\(\)\{\}\[\];:]", "");
        }

        #region Speech/Audiogram

        /// <summary>
        /// One side's speech results as read by PopulateSpeech. Each value is either the parsed XML
        /// number or -32767.
        /// </summary>
        protected class OrderProductsAudiogramSpeech
        {
            public OrderProductsAudiogramSpeechType Type { get; set; }
            public float SRT { get; set; }
            public float MCL { get; set; }
            public float UCL { get; set; }
        }

        protected enum OrderProductsAudiogramSpeechType
        {
            Left, Right, Bin
        }

        /// <summary>
        /// Month and year without padding, for example month 3 of year 1950 gives "3,1950".
        /// DateTime.MinValue is returned as an empty string.
        /// </summary>
        protected string GetDOB()
        {
            DateTime dob = OfficeSystemRoot.Instance.CurrentClient.BirthDate;
            if (dob == DateTime.MinValue)
            {
                return string.Empty;
            }
            else
            {
                return dob.Month.ToString(CultureInfo.InvariantCulture) + "," + dob.Year.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Uses the office-system audiogram for the given side. A missing audiogram, null
        /// thresholds or an empty spectrum all give an empty string; otherwise the result is ten
        /// comma-joined codes in SupportedFrequencies order.
        /// </summary>
        protected string GetAudiogramAir(Side side)
        {
            IAudiogram audiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(side);
            if (audiogram == null || audiogram.AirConductionThresholds == null)
            {
                return string.Empty;
            }

            string[] data = ParseAudiogramCurve(audiogram.AirConductionThresholds);
            if (data == null)
            {
                return string.Empty;
            }
            return string.Join(",", data);
        }

        /// <summary>
        /// Same path as GetAudiogramAir, applied to bone conduction thresholds.
        /// </summary>
        protected string GetAudiogramBone(Side side)
        {
            IAudiogram audiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(side);
            if (audiogram == null || audiogram.BoneConductionThresholds == null)
            {
                return string.Empty;
            }

            string[] data = ParseAudiogramCurve(audiogram.BoneConductionThresholds);
            if (data == null)
            {
                return string.Empty;
            }
            return string.Join(",", data);
        }

        /// <summary>
        /// Output order is right, binaural, left. For example, a right UCL of 90, no valid binaural
        /// value and a left UCL of 85 give "90,,85". A value rejected by VerifyAudiogramPointValue
        /// becomes an empty slot, and if all three are empty the whole result is an empty string.
        /// </summary>
        protected string GetAudiogramUCL(OrderProductsAudiogramSpeech[] audiogramSpeechData)
        {
            string L_UCL = string.Empty;
            string R_UCL = string.Empty;
            string B_UCL = string.Empty;

            foreach (OrderProductsAudiogramSpeech sp in audiogramSpeechData)
            {
                switch (sp.Type)
                {
                    case OrderProductsAudiogramSpeechType.Left:
                        L_UCL = CommonFittingDataFunctions.VerifyAudiogramPointValue(sp.UCL) ? sp.UCL.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        break;
                    case OrderProductsAudiogramSpeechType.Right:
                        R_UCL = CommonFittingDataFunctions.VerifyAudiogramPointValue(sp.UCL) ? sp.UCL.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        break;
                    case OrderProductsAudiogramSpeechType.Bin:
                        B_UCL = CommonFittingDataFunctions.VerifyAudiogramPointValue(sp.UCL) ? sp.UCL.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        break;
                }


            }

            if (R_UCL == string.Empty && B_UCL == string.Empty && L_UCL == string.Empty)
            {
                return string.Empty;
            }

            // Invariant formatting keeps a decimal point in fractional values, for example 92.5
            // stays "92.5".
            return R_UCL + "," + B_UCL + "," + L_UCL;
        }

        /// <summary>
        /// Mirrors GetAudiogramUCL for MCL values, with the same right, binaural, left order and
        /// the same all-empty rule.
        /// </summary>
        protected string GetAudiogramMCL(OrderProductsAudiogramSpeech[] audiogramSpeechData)
        {
            string L_MCL = string.Empty;
            string R_MCL = string.Empty;
            string B_MCL = string.Empty;

            foreach (OrderProductsAudiogramSpeech sp in audiogramSpeechData)
            {
                switch (sp.Type)
                {
                    case OrderProductsAudiogramSpeechType.Left:
                        L_MCL = CommonFittingDataFunctions.VerifyAudiogramPointValue(sp.MCL) ? sp.MCL.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        break;
                    case OrderProductsAudiogramSpeechType.Right:
                        R_MCL = CommonFittingDataFunctions.VerifyAudiogramPointValue(sp.MCL) ? sp.MCL.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        break;
                    case OrderProductsAudiogramSpeechType.Bin:
                        B_MCL = CommonFittingDataFunctions.VerifyAudiogramPointValue(sp.MCL) ? sp.MCL.ToString(CultureInfo.InvariantCulture) : string.Empty;
                        break;
                }


            }

            if (R_MCL == string.Empty && B_MCL == string.Empty && L_MCL == string.Empty)
            {
                return string.Empty;
            }

            return R_MCL + "," + B_MCL + "," + L_MCL;
        }

        /// <summary>
        /// Produces one slot per supported frequency, so index i always matches
        /// SupportedFrequencies[i]. Frequencies absent from the spectrum stay null, and string.Join
        /// renders them as empty entries, for example "a,b,,c,...". A null or empty spectrum
        /// returns null.
        /// </summary>
        protected static string[] ParseAudiogramCurve(AudiogramSpectrum airLeft)
        {
            if (airLeft == null || airLeft.Count == 0)
                return null;

            string[] curve = new string[SupportedFrequencies.Count()];

            for (int index = 0; index < SupportedFrequencies.Count(); index++)
            {
                int freq = SupportedFrequencies[index];

                if (!airLeft.ContainsKey(freq))
                    continue; // This frequency is not in the thresholds, skip it.

                curve[index] = ConvertResponseToParamValueCode(airLeft[freq].Value, airLeft[freq].AudiogramPointType);
            }

            return curve;
        }

        /// <summary>
        /// Only exact 5 dB steps from -10 to 130 map to a code; any other value, such as 37.5,
        /// gives an empty string whatever the point type. Any point type other than Normal
        /// uppercases the code: 35 gives "g" for Normal and "G" otherwise, while the digit codes
        /// for -10, -5 and 0 are unchanged by uppercasing.
        /// </summary>
        protected static string ConvertResponseToParamValueCode(double response, AudiogramPointType audiogramPointType)
        {
            var result = response == -10 ? "2" :
                response == -5 ? "1" :
                response == 0 ? "0" :
                response == 5 ? "a" :
                response == 10 ? "b" :
                response == 15 ? "c" :
                response == 20 ? "d" :
                response == 25 ? "e" :
                response == 30 ? "f" :
                response == 35 ? "g" :
                response == 40 ? "h" :
                response == 45 ? "i" :
                response == 50 ? "j" :
                response == 55 ? "k" :
                response == 60 ? "l" :
                response == 65 ? "m" :
                response == 70 ? "n" :
                response == 75 ? "o" :
                response == 80 ? "p" :
                response == 85 ? "q" :
                response == 90 ? "r" :
                response == 95 ? "s" :
                response == 100 ? "t" :
                response == 105 ? "u" :
                response == 110 ? "v" :
                response == 115 ? "w" :
                response == 120 ? "x" :
                response == 125 ? "y" :
                response == 130 ? "z" :
                String.Empty;

            if (result == String.Empty)
                return result;

            if (audiogramPointType != AudiogramPointType.Normal)
            {
                result = result.ToUpperInvariant();
            }

            return result;
        }

        /// <summary>
        /// Always returns exactly three entries, in Left, Right, Bin order. Sides missing from the
        /// XML still get an entry filled with -32767.
        /// </summary>
        protected static OrderProductsAudiogramSpeech[] GetAudiogramSpeech(XmlDocument aGDoc)
        {
            return new OrderProductsAudiogramSpeech[]
            {
                    PopulateSpeech(aGDoc, LEFT, OrderProductsAudiogramSpeechType.Left),
                    PopulateSpeech(aGDoc, RIGHT, OrderProductsAudiogramSpeechType.Right),
                    PopulateSpeech(aGDoc, BIN, OrderProductsAudiogramSpeechType.Bin)
            };
        }

        /// <summary>
        /// Selects the first Speech element under the root element whose Side child text equals
        /// aGSide, then reads its SRT, MCL and UCL children. A value is parsed with invariant
        /// culture only if its node exists, is non-empty and passes VerifyAudiogramPointValue;
        /// otherwise it is set to -32767.
        /// </summary>
        protected static OrderProductsAudiogramSpeech PopulateSpeech(XmlDocument aGDoc, string aGSide, OrderProductsAudiogramSpeechType spSide)
        {
            OrderProductsAudiogramSpeech newSpeech = new OrderProductsAudiogramSpeech();
            newSpeech.Type = spSide;

            var aGSpeech = aGDoc.SelectSingleNode("*/Speech[Side='" + aGSide + "']");
            if (aGSpeech != null)
            {
                var srt = aGSpeech.SelectSingleNode(SRT);
                var mcl = aGSpeech.SelectSingleNode(MCL);
                var ucl = aGSpeech.SelectSingleNode(UCL);

                if (srt != null && srt.InnerText != string.Empty && CommonFittingDataFunctions.VerifyAudiogramPointValue((srt.InnerText)))
                {
                    newSpeech.SRT = (float)double.Parse(srt.InnerText, CultureInfo.InvariantCulture);
                }
                else
                {
                    newSpeech.SRT = -32767f;
                }

                if (mcl != null && mcl.InnerText != string.Empty && CommonFittingDataFunctions.VerifyAudiogramPointValue((mcl.InnerText)))
                {
                    newSpeech.MCL = (float)double.Parse(mcl.InnerText, CultureInfo.InvariantCulture);
                }
                else
                {
                    newSpeech.MCL = -32767f;
                }

                if (ucl != null && ucl.InnerText != string.Empty && CommonFittingDataFunctions.VerifyAudiogramPointValue((ucl.InnerText)))
                {
                    newSpeech.UCL = (float)double.Parse(ucl.InnerText, CultureInfo.InvariantCulture);
                }
                else
                {
                    newSpeech.UCL = -32767f;
                }
            }
            else
            {
                newSpeech.SRT = -32767f;
                newSpeech.MCL = -32767f;
                newSpeech.UCL = -32767f;
            }

            return newSpeech;
        }

        #endregion Speech/Audiogram

        /// <summary>
        /// The order here fixes the slot order of every threshold list, and its ten entries fix the
        /// list length.
        /// </summary>
        static int[] SupportedFrequencies = new[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
    }

}
