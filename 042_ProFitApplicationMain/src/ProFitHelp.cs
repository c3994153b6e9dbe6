/*
 * Opens context-sensitive help in the default browser. The public entry points pass into a private
 * overload that checks for an internet connection. When offline, it shows a warning box. When
 * online, it builds a help URL whose query string carries the target audience, locale, a source
 * name, the access method and the display version, each URL-encoded. The source name comes from
 * the help type or from whichever view or dialog is on top. Two config settings can replace the
 * base URL and can show the URL before launch.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Resources;
using ProFit.Controls.CustomMessageCore;
using System.Web;
using Shared.Framework.MVVM;
using ProFitSS = ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.Main
{
    public class ProFitHelp
    {
        /// <summary>
        /// Because the caller supplies the access method, the source name usually comes from the
        /// current view. WhereIAmHelp only becomes the source when accessMethod is
        /// HelpAccessMethod.HelpType.
        /// </summary>
        public static void DisplayHelp(IWin32Window windowRequestingHelp, HelpAccessMethod accessMethod)
        {
            DisplayHelp(windowRequestingHelp, HelpType.WhereIAmHelp, accessMethod);
        }

        public static void DisplayCalibrationHelp(IWin32Window windowRequestingHelp)
        {
            DisplayHelp(windowRequestingHelp, HelpType.Calibration);
        }

        private static void DisplayHelp(IWin32Window windowRequestingHelp, HelpType helpType)
        {
            // Passing HelpAccessMethod.HelpType makes DisplayOnlineHelp use the help type's own
            // name, such as "Calibration", as the Source parameter.
            DisplayHelp(windowRequestingHelp, helpType, HelpAccessMethod.HelpType);
        }

        private static void DisplayHelp(IWin32Window windowRequestingHelp, HelpType helpType, HelpAccessMethod accessMethod)
        {
            if (ProFit.Resources.GlobalResources.WebHelper.IsConnectedToInternet)
            {
                DisplayOnlineHelp(windowRequestingHelp, helpType, accessMethod);
            }
            else
            {   
                string offlineHelpTitle = UITranslator.GetString(ProFitSS.s1726734);
                string message = UITranslator.GetString(ProFitSS.s1726981);
                string results = SimpleCustomWpfMessageBox.Show(message,
                                         offlineHelpTitle, Shared.Framework.MVVM.MessageBoxButtons.OKErrorRetryCancel, CustomMessageBoxIcon.Warning);
                
                if(results.Equals(CustomMessageBoxResult.Retry))
                {
                    //recursive call!
                    DisplayHelp(windowRequestingHelp,helpType,accessMethod);
                }
            }
        }

        private static void DisplayOnlineHelp(IWin32Window windowRequestingHelp, HelpType helpType, HelpAccessMethod accessMethod)
        {
            //local data tracking for help file launch
            ProFit.DataTracking.TrackData.TrackHelpLaunched();

            // Any non-null override setting wins. Otherwise the redirect URL for the help page is
            // used.
            string url = AppConfigSettings.GetAppSettingFromAnywhere("OnlineHelpURLOverride") ??
                         AppConfigSettings.GetInspireRedirectUrl("ProFitHelp.aspx");

            string viewName;
                        // The checks run in order and the first match wins: an explicit help type,
                        // a fitting dialog on top while the view is null, a WPF modal that is not
                        // a message dialog, a WinForms modal, and finally the active controller's
                        // view type.
                        if (accessMethod == HelpAccessMethod.HelpType)
            {
                viewName = helpType.ToString();
            }
            // First check, Is something displayed in the dialog view area
            else if (AppController.Instance.IsNullView && AppController.Instance.TopMostView is FittingDialogView)
            {
                FittingDialogView dialogView = AppController.Instance.TopMostView as FittingDialogView;
                // Joins the type name of ViewType with its string value, giving "TypeName.Value".
                viewName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", dialogView.ViewType.GetType().Name, dialogView.ViewType.ToString());
            }
            else if(ProFitController.Instance.View.IsModalDialogOpen && windowRequestingHelp is WPFDialog
                    && !(windowRequestingHelp as WPFDialog).Uid.StartsWith("MsgDialog_"))
            {
                WPFDialog dialog = windowRequestingHelp as WPFDialog;
                // If the dialog has no content, the null-conditional yields an empty string, so
                // the source ends with a trailing dot, like "WPFDialog.".
                viewName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", windowRequestingHelp.GetType().Name, dialog.Content?.GetType().Name ?? string.Empty);
            }
            else if(ProFitController.Instance.View.IsModalDialogOpen && windowRequestingHelp is Form)
            {
                Form billboard = windowRequestingHelp as Form;
                viewName = billboard.GetType().Name;
            }
            else
            {
                viewName = AppController.Instance.ActiveController.GetViewTypeString();
            }

            // Strips all whitespace, so a view string like "Fit Settings" becomes "FitSettings"
            // before it is encoded.
            viewName = Regex.Replace(viewName, @"\s+", "");

            string innerUrl = string.Format(
                            CultureInfo.InvariantCulture,
                          "{0}?TargetAudience={1}&Locale={2}&Source={3}&Method={4}&Version={5}",
                          url,
                          HttpUtility.UrlEncode(TranslationContext.CurrentTargetAudience),
                          HttpUtility.UrlEncode(TranslationContext.CurrentLocale),
                          HttpUtility.UrlEncode(viewName),
                          HttpUtility.UrlEncode(accessMethod.ToString()),
                          HttpUtility.UrlEncode(VersionNumberProvider.Instance.ProFitDisplayVersion)
                          );

            string urlStr = innerUrl;
            string showUrlStr = AppConfigSettings.GetAppSettingFromAnywhere("DisplayOnlineURLInMsgBoxBeforeLaunching");
            
            // The comparison ignores case, so "True" or "TRUE" also turn on the preview.
            if (showUrlStr != null && showUrlStr.ToLowerInvariant() == "true")
            {
                // Puts a SubTopic XML element on the clipboard, with this source name and an empty
                // Topic, ready to paste into a topic mapping.
                Clipboard.SetData(DataFormats.Text, "                <SubTopic Source=\"" + viewName + "\" Topic=\"\"/>");
                MessageBox.Show("Help URL:\r\n\r\n" + urlStr);
            }

            GlobalViews.Utils.BrowserLaunchHelper.LaunchDefaultBrowser(urlStr);
        }
    }
}
