/*
 * Opens a URL in the user's default browser, first checking for an internet connection and logging
 * the address. If there is no connection, or if logging, quoting or starting the process throws,
 * the user sees a localized message box instead.
 */
using PRINOZO.Common.Logging;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using System;
using System.Diagnostics;

namespace ProFit.Application.GlobalViews.Utils
{
	public static class BrowserLaunchHelper
	{
		public static void LaunchDefaultBrowser(string url)
		{
			var log = BasicLogManager.GetLogger(typeof(BrowserLaunchHelper));

			if (WebHelper.IsConnectedToInternet)
			{
				try
				{
					using (var block = log.CreateBlock(LogLevel.INFO, ("Browsing").MakeSummaryString()))
					{
						block.AppendLine(url);
					}

					// Wrapping the URL in quotes makes it reach the browser as one command-line
					// argument; a value that already starts with a quote is left alone.
					if (!url.StartsWith("\""))
					{
						url = "\"" + url + "\"";
					}

					Process.Start(WebHelper.GetDefaultBrowser(), url);
				}
				catch (Exception)
				{
					// A null url also ends up here, because it fails inside the try.
					string title = UITranslator.GetString(ProFitStringKeys.GVM_UnableToLaunchBrowser_Title);
					string body = UITranslator.GetString(ProFitStringKeys.GVM_UnableToLaunchBrowser_Body);

					ProFit.Controls.CustomMessageCore.SimpleCustomWpfMessageBox.Show(headerMessage:title, message:body, caption:string.Empty);
				}
			}
			else
			{
				string title = UITranslator.GetString(ProFitStringKeys.GVM_NoInternetBrowseConnection_Title);
				string body = UITranslator.GetString(ProFitStringKeys.GVM_NoInternetBrowseConnection_Body);

				ProFit.Controls.CustomMessageCore.SimpleCustomWpfMessageBox.Show(headerMessage:title, message:body, caption:string.Empty);
			}
		}
	}
}
