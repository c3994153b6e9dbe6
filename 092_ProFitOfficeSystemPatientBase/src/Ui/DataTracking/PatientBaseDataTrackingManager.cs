/*
 * Collects usage-tracking details for several workflows in settable properties that other code
 * fills in as events happen, then sends each group as one string dictionary through TrackData and
 * clears it. The launch, first launch, cloud joining and import methods send and reset only when
 * TrackData.DataTrackingActive is true. Except for the launch method, each also needs its own
 * start flag (FirstLaunch, JoiningTheCloud, ImportingProHear). Callers therefore set the start
 * flag and the detail properties first and call the matching Track method last, and values set
 * while tracking is inactive stay in place for a later call. Database and client actions are sent
 * at once as single entries, and PatientBaseTrackDataConstants supplies the event names and
 * dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataTracking
{
    public class PatientBaseDataTrackingManager
    {
        /// <summary>
        /// Starts each tracked value at the same empty state the Track methods write back after
        /// sending.
        /// </summary>
        public PatientBaseDataTrackingManager()
        {
            FirstLaunch = false;
            FoundProHear = false;
            ImportPromptConfirmation = false;
            JoinTheCloudPromptConfirmation = false;
            FirstLaunchFinished = false;

            JoiningTheCloud = false;
            JoinCloudStartedFromMenu = false;
            CompanyId = Guid.Empty;
            JoinCloudDownloadSeconds = 0;
            CloudRecordCount = 0;
            JoinCloudLocalRecordCount = 0;
            JoinCloudLinkedClientCount = 0;
            JoinCloudFinished = false;

            ImportingProHear = false;
            ImportedFromMenu = false;
            ImportRecordCount = 0;
            ImportTransferSeconds = 0;
            ImportLinkedClientCount = 0;
            ImportFinished = false;

            DatabaseId = Guid.Empty;
            Manufacturer = string.Empty;
            CurrentDatabase = string.Empty;
            SyncInterval = string.Empty;
        }

        public Guid DatabaseId { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>
        /// Filled inside TrackPatientBaseLaunch from the active database, so any earlier value is
        /// overwritten; only meaningful during that call.
        /// </summary>
        private string CurrentDatabase { get; set; }
        private string SyncInterval { get; set; }

        /// <summary>
        /// TrackPatientBaseLaunch does not clear these, so once set they stay true for later launch
        /// events from this instance.
        /// </summary>
        public bool ForgotPasswordClicked { get; set; }
        public bool ForgotPasswordValidationKeyAccepted { get; set; }

        /// <summary>
        /// Builds one launch event from the caller-set DatabaseId and Manufacturer plus values read
        /// here: installed manufacturer count, whether the active database is cloud enabled, the
        /// sync interval, and user counts from the data provider.
        /// </summary>
        public void TrackPatientBaseLaunch()
        {
            if (ProFit.DataTracking.TrackData.DataTrackingActive)
            {
                try
                {
                    Data.SqlPatientBaseDataProvider dataProvider = new Data.SqlPatientBaseDataProvider();

                    // A null metadata object or a null IsCloudEnabled both take the "Local" branch
                    // below.
                    ProFit.OfficeSystem.PatientBase.Data.Common.ILocalDatabaseMetadata activeDbMetadata = Data.LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
                    int manufacturerCount = GetManufacturerCount();
                    if (activeDbMetadata != null && activeDbMetadata.IsCloudEnabled != null && activeDbMetadata.IsCloudEnabled.Value)
                    {
                        CurrentDatabase = "Cloud";

                        // Zero means syncing is manual; any other value, for example 15, is
                        // reported as "15 Minutes".
                        if (Zenrovio.PatientBase.Sync.Service.gRPC.PatientBaseConfigServiceClient.SyncInterval == 0)
                        {
                            SyncInterval = "Manual";
                        }
                        else
                        {
                            SyncInterval = Zenrovio.PatientBase.Sync.Service.gRPC.PatientBaseConfigServiceClient.SyncInterval.ToString(CultureInfo.InvariantCulture) + " Minutes";
                        }
                    }
                    else
                    {
                        CurrentDatabase = "Local";
                        SyncInterval = "Not Cloud";
                    }

                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_DB_ID, DatabaseId.ToString());
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_MANUFACTURER, Manufacturer);
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_MANUFACTURER_COUNT, manufacturerCount.ToString(CultureInfo.InvariantCulture));
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_CURRENT_DB, CurrentDatabase);
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_SYNC_INTERVAL, SyncInterval);
                    // Any exception while reading these counts lands in the catch below, and no
                    // launch event is sent.
                    Dictionary<string, int> userCountDictionary = dataProvider.GetUserCountInfo();
                    // TryGetValue leaves the out value at 0 when the key is missing, so an absent
                    // "UserCount" is reported as "0".
                    userCountDictionary.TryGetValue("UserCount", out int totalUserCount);
                    userCountDictionary.TryGetValue("NonAdminCount", out int nonAdminUserCount);
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_TOTAL_USER_COUNT, totalUserCount.ToString(CultureInfo.InvariantCulture));
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_NON_ADMIN_USER_COUNT, nonAdminUserCount.ToString(CultureInfo.InvariantCulture));
                    // Both forgot-password keys are added only after a click; otherwise the event
                    // carries neither of them.
                    if (ForgotPasswordClicked)
                    {
                        dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_FORGOTPASSWORD_CLICKED, ForgotPasswordClicked.ToString(CultureInfo.InvariantCulture));
                        dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_LAUNCH_FORGOTPASSWORD_VALDATION_SUCCEDED, ForgotPasswordValidationKeyAccepted.ToString(CultureInfo.InvariantCulture));

                    }

                    // The no-login event uses the same keys as a normal launch and differs only in
                    // its feature name.
                    if (DatabaseId == Guid.Empty)
                    {
                        // for some reason, it was noted that a user was canceling out of the login screen...not mandatory
                        ProFit.DataTracking.TrackData.TrackGenericDictionary(PatientBaseTrackDataConstants.FEATURE_PATIENTBASE_LAUNCH_NOLOGIN, dict);
                    }
                    else
                    {
                        ProFit.DataTracking.TrackData.TrackGenericDictionary(PatientBaseTrackDataConstants.FEATURE_PATIENTBASE_LAUNCH, dict);
                    }

                }
                catch (Exception)
                {
                    // Ignore
                }

                // reset flags for good measure
                DatabaseId = Guid.Empty;
                // This reset runs after the try/catch, so the launch values are cleared whether or
                // not sending succeeded.
                Manufacturer = string.Empty;
                CurrentDatabase = string.Empty;
                SyncInterval = string.Empty;
            }
        }

        #region First Launch
        public bool FirstLaunch { get; set; }
        public bool FoundProHear { get; set; }
        public bool ImportPromptConfirmation { get; set; }
        public bool JoinTheCloudPromptConfirmation { get; set; }
        public bool FirstLaunchFinished { get; set; }
        /// <summary>
        /// The guard requires FirstLaunch, so the "Start" entry is always "True" when sent; state
        /// flags map to "True"/"False" and the two prompt answers to "Yes"/"No".
        /// </summary>
        public void TrackFirstLaunch()
        {
            if (ProFit.DataTracking.TrackData.DataTrackingActive && FirstLaunch)
            {
                try
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_FIRST_LAUNCH_START, FirstLaunch ? "True" : "False");
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_FIRST_LAUNCH_FOUND_PROHEAR, FoundProHear ? "True" : "False");
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_FIRST_LAUNCH_IMPORT_PROMPT, ImportPromptConfirmation ? "Yes" : "No");
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_FIRST_LAUNCH_CLOUD_PROMPT, JoinTheCloudPromptConfirmation ? "Yes" : "No");
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_FIRST_LAUNCH_FINISH, FirstLaunchFinished ? "True" : "False");

                    ProFit.DataTracking.TrackData.TrackGenericDictionary(PatientBaseTrackDataConstants.FEATURE_PATIENTBASE_FIRST_LAUNCH, dict);
                }
                catch (Exception)
                {
                    // Ignore
                }

                // reset flags for good measure
                FirstLaunch = false;
                // Cleared after the catch, so a failed send still resets the flags and the same
                // first launch is not reported again on a later call.
                FoundProHear = false;
                ImportPromptConfirmation = false;
                JoinTheCloudPromptConfirmation = false;
                FirstLaunchFinished = false;
            }
        }
        #endregion

        #region Join The Cloud
        public bool JoiningTheCloud { get; set; }
        public bool JoinCloudStartedFromMenu { get; set; }
        public Guid CompanyId { get; set; }
        public double JoinCloudDownloadSeconds { get; set; }
        public int CloudRecordCount { get; set; }
        public int JoinCloudLocalRecordCount { get; set; }
        public int JoinCloudLinkedClientCount { get; set; }
        public bool JoinCloudFinished { get; set; }
        /// <summary>
        /// Sends only while JoiningTheCloud is true; JoinCloudStartedFromMenu picks between the
        /// menu and initial-run labels for the start entry.
        /// </summary>
        public void TrackJoinTheCloud()
        {
            if (ProFit.DataTracking.TrackData.DataTrackingActive && JoiningTheCloud)
            {
                try
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_START, JoinCloudStartedFromMenu ? "Launched from Menu" :  "Launched from Initial Run");
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_COMPANY_ID, CompanyId.ToString());
                    // Invariant formatting keeps the decimal point fixed, so 12.5 seconds is sent
                    // as "12.5" whatever the user's locale.
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_DOWNLOAD_TIME, JoinCloudDownloadSeconds.ToString(CultureInfo.InvariantCulture));
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_CLOUD_RECORD_COUNT, CloudRecordCount.ToString(CultureInfo.InvariantCulture));
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_LOCAL_RECORD_COUNT, JoinCloudLocalRecordCount.ToString(CultureInfo.InvariantCulture));
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_LINKED_RECORD_COUNT, JoinCloudLinkedClientCount.ToString(CultureInfo.InvariantCulture));
                    dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_JOIN_THE_CLOUD_FINISH, JoinCloudFinished ? "True" : "False");

                    ProFit.DataTracking.TrackData.TrackGenericDictionary(PatientBaseTrackDataConstants.FEATURE_PATIENTBASE_JOIN_THE_CLOUD, dict);
                }
                catch (Exception)
                {
                    // Ignore
                }

                // reset flags for good measure
                JoiningTheCloud = false;
                // Reset even when sending failed, because these lines follow the catch.
                JoinCloudStartedFromMenu = false;
                CompanyId = Guid.Empty;
                JoinCloudDownloadSeconds = 0;
                CloudRecordCount = 0;
                JoinCloudLocalRecordCount = 0;
                JoinCloudLinkedClientCount = 0;
                JoinCloudFinished = false;
            }
        }
        #endregion

        #region Import ProHear
        public bool ImportingProHear { get; set; }
        public bool ImportedFromMenu { get; set; }
        public int ImportRecordCount { get; set; }
        public double ImportTransferSeconds { get; set; }
        public int ImportLinkedClientCount { get; set; }
        public bool ImportFinished { get; set; }
        /// <summary>
        /// Sends only while ImportingProHear is true. There is no try/catch here, so an exception
        /// while building or sending reaches the caller, and the reset below is then skipped,
        /// leaving the import values set.
        /// </summary>
        public void TrackProHearImport()
        {
            if (ProFit.DataTracking.TrackData.DataTrackingActive && ImportingProHear)
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();

                dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_IMPORT_STARTED, ImportedFromMenu ? "Launched from Menu" : "Launched from Initial Run");
                dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_IMPORT_RECORD_COUNT, ImportRecordCount.ToString(CultureInfo.InvariantCulture));
                dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_IMPORT_TRANSFER_SECONDS, ImportTransferSeconds.ToString(CultureInfo.InvariantCulture));
                dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_IMPORT_LINKED_CLIENT_COUNT, ImportLinkedClientCount.ToString(CultureInfo.InvariantCulture));
                dict.Add(PatientBaseTrackDataConstants.PATIENTBASE_IMPORT_FINISH, ImportFinished ? "True" : "False");

                ProFit.DataTracking.TrackData.TrackGenericDictionary(PatientBaseTrackDataConstants.FEATURE_PATIENTBASE_IMPORT, dict);

                // reset flags for good measure
                ImportingProHear = false;
                ImportedFromMenu = false;
                ImportRecordCount = 0;
                ImportTransferSeconds = 0;
                ImportLinkedClientCount = 0;
                ImportFinished = false;
            }
        }
        #endregion

        #region Database Action
        /// <summary>
        /// Sends at once with no DataTrackingActive check in this method; the same constant serves
        /// as both event name and single key, with action as its value.
        /// </summary>
        public void TrackDatabaseAction(string action)
        {
            ProFit.DataTracking.TrackData.TrackGenericDictionarySingleEntry(PatientBaseTrackDataConstants.PATIENTBASE_DATABASE_ACTION, PatientBaseTrackDataConstants.PATIENTBASE_DATABASE_ACTION, action);
        }
        #endregion

        #region Client Action
        /// <summary>
        /// Same single-entry pattern as TrackDatabaseAction, using the client action constant as
        /// both event name and key.
        /// </summary>
        public void TrackClientAction(string action)
        {
            ProFit.DataTracking.TrackData.TrackGenericDictionarySingleEntry(PatientBaseTrackDataConstants.PATIENTBASE_CLIENT_ACTION, PatientBaseTrackDataConstants.PATIENTBASE_CLIENT_ACTION, action);
        }

        #endregion

        /// <summary>
        /// A null InstalledManufacturers array yields 0; otherwise the result is the array length.
        /// </summary>
        private int GetManufacturerCount()
        {
            int value = 0;
            string[] manufacturers = ProFit.Framework.Configuration.VersionNumberProvider.Instance.InstalledManufacturers;
            if (manufacturers != null)
            {
                value = manufacturers.Count();
            }
            return value;
        }
    }

    /// <summary>
    /// Event names and dictionary keys used by the tracking manager. A key only has to be unique
    /// within one event, so "Started" and "Finish" repeat across groups, but a duplicate inside one
    /// event would make Dictionary.Add throw.
    /// </summary>
    public class PatientBaseTrackDataConstants
    {
        #region Launch
        public const string FEATURE_PATIENTBASE_LAUNCH = "PatientBase Launch";
        /// <summary>
        /// The no-login launch event carries the same keys as FEATURE_PATIENTBASE_LAUNCH.
        /// </summary>
        public const string FEATURE_PATIENTBASE_LAUNCH_NOLOGIN = "PatientBase Launch - User canceled login";

        public const string PATIENTBASE_LAUNCH_DB_ID = "Unique Database ID";
        public const string PATIENTBASE_LAUNCH_MANUFACTURER = "Manufacturer";
        public const string PATIENTBASE_LAUNCH_MANUFACTURER_COUNT = "Manufacturer Count";
        public const string PATIENTBASE_LAUNCH_CURRENT_DB = "Current Database";
        public const string PATIENTBASE_LAUNCH_SYNC_INTERVAL = "Sync Interval";
        public const string PATIENTBASE_LAUNCH_TOTAL_USER_COUNT = "Total User Count";
        public const string PATIENTBASE_LAUNCH_NON_ADMIN_USER_COUNT = "Non-Admin User Count";
        public const string PATIENTBASE_LAUNCH_FORGOTPASSWORD_CLICKED = "Forgot Password button clicked";
        public const string PATIENTBASE_LAUNCH_FORGOTPASSWORD_VALDATION_SUCCEDED = "Forgot Password validation key accepted";

        #endregion

        #region First Launch
        public const string FEATURE_PATIENTBASE_FIRST_LAUNCH = "PatientBase DB First Launch";

        public const string PATIENTBASE_FIRST_LAUNCH_START = "Start";
        public const string PATIENTBASE_FIRST_LAUNCH_FOUND_PROHEAR = "Found ProHear";
        public const string PATIENTBASE_FIRST_LAUNCH_IMPORT_PROMPT = "Import Prompt";
        public const string PATIENTBASE_FIRST_LAUNCH_CLOUD_PROMPT = "Join the Cloud Prompt";        
        public const string PATIENTBASE_FIRST_LAUNCH_FINISH = "Finish";
        #endregion

        #region Join the Cloud
        public const string FEATURE_PATIENTBASE_JOIN_THE_CLOUD = "PatientBase Join the Cloud";

        public const string PATIENTBASE_JOIN_THE_CLOUD_START = "Started";
        public const string PATIENTBASE_JOIN_THE_CLOUD_COMPANY_ID = "Company ID";
        public const string PATIENTBASE_JOIN_THE_CLOUD_DOWNLOAD_TIME = "Download Seconds";
        public const string PATIENTBASE_JOIN_THE_CLOUD_CLOUD_RECORD_COUNT = "Cloud Record Count";
        public const string PATIENTBASE_JOIN_THE_CLOUD_LOCAL_RECORD_COUNT = "Local Record Count";
        public const string PATIENTBASE_JOIN_THE_CLOUD_LINKED_RECORD_COUNT = "Linked Client Count";
        public const string PATIENTBASE_JOIN_THE_CLOUD_FINISH = "Finish";
        #endregion

        #region Import ProHear
        public const string FEATURE_PATIENTBASE_IMPORT = "PatientBase Import";

        public const string PATIENTBASE_IMPORT_STARTED = "Started";
        public const string PATIENTBASE_IMPORT_RECORD_COUNT = "Record Count";
        public const string PATIENTBASE_IMPORT_TRANSFER_SECONDS = "Transfer Seconds";
        public const string PATIENTBASE_IMPORT_LINKED_CLIENT_COUNT = "Linked Client Count";
        public const string PATIENTBASE_IMPORT_FINISH = "Finish";
        #endregion

        #region Database Action
        public const string PATIENTBASE_DATABASE_ACTION = "PatientBase Database Action";

        /// <summary>
        /// Action values for the database event; its name and key both come from
        /// PATIENTBASE_DATABASE_ACTION above.
        /// </summary>
        public const string DB_ACTION_NEW = "New";        
        public const string DB_ACTION_SET_MANUAL = "Manually Set Active";
        public const string DB_ACTION_SYNC_NOW = "Sync Now";
        public const string DB_ACTION_UPGRADE_LEGACY_CHOOSE = "Upgrade Legacy after Choose";
        public const string DB_ACTION_UPGRADE_LEGACY_STARTUP = "Upgrade Legacy on Startup";
        #endregion

        #region Client Action
        public const string PATIENTBASE_CLIENT_ACTION = "PatientBase Client Action";

        /// <summary>
        /// Action values for the client event, whose name and key both come from
        /// PATIENTBASE_CLIENT_ACTION.
        /// </summary>
        public const string CLIENT_ACTION_NEW = "New";
        public const string CLIENT_ACTION_EDIT = "Edit";
        public const string CLIENT_ACTION_DELETE = "Delete";
        public const string CLIENT_ACTION_LINK = "Link";
        public const string CLIENT_ACTION_UNLINK = "Unlink";
        public const string CLIENT_ACTION_MERGE = "Merge";
        #endregion
    }
}
