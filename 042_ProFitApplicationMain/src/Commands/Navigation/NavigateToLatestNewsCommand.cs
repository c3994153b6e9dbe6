using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading.Tasks;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.DataTracking;
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Http;
using ProFit.Resources;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to activate to launch 'Latest News' in the browser.
    /// </summary>
    internal class NavigateToLatestNewsCommand : NavigateToWebCommandBase, IUserCalloutButtonCommand
    {
        /// <summary>
        /// Holds a news id only while it is unseen; null or empty means no callout is shown.
        /// </summary>
        private string _latestNewsVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigateToLatestNewsCommand"/> class.
        /// </summary>
        public NavigateToLatestNewsCommand() :
                base(UIActionCategory.GeneralNavigationCommands, ProFit.Resources.GlobalResources.UIConfigurationFeature.LatestNews)
        {
            if (IsAvailable)
            {
                // Get the LatestNews version from the web
                Task.Run(() =>
                         {
                                CheckForLatestNewsVersion();
                         });
            }
        }

        /// <summary>
        /// Gets the name of the tool to launch, to be displayed on a button.
        /// </summary>
        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.Nav_LatestNewsIconToolTip); }
        }

        /// <summary>
        /// Gets the connected tool tip.
        /// </summary>
        protected override string ConnectedToolTip
        {
            get { return UITranslator.GetString(ProFitStringKeys.Nav_ViewLatestNewsTooltip); }
        }
        
        /// <summary>
        /// Gets the URL the resource should navigate to.
        /// </summary>
        protected override string Url
        {
            get { return GetRedirectUrl("ProFitLatestNews.aspx"); }
        }

        /// <summary>
        /// Gets a value indicating whether another LatestNews version is available.
        /// </summary>
        public bool ShowUserCallout
        {
            get
            {
                return !string.IsNullOrEmpty(_latestNewsVersion);
            }
        }

        /// <summary>
        /// Performs when Latest News button is pressed.
        /// </summary>
        /// <param name="param">Is not used.</param>
        public override void Execute(object param)
        {
            // Opening the news saves the id as seen and clears the callout; later presses skip
            // this block.
            if (!string.IsNullOrEmpty(_latestNewsVersion))
            {
                UpdaterConfiguration.LatestNewsVersion = _latestNewsVersion;

                _latestNewsVersion = null;

                OnPropertyChanged("ShowUserCallout");
            }

            TrackData.LatestNewsLaunched();
            base.Execute(param);
        }

        /// <summary>
        /// Retrieves latest news version number and null-enables it for comparison.
        /// </summary>
        private void CheckForLatestNewsVersion()
        {
            try
            {
                string latestVersion = GetLastNewsEntry();

                // A null result from a failed request never raises the callout; the HideLatestNews
                // sentinel is suppressed only once it has been stored as seen.
                if (UpdaterConfiguration.LatestNewsVersion != latestVersion && latestVersion != null)
                {
                    _latestNewsVersion = latestVersion;
                    // This is raised from a worker thread, so bound views have to tolerate a
                    // change notification coming from off the UI thread.
                    OnPropertyChanged("ShowUserCallout");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Gets the latest news entry's id from the server.
        /// </summary>
        /// <returns>String representing the latest news id.</returns>
        public static string GetLastNewsEntry()
        {
            string hideLatestNews = ConfigurationManager.AppSettings["HideLatestNews"];

            // The setting is compared case-insensitively, so "True" and "TRUE" also hide the news.
            if ((hideLatestNews != null) && (hideLatestNews.ToLowerInvariant().Equals("true")))
            {
                return "N/A";
            }

            try
            {
                // This blocks the calling thread until the request finishes, which is why the
                // constructor only calls it through Task.Run.
                return AsyncHelper.RunSync(async () => (await HttpClientInstance.GetAsync(GetRedirectUrl("ProfitLatestNewsApi.aspx"), "GetLastNewsEntry")).Data);
            }
            catch (Exception)
            {
                // Exception getting the last news entry. Don't fail anything because of it
                return null;
            }
        }
    }
}
