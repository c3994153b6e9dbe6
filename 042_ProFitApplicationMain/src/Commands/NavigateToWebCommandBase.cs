using System;
using System.Windows;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Configuration;
using ProFit.Application.GlobalViews.Utils;

namespace ProFit.Application.Main.Commands
{
    #region CommandBase
    /// <summary>
    /// A generic class of button command to handle navigating to a web page
    /// Subclasses provide the url to navigate to.
    /// </summary>
    public abstract class NavigateToWebCommandBase : UIConfigurationFeatureCommandBase
    {
        #region Constructors
        /// <summary>
        /// Each instance subscribes to the static internet-state event and never unsubscribes, so
        /// the event keeps the command alive.
        /// </summary>
        public NavigateToWebCommandBase(UIActionCategory uiActionCategory, UIConfigurationFeature? uiConfigurationFeature = null)
            : base(uiActionCategory, uiConfigurationFeature)
        {
            AddBlockingCategory(UIActionCategory.Navigation);

            WebHelper.ConnectedToInternetStateChanged +=
                OnConnectedToInternetStateChanged;
        }

        #endregion
        #region Overrides
        /// <summary>
        /// Refreshes the executable state and the tool tip when the internet connection state changes.
        /// </summary>
        protected virtual void OnConnectedToInternetStateChanged(object s, EventArgs e)
        {
            // Both the executable state and the tooltip depend on connectivity, so both must be
            // raised again when it changes.
            FireCanExecuteChanged();
            OnPropertyChanged("ToolTip");
        }


        /// <summary>
        /// Updates ToolTip based on if we can execute or not.
        /// </summary>
        public sealed override string ToolTip
        {
            get
            {
                // The offline text always wins over the subclass's ConnectedToolTip.
                if (!WebHelper.IsConnectedToInternet)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AltText_CS_NotConnectedToInternet);
                }
                return ConnectedToolTip;
            }
        }

        /// <summary>
        /// No setter is provided, so this is null unless a subclass overrides it.
        /// </summary>
        protected virtual string ConnectedToolTip { get; }

        /// <summary>
        /// Launches the command's url in the default browser.
        /// </summary>
        /// <param name="param"></param>
        public override void Execute(object param)
        {
            LaunchUrl(Url);
        }

        /// <summary>
        /// Can only execute when connected to the internet.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override bool CanExecute(object parameter)
        {
            // Base rules still apply; being online is needed in addition to them.
            return base.CanExecute(parameter) && WebHelper.IsConnectedToInternet;
        }

        protected void LaunchUrl(String url)
        {
            DebugUrlIfDesired(url);

            BrowserLaunchHelper.LaunchDefaultBrowser(url);
        }
        private void DebugUrlIfDesired(string url)
        {
            // Try to copy url to clipboard and display if the DisplayOnlineURLInMsgBoxBeforeLaunching application setting is true
            var displayOnlineURL = AppConfigSettings.GetAppSettingFromAnywhere("DisplayOnlineURLInMsgBoxBeforeLaunching");
            // A case-insensitive "true" enables the clipboard copy and message box, and a missing
            // setting disables them. The message box blocks until it is closed, before the browser
            // opens.
            if (displayOnlineURL != null && displayOnlineURL.ToLowerInvariant() == "true")
            {
                System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, url);
                System.Windows.MessageBox.Show("URL (placed on clipboard):\r\n\r\n" + url);
            }
        }
        protected abstract String Url { get; }
        #endregion
        #region Static Methods

        /// <summary>
        /// Adds the displayed application version to the redirect for the given relative URL.
        /// </summary>
        public static string GetRedirectUrl(String relativeUrl)
        {
            return AppConfigSettings.GetInspireRedirectUrlWithParameters(relativeUrl, VersionNumberProvider.Instance.ProFitDisplayVersion);
        }
        #endregion
    }
    #endregion
}
