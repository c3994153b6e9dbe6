/*
 * Connects Pro Fit to a Noah 4 or Noah ES system through a module API wrapper, as a lazily created
 * singleton. Initialization builds the wrapper, connects with the launch module ID, picks the
 * manufacturer, loads the current client and user, and selects a patient by cloud identifier or
 * through Noah's patient browser. After connecting, it reads the Noah version to switch on fast
 * data, auto real ear and timestamp conversion. Noah notifications reach OnEventPublisher_Notify
 * on the UI thread, which re-fetches the shared Noah4Client singleton and raises ActionUpdated,
 * patient events or a reconnect. IsConnectedToNoah4, IsNoah4Installed and PatientHasChanged steer
 * these paths.
 */
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interface.Noah4;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4Zendavex;
using ProFit.OfficeSystem.OfficeSystem;
using ProFitStringEnums;
using SharedLib;
using Shared.Framework.MVVM;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using static ProFit.OfficeSystem.Interfaces.SelectPatientResult;

namespace ProFit.OfficeSystem.Noah4
{
  public class Noah4Root : OfficeSystemRoot, ICloudOfficeSystemRoot, IOfficeSystemRoot, IDisposable
  {
    /// <summary>
    /// Module ID that Initialize stores and that every ConnectToNoah call passes to the API; it
    /// stays 0 until Initialize runs.
    /// </summary>
    private int _moduleID;
    private readonly IBasicLog _logger;
    /// <summary>
    /// Current module API wrapper: a live API when Noah is installed, otherwise a null wrapper.
    /// GetNewModuleAPIWrapper disconnects and disposes it before replacing it.
    /// </summary>
    private IModuleAPI _noah4;
    /// <summary>
    /// Created on the first read of ClientlessAudiogramProvider and reused on later reads.
    /// </summary>
    private IOfficeSystemClientlessAudiogramProvider _clientlessAudiogramProvider;
    /// <summary>
    /// Signature handed to the UI observer so that a raw notification value can be converted and
    /// handled on the UI thread.
    /// </summary>
    private delegate void EventHandlerNotifyDelegate(int notificationType);
    private const string OFFICE_SYSTEM_DISPLAY_NAME = "Noah 4";
    private const string OFFICE_SYSTEM_ES_DISPLAY_NAME = "Noah ES";
    /// <summary>
    /// The audiogram module IDs that OfficeSystemHasNoahAudModuleInstalled looks for and that
    /// InvokeAudiogram launches, with the Noah 4 ID tried before the Noah 3 ID.
    /// </summary>
    public const int Noah3AudiogramModuleID = 65538;
    public const int Noah4AudiogramModuleID = 65596;
    private const string ROOT_DESCRIPTION = "NOAH4 Office System Root";
    private const string ALREADY_INITIALIZED = "The NOAH4 Office System Root object has already been initialized.";
    private const string NOT_INITIALIZED = "The NOAH4 Office System Root object has not been initialized properly.";
    /// <summary>
    /// Singleton instance, created under _instanceLock on first access to Instance.
    /// </summary>
    private static Noah4Root _instance = null;
    private static object _instanceLock = new object();

    /// <summary>
    /// The constructor starts as standalone and not launched from Noah. It then runs the protected
    /// Initialize, which only prepares the base class and the Noah4Library; connecting happens
    /// later in the public Initialize.
    /// </summary>
    private Noah4Root()
    {
      this.IsLaunchedAsStandalone = true;
      this.IsLaunchedFromNoah = false;
      this._logger = BasicLogManager.GetLogger(this.GetType());
      this.Initialize();
    }

    /// <summary>
    /// The lock makes sure concurrent first callers share a single instance, so the constructor and
    /// its library setup run once.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static Noah4Root Instance
    {
      get
      {
        lock (Noah4Root._instanceLock)
        {
          if (Noah4Root._instance == null)
            Noah4Root._instance = new Noah4Root();
          return Noah4Root._instance;
        }
      }
    }

    /// <summary>
    /// Throws until Initialize has called SetInitialized(true), so code that runs inside Initialize
    /// after that point can already use it.
    /// </summary>
    public IModuleAPI Noah4
    {
      get
      {
        if (!this.IsInitialized)
          throw new OfficeSystemException("The NOAH4 Office System Root object has not been initialized properly.");
        return this._noah4;
      }
    }

    /// <summary>
    /// Raised after each connect and disconnect. In ConnectToNoah it fires before
    /// IsConnectedToNoah4 is set to true, so handlers still read false there.
    /// </summary>
    public event EventHandler ConnectStatusChanged;

    public bool IsNoah4Installed { get; private set; }

    internal bool IsConnectedToNoah4 { get; set; }

    internal bool IsLaunchedFromNoah { get; set; }

    /// <summary>
    /// Set when Noah clears the current patient. HandleModuleDisconnect reads it to decide whether
    /// to build a new wrapper and reconnect.
    /// </summary>
    internal bool PatientHasChanged { get; set; }

    public INoah4Observer UIObserver { get; set; }

    /// <summary>
    /// When true, ConnectToNoah shows no warning for connect results other than module-not-found.
    /// </summary>
    public bool IgnoreApplicationAlreadyConnectedError { get; set; }

    protected override void Initialize()
    {
      base.Initialize();
      Noah4Library.CreateInstance();
    }

    /// <summary>
    /// initialSettings must hold the module ID as an int at index 0 and a Guid at index 1. Any
    /// other types make the casts throw InvalidCastException before any connection is tried.
    /// </summary>
    public override bool Initialize(
      object[] initialSettings,
      Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId)
    {
      int moduleID = (int) initialSettings[0];
      Guid manufacturerGuid = (Guid) initialSettings[1];
      return this.Initialize(moduleID, manufacturerGuid, initializeCloudAvailabilityAndGetAutoSelectPatientId);
    }

    internal event Noah4Root.Noah4NotificationEventHandler ActionUpdated;

    public override bool OfficeSystemSupportsNoahAudModule => true;

    /// <summary>
    /// Returns true when Noah is not installed, because the clientless provider covers that case.
    /// Otherwise it scans the connected modules for either audiogram module ID and returns false if
    /// there is no wrapper.
    /// </summary>
    public override bool OfficeSystemHasNoahAudModuleInstalled
    {
      get
      {
        if (this.SupportsClientlessAudiogramProvider)
          return true;
        if (this._noah4 != null)
        {
          foreach (IModule module in this._noah4.Modules)
          {
            if (module.ModuleId == Noah3AudiogramModuleID || module.ModuleId == Noah4AudiogramModuleID)
              return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// The &amp;&amp; stops evaluation when Noah is not installed, so _noah4 is only read when a
    /// real wrapper should exist.
    /// </summary>
    public override bool SupportsSwitchingClients
    {
      get
      {
        return this.IsNoah4Installed && (base.SupportsSwitchingClients || this._noah4.ModulesCanSetPatient);
      }
    }

    /// <summary>
    /// Prior-day session edits are allowed only when Noah is installed and the API reports that old
    /// actions may be edited.
    /// </summary>
    public override bool AllowsPriorDaySessionUpdates
    {
      get => this.IsNoah4Installed && this._noah4.EditOldActionsAllowed;
    }

    /// <summary>
    /// Skips the browser only when a client is already loaded and the system is online. In offline
    /// mode it always goes through PromptForCurrentPatient, and that call can still pass without a
    /// dialog while initializing.
    /// </summary>
    public override bool PromptForCurrentPatientIfNecessary(bool isInitalizing = false)
    {
      if (this.HasCurrentClient && !this.IsInOfflineMode)
        return true;
      return this.PromptForCurrentPatient(isInitalizing);
    }

    public override bool PromptForCurrentPatient(bool isInitializing = false)
    {
      return this.ShowPatientBrowser(isInitializing) == ShowPatientBrowserReturn.Pass;
    }

    /// <summary>
    /// Has no effect online. Offline, it fills the current client's dummy data with whatever the UI
    /// observer returns, then raises the patient-changed event.
    /// </summary>
    public override void PromptForOfflinePatientDetails(
      IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients = null)
    {
      if (!this.IsInOfflineMode)
        return;
      this.CurrentClient.UpdateDummy(this.UIObserver.PromptForOfflinePatient(potentialOfflinePatients));
      this.RaisePatientChangedEvent();
    }

    /// <summary>
    /// Prompts when the current client is uninitialized, or when there are candidates and none has
    /// a full name matching the truncated name, ignoring case. For example, with candidates {"Ann
    /// Lee"}, the name "ann lee" and an initialized client, nothing is prompted.
    /// </summary>
    public override void PromptForOfflinePatientIfNecessary(
      IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients,
      string truncatedOfficeSystemPatientName)
    {
      if ((potentialOfflinePatients.Any<OfficeSystem.OfflinePatient>() && (OfficeSystemRoot.Instance.CurrentClient.IsUninitialized || !potentialOfflinePatients.Any<OfficeSystem.OfflinePatient>(offlinePatient => string.Equals(truncatedOfficeSystemPatientName, offlinePatient.FullName, StringComparison.CurrentCultureIgnoreCase)))) || !potentialOfflinePatients.Any<OfficeSystem.OfflinePatient>() && OfficeSystemRoot.Instance.CurrentClient.IsUninitialized)
        OfficeSystemRoot.Instance.PromptForOfflinePatientDetails(potentialOfflinePatients);
    }

    public override bool CanSave => this.IsNoah4Installed;

    /// <summary>
    /// Retrieval depends on the client singleton's sync flag, which the patient-selection and
    /// notification paths set to true.
    /// </summary>
    public override bool CanRetrieveAudiogram => Noah4Client.Instance.SyncWithNoah4;

    public override string ToString() => "NOAH4 Office System Root";

    /// <summary>
    /// Both this and OfficeSystemDisplayName read _noah4 directly, so they need a wrapper to exist.
    /// </summary>
    public override OfficeSystemName OfficeSystemName
    {
      get => !this._noah4.IsNoahES ? OfficeSystemName.Noah4 : OfficeSystemName.NoahES;
    }

    public override string OfficeSystemDisplayName
    {
      get => !this._noah4.IsNoahES ? "Noah 4" : "Noah ES";
    }

    /// <summary>
    /// Log-and-rethrow: every exception is logged and then passed to the caller, and false comes
    /// back only when no launch succeeded.
    /// </summary>
    public override bool InvokeAudiogram()
    {
      try
      {
        // Without Noah installed, the audiogram is opened through a named action and no patient is
        // needed.
        if (this.SupportsClientlessAudiogramProvider)
          return this._noah4.LaunchWithAction("Zenrovio.Inspire.AudiogramModule.noahaud");
        // Opening a module needs a patient, so the browser is shown first when none is loaded. The
        // call stops here unless the browser returns Pass.
        if (!this.HasCurrentClient && this.ShowPatientBrowser() != ShowPatientBrowserReturn.Pass)
          return false;
        // Tries the Noah 4 audiogram module first and falls back to the Noah 3 one. Both IDs are
        // passed as invariant-culture strings.
        if (this._noah4.LaunchWithAction(Noah4AudiogramModuleID.ToString(CultureInfo.InvariantCulture)))
          return true;
        if (this._noah4.LaunchWithAction(Noah3AudiogramModuleID.ToString(CultureInfo.InvariantCulture)))
          return true;
      }
      catch (Exception ex)
      {
        this._logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to open {0}, exception={1}", "noah audiogram module", ex));
        throw;
      }
      return false;
    }

    /// <summary>
    /// Shows a wait cursor for the whole call, and the finally block restores it on every early
    /// return.
    /// </summary>
    public override void InvokeClient()
    {
      this.UIObserver.SetCursor(CursorType.Wait);
      try
      {
        // Stops silently when connecting fails or leaves the system unconnected.
        if (!this.IsConnectedToNoah4 && (!this.ConnectToNoah(false, true) || !this.IsConnectedToNoah4))
          return;
        // An active fitting session must be exited first. If the user refuses, the browser is
        // never shown.
        bool flag = this.UIObserver.IsFittingSessionActive();
        if (flag && !this.UIObserver.AttemptExitSession())
          return;
        this.ShowPatientBrowserAndNavigate(flag);
      }
      finally
      {
        this.UIObserver.RestoreCursor(CursorType.Wait);
      }
    }

    /// <summary>
    /// A Fail result shows the connection error, but navigation to the welcome view still follows
    /// when it was requested.
    /// </summary>
    private void ShowPatientBrowserAndNavigate(bool navigateToWelcomeViewAfterwards)
    {
      if (this.ShowPatientBrowser() == ShowPatientBrowserReturn.Fail)
      {
        this.UIObserver.ShowUIMessageBox(UITranslator.GetString(ProFitStringKeys.mbInspireIsUnableToConnect) + Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.mbMakeSureThat), UITranslator.GetString(ProFitStringKeys.catOfficeSystem), MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
      }
      if (!navigateToWelcomeViewAfterwards)
        return;
      this.UIObserver.NavigateToWelcome();
    }

    public override byte[] SerializeFittingReport(bool autoIncludeSessionNotes)
    {
      return this.UIObserver.SerializeFittingReport(autoIncludeSessionNotes);
    }

    /// <summary>
    /// Stores the registry result in IsNoah4Installed. GetNewModuleAPIWrapper reads that flag, so
    /// this must run before Initialize to get a live API instead of the null wrapper.
    /// </summary>
    public bool CheckIfNoah4Installed()
    {
      return this.IsNoah4Installed = Noah4Root.CheckRegistryIfNoah4Installed();
    }

    /// <summary>
    /// Runs once only. A second call throws. Any exception resets the initialized flag, disconnects
    /// while ignoring errors, and is rethrown. A false return means a patient could not be set and
    /// Noah was disconnected.
    /// </summary>
    private bool Initialize(
      int moduleID,
      Guid manufacturerGuid,
      Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId)
    {
      if (this.IsInitialized)
        throw new OfficeSystemException("The NOAH4 Office System Root object has already been initialized.");
      // Set before the work starts so that the Noah4 property, used below for fast-data size, does
      // not throw during initialization.
      this.SetInitialized(true);
      try
      {
        ManufacturerInfos instance = ManufacturerInfos.Instance;
        IManufacturerInfo manufacturerInfo = instance.GetByModuleID(moduleID);
        this.GetNewModuleAPIWrapper();
        this._moduleID = moduleID;
        this.IsConnectedToNoah4 = false;
        if (!this.ConnectToNoah(true, false))
          return false;
        this.IsLaunchedAsStandalone = !this.IsConnectedToNoah4;
        // A launch module ID means Noah started Pro Fit. The manufacturer is then looked up by
        // that ID rather than by the ID that was passed in.
        int? launchInfoModuleId1 = this._noah4.GetLaunchInfoModuleID();
        if (launchInfoModuleId1.HasValue)
        {
          this.IsLaunchedFromNoah = true;
          this._logger.Debug(string.Format("Pro Fit started from Noah using moduleId=" + launchInfoModuleId1.Value.ToString()));
          manufacturerInfo = instance.GetByModuleID(launchInfoModuleId1.Value);
          int? moduleId1 = manufacturerInfo.ModuleID;
          // If the looked-up entry reports int.MinValue as its ModuleID, the entry for
          // ModuleIDEnum.ZenrovioFitting is used instead.
          int num = int.MinValue;
          if (moduleId1.GetValueOrDefault() == num & moduleId1.HasValue)
            manufacturerInfo = instance.GetByModuleID((int) ModuleIDEnum.ZenrovioFitting);
        }
        // The chosen manufacturer's document-type GUID sets the process-wide manufacturer info
        // before the client is loaded.
        ManufacturerInfos.Instance.SetProFitManufacturerInfoByManufacturerGUID(manufacturerInfo.DocumentType_HIMSA_GUID);
        // Loads the client singleton and syncs it with Noah only when connected. A failed fetch
        // leaves the current client null.
        this.SetCurrentClient();
        IOfficeSystemUser user = new Noah4User();
        this.SetCurrentUser(user);
        this.OnBeginResourceLocalization(EventArgs.Empty);
        bool flag = false;
        try
        {
          Guid? source;
          // A missing callback means no auto-select. The callback also sets up cloud availability
          // as a side effect, so it runs exactly once here.
          if (initializeCloudAvailabilityAndGetAutoSelectPatientId == null)
          {
            source = new Guid?();
          }
          else
          {
            source = initializeCloudAvailabilityAndGetAutoSelectPatientId();
          }
          Guid? nullable = source;
          if (nullable.HasValue)
          {
            // The Guid is passed in its string form. A locked patient, or one that cannot be
            // selected, shows an error, disconnects and ends startup.
            SelectPatientResult result = this.SelectPatientUsingIdentifier(nullable.ToString());
            if (result == SelectPatientResult.IdentifierButPatientIsLocked || result == SelectPatientResult.IdentifierButCannotSelectPatient)
            {
              this._logger.Info(string.Format("Noah patient auto-select failed ({0}). Exiting Pro Fit", result));
              this.UIObserver.ShowRemoteProgrammingInitiationPatientSelectionError(result);
              this._noah4.Disconnect();
              return false;
            }
            // Only a successful selection skips the prompt below. NoIdentifier or
            // MultiplePatientsFound fall through to the patient browser.
            flag = result == SelectPatientResult.IdentifierAndPatientWasSelected;
          }
        }
        catch (Exception ex)
        {
          this._logger.Error("Noah 4: Error while trying to select the patient!", ex);
        }
        // Exceptions from auto-select are only logged, so startup falls back to the normal patient
        // prompt.
        if (!flag && !this.PromptForCurrentPatientIfNecessary(true))
        {
          this.UIObserver.ShowUIMessageBox(UITranslator.GetString(ProFitStringKeys.noah_no_clients_found_title), UITranslator.GetString(ProFitStringKeys.noah_no_clients_found_message), MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
          this._logger.Info("Noah patient was not selected. Exiting Pro Fit");
          this._noah4.Disconnect();
          return false;
        }
        this.RaisePatientChangedEvent();
        // Version-dependent features are only set while connected. Otherwise the method ends with
        // true, and no starting item is set.
        if (this.IsConnectedToNoah4)
        {
          this.SetVersion(Noah4Library.GetDirectNOAH4ClientVersion());
          string[] versionParts = this.Version?.Split('.');
          // Only a three-part version is used. For "4.16.2", major=4, minor=16 and patch=2: fast
          // data is on, auto real ear is on, and the registry check runs unless the system is Noah
          // ES. A part that fails to parse counts as 0.
          if ((versionParts != null ? versionParts.Length : 0) == 3)
          {
            int majorVersion;
            int.TryParse(versionParts[0], NumberStyles.Integer, CultureInfo.CurrentCulture, out majorVersion);
            int minorVersion;
            int.TryParse(versionParts[1], NumberStyles.Integer, CultureInfo.CurrentCulture, out minorVersion);
            int patchVersion;
            int.TryParse(versionParts[2], NumberStyles.Integer, CultureInfo.CurrentCulture, out patchVersion);
            // Fast data is enabled from minor version 7 on, and its maximum size is read from the
            // API.
            if (minorVersion >= 7)
            {
              this.SetSupportsFastData(true);
              this.SetMaxFastDataSize(this.Noah4.GetMaxFastDataSize());
            }
            // For example, 4.5.0 gives false, while 4.5.1 and 4.6.0 give true. The major version
            // is not checked here.
            this.SetSupportsAutoRealEar(minorVersion == 5 && patchVersion >= 1 || minorVersion > 5);
            // Only for 4.15 and 4.16, not Noah ES: session timestamps are converted to local time
            // when the 32-bit registry key lacks an "OAS" value or is missing.
            if (majorVersion == 4 && (minorVersion == 15 || minorVersion == 16) && !this._noah4.IsNoahES)
            {
              using (RegistryKey registryKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
              {
                using (RegistryKey registryKey2 = registryKey1?.OpenSubKey("SOFTWARE\\HIMSA\\InstallationInfo\\Noah\\v4"))
                {
                  if (registryKey2?.GetValue("OAS") == null)
                    this.SetConvertsSessionTimestampToLocal(true);
                }
              }
            }
          }
          // Without a launch action, initialization succeeds here. With one, the action is wrapped
          // in a disposable record so that a starting item can be created from it.
          if (!(this._noah4.GetLaunchInfoAction() is IAction launchInfoAction))
            return true;
          using (Noah4ActionItemRecord itemRecord = new Noah4ActionItemRecord(launchInfoAction))
            this.SetStartingItem(OfficeSystemLibrary.Instance.ItemFactory.TryCreateItem(itemRecord));
        }
      }
      catch (Exception ex)
      {
        this.SetInitialized(false);
        try
        {
          this._noah4.Disconnect();
        }
        catch (Exception ex1)
        {
        }
        throw;
      }
      return true;
    }

    /// <summary>
    /// The version is read lazily when empty. Only the minor part counts: 3 or more means
    /// supported, so "4.2.9" gives false and "4.3.0" gives true. A version that does not have three
    /// parts gives false.
    /// </summary>
    public override bool SupportsRemoteProgrammingIntegration
    {
      get
      {
        if (this.IsInitialized && string.IsNullOrEmpty(this.Version) && this.IsConnectedToNoah4)
          this.SetVersion(Noah4Library.GetDirectNOAH4ClientVersion());
        string[] versionParts = this.Version?.Split('.');
        if ((versionParts != null ? versionParts.Length : 0) == 3)
        {
          int majorVersion;
          int.TryParse(versionParts[0], NumberStyles.Integer, CultureInfo.CurrentCulture, out majorVersion);
          int minorVersion;
          int.TryParse(versionParts[1], NumberStyles.Integer, CultureInfo.CurrentCulture, out minorVersion);
          return minorVersion >= 3;
        }
        return false;
      }
    }

    public string LaunchModuleIdentifier
    {
      get => this._moduleID.ToString(CultureInfo.InvariantCulture);
    }

    public string CloudOfficeSystemName => "NOAH4";

    /// <summary>
    /// Goes through the Noah4 property, so it throws before initialization. True when at least one
    /// patient ID matches.
    /// </summary>
    public bool IsIdentifierInUse(string identifier)
    {
      return this.Noah4.GetPatientIDsByInfo(identifier).Length != 0;
    }

    /// <summary>
    /// NoIdentifier covers several cases: a null identifier, an unsupported version and no match.
    /// When the current patient already has the identifier, nothing is switched.
    /// </summary>
    public SelectPatientResult SelectPatientUsingIdentifier(string identifier)
    {
      this._logger.Info("CLOUD AUTOLAUNCH - Attempting to select patient with identifier: " + identifier);
      this._logger.Info("CLOUD AUTOLAUNCH - Noah4 Version " + this.Version);
      if (identifier == null)
      {
        this._logger.Info("CLOUD AUTOLAUNCH - Null patient identifier");
        return SelectPatientResult.NoIdentifier;
      }
      if (!this.SupportsRemoteProgrammingIntegration)
      {
        this._logger.Info("CLOUD AUTOLAUNCH - remote programming integration is not supported");
        return SelectPatientResult.NoIdentifier;
      }
      // The current patient is compared with OrdinalIgnoreCase, so "ABC" and "abc" count as the
      // same identifier.
      string remoteProgrammingIdentifier = CloudClient.GetRemoteProgrammingIdentifier();
      if (string.Equals(remoteProgrammingIdentifier, identifier, StringComparison.OrdinalIgnoreCase))
      {
        this._logger.Info(string.Format("CLOUD AUTOLAUNCH - Identifier {0} matches current patient ({1})", identifier, remoteProgrammingIdentifier ?? "null"));
        return SelectPatientResult.IdentifierAndPatientWasSelected;
      }
      this._logger.Info(string.Format("CLOUD AUTOLAUNCH - Identifier {0} does not match current patient ({1})", identifier, remoteProgrammingIdentifier ?? "null"));
      // Switching patients needs the API to allow modules to set the patient. Otherwise the wrong
      // patient stays selected and the caller is told.
      if (!this.Noah4.ModulesCanSetPatient)
      {
        this._logger.Info("CLOUD AUTOLAUNCH - Module cannot set patient; wrong patient currently selected");
        return SelectPatientResult.IdentifierButCannotSelectPatient;
      }
      int[] patientIds;
      // On Noah ES, each patient setup is decoded as ASCII, deserialized, and compared to the
      // identifier with case-sensitive equality. The other path asks the API to find patients by
      // info.
      if (this.Noah4.IsNoahES)
      {
        patientIds = this.Noah4.GetPatientSetupForCompanyModulesEx().Where<PatientSetup>(setup =>
        {
          string str = System.Text.Encoding.ASCII.GetString(setup.Setup);
          return Noah4Client.Instance.DeserializePatientInfo(str).PatientIdentifier == identifier;
        }).Select<PatientSetup, int>(setup => setup.PatientId).ToArray<int>();
      }
      else
      {
        patientIds = this.Noah4.GetPatientIDsByInfo(identifier);
      }
      if (patientIds.Length == 0)
      {
        this._logger.Info("CLOUD AUTOLAUNCH - Could not find any patient with a matching identifier: " + identifier);
        return SelectPatientResult.NoIdentifier;
      }
      if (patientIds.Length > 1)
        this._logger.Info("CLOUD AUTOLAUNCH - Found " + patientIds.Length.ToString(CultureInfo.InvariantCulture) + " patients for identifier: " + identifier);
      // -1 stays when the API picks no patient, for example when several matches exist and none is
      // chosen.
      int patientID = -1;
      this.Noah4.SetPatientByInfo(patientIds, out patientID);
      if (patientID != -1)
      {
        this._logger.Info("CLOUD AUTOLAUNCH - Successfully selected patient: " + patientID.ToString(CultureInfo.InvariantCulture));
        this.OnPatientSelected();
      }
      if (patientID != -1)
      {
        // OnPatientSelected has already fetched the client above. An empty last name after that
        // fetch is taken to mean the patient is locked.
        if (string.IsNullOrEmpty(Noah4Root.Instance.CurrentClient.LastName))
        {
          this._logger.Info("CLOUD AUTOLAUNCH - Patient Id found but patient not selected. Patient might be locked: " + patientID.ToString(CultureInfo.InvariantCulture));
          return SelectPatientResult.IdentifierButPatientIsLocked;
        }
      }
      // Several patients, none of which was chosen, are told apart from none found.
      return patientID != -1 ? SelectPatientResult.IdentifierAndPatientWasSelected : patientIds.Length > 1 ? SelectPatientResult.MultiplePatientsFound : SelectPatientResult.NoIdentifier;
    }

    /// <summary>
    /// True when Noah reports that a current patient is set. Goes through the Noah4 property, so it
    /// throws before initialization.
    /// </summary>
    public bool IsPatientSelected => this.Noah4.CurrentPatient.IsSet();

    /// <summary>
    /// The cast throws InvalidCastException if the current client does not implement the cloud
    /// interface, and gives null when there is no client.
    /// </summary>
    public ICloudOfficeSystemClient CloudClient => (ICloudOfficeSystemClient) this.CurrentClient;

    /// <summary>
    /// The checks run in order. Not installed, or offline while initializing, passes at once. A
    /// failed connection gives Fail. Offline mode collects dummy details. Online mode opens Noah's
    /// patient browser.
    /// </summary>
    internal ShowPatientBrowserReturn ShowPatientBrowser(bool isInitializing = false)
    {
      if (!this.IsNoah4Installed || this.IsInOfflineMode & isInitializing)
        return ShowPatientBrowserReturn.Pass;
      if (!this.IsConnectedToNoah4 && (!this.ConnectToNoah(false, true) || !this.IsConnectedToNoah4))
        return ShowPatientBrowserReturn.Fail;
      // Any exception from the offline prompt is treated as the user not choosing a patient.
      if (this.IsInOfflineMode)
      {
        try
        {
          this.PromptForOfflinePatientDetails(null);
        }
        catch
        {
          return ShowPatientBrowserReturn.NoPatientSelected;
        }
      }
      else
      {
        bool patientByInfoWasSuccessful = false;
        int patientID = 0;
        try
        {
          // Both calls go through the current thread's dispatcher. The browser call runs at
          // ApplicationIdle priority, and ShowThirdPartyWindowEnd runs in finally even if the
          // browser throws.
          Dispatcher.CurrentDispatcher.Invoke((System.Action) (() => this.UIObserver.ShowThirdPartyWindowBegin()), DispatcherPriority.Normal, Array.Empty<object>());
          Dispatcher.CurrentDispatcher.Invoke((System.Action) (() => patientByInfoWasSuccessful = this._noah4.SetPatientByInfo(null, out patientID)), DispatcherPriority.ApplicationIdle, Array.Empty<object>());
        }
        finally
        {
          this.UIObserver.ShowThirdPartyWindowEnd();
        }
        // Cancelling is checked before the success flag, so a -1 patient ID gives
        // NoPatientSelected whatever the call returned.
        if (patientID == -1)
          return ShowPatientBrowserReturn.NoPatientSelected;
        if (!patientByInfoWasSuccessful)
          return ShowPatientBrowserReturn.Fail;
        this.OnPatientSelected();
      }
      return ShowPatientBrowserReturn.Pass;
    }

    /// <summary>
    /// Turns on sync, makes the client singleton current and fetches it. It then raises
    /// ActionUpdated with a null notification and the patient-changed event, in that order.
    /// </summary>
    private void OnPatientSelected()
    {
      Noah4Client.Instance.SyncWithNoah4 = true;
      this.SetCurrentClient(Noah4Client.Instance);
      Noah4Client.Instance.Fetch();
      Noah4Root.Noah4NotificationEventHandler actionUpdated = this.ActionUpdated;
      if (actionUpdated != null)
        actionUpdated(this, new Noah4NotificationType?());
      this.RaisePatientChangedEvent();
    }

    /// <summary>
    /// Does nothing without a wrapper or a connection. Otherwise it disconnects and raises
    /// ConnectStatusChanged.
    /// </summary>
    public override void Shutdown()
    {
      if (this._noah4 == null || !this.IsConnectedToNoah4)
        return;
      this._logger.Info("Noah 4 Shutdown: Inspire requesting disconnection from Noah 4...");
      this.DisconnectFromNoah();
      this._logger.Info("Noah 4 Shutdown: Disconnected.");
    }

    /// <summary>
    /// Returns null when no patient is set, when reading the setups throws, or when there are none.
    /// Otherwise it returns the first setup's patient ID as an invariant-culture string.
    /// </summary>
    public string GetCurrentPatientLegacyPatientId()
    {
      if (!this.Noah4.CurrentPatient.IsSet())
        return null;
      PatientSetup[] patientSetups;
      try
      {
        patientSetups = this.Noah4.GetPatientsSetupEx();
      }
      catch (Exception ex)
      {
        return null;
      }
      return patientSetups == null || patientSetups.Length == 0 ? null : patientSetups.FirstOrDefault<PatientSetup>().PatientId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads the 32-bit registry view. A missing value means not installed, and any nonzero integer
    /// means installed.
    /// </summary>
    public static bool CheckRegistryIfNoah4Installed()
    {
      object registryValue = OfficeSystemRoot.Get32BitRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\HIMSA\\Installationinfo\\Noah\\v4", "Installed");
      return registryValue != null && (int) registryValue != 0;
    }

    /// <summary>
    /// The flag is cleared even without a wrapper. The event is raised only when there was one to
    /// disconnect.
    /// </summary>
    private void DisconnectFromNoah()
    {
      if (this._noah4 != null)
      {
        this._noah4.Disconnect();
        EventHandler connectStatusChanged = this.ConnectStatusChanged;
        if (connectStatusChanged != null)
          connectStatusChanged(this, EventArgs.Empty);
      }
      this.IsConnectedToNoah4 = false;
    }

    /// <summary>
    /// Already connected with a loaded client counts as success. Otherwise the patient browser
    /// decides the result.
    /// </summary>
    public override bool ConnectToOfficeSystem()
    {
      if (this.IsConnectedToNoah4 && this.HasCurrentClient)
        return true;
      return this.ShowPatientBrowser() == ShowPatientBrowserReturn.Pass;
    }

    /// <summary>
    /// Connecting twice is harmless, because a connected root returns true at once. On success it
    /// can show a preferences warning. On failure the message depends on the exception type and the
    /// connect result.
    /// </summary>
    private bool ConnectToNoah(
      bool showErrorPromptOnCancel,
      bool showPreferencesWarningOnConnect)
    {
      try
      {
        if (this.IsConnectedToNoah4)
          return true;
        this.UIObserver.SetCursor(CursorType.Wait);
        this._noah4.Connect(this._moduleID);
        // The event is raised before the flags are set, so handlers see IsConnectedToNoah4 still
        // false.
        EventHandler connectStatusChanged = this.ConnectStatusChanged;
        if (connectStatusChanged != null)
          connectStatusChanged(this, EventArgs.Empty);
        this.IsConnectedToNoah4 = true;
        this.ConnectionOccured = true;
        if (showPreferencesWarningOnConnect)
          this.UIObserver.ShowUIMessageBox(UITranslator.GetString(ProFitStringKeys.mbChangePreferencesAfterConnecting), UITranslator.GetString(ProFitStringKeys.catPreferences), MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
        return true;
      }
      catch (NoahModuleConnectException ex)
      {
        this._logger.Error(string.Format(CultureInfo.InvariantCulture, "Error connecting to Noah4, exception={0}, result={1}", ex, ex.Result));
        this._logger.Error(string.Format(CultureInfo.InvariantCulture, "_moduleID={0}", this._moduleID));
        this.IsConnectedToNoah4 = false;
        ConnectRes connectResult = ex.Result;
        // A missing module gets a message that names the manufacturer when _moduleID is a defined
        // ModuleIDEnum value, and a generic one otherwise. Results equal to the enum's default
        // value show no message.
        if (connectResult == ConnectRes.ERRMODULENOTFOUND)
        {
          string messageBoxMessage1 = string.Empty;
          if (Enum.IsDefined(typeof (ModuleIDEnum), this._moduleID))
            messageBoxMessage1 = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.mbNoahMustBeConfiguredInModuleSetup), ManufacturerInfos.Instance.GetByModuleID(this._moduleID).ManufacturerName);
          else
            messageBoxMessage1 = UITranslator.GetString(ProFitStringKeys.mbProfitConnectedInUnsupormortedWay);
          this.UIObserver.ShowUIMessageBox(messageBoxMessage1, UITranslator.GetString(ProFitStringKeys.catModuleSetup), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
        }
        else if (connectResult != default (ConnectRes) && !this.IgnoreApplicationAlreadyConnectedError)
        {
          string messageBoxMessage2 = UITranslator.GetString(ProFitStringKeys.noah_api_failed_to_connect_error);
          string messageBoxTitle = UITranslator.GetString(ProFitStringKeys.catFitting);
          this.UIObserver.ShowUIMessageBox(messageBoxMessage2, messageBoxTitle, MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
        }
        return false;
      }
      catch (Exception ex)
      {
        this._logger.Error(string.Format(CultureInfo.InvariantCulture, "Error connecting to Noah4, exception={0}", ex));
        this.IsConnectedToNoah4 = false;
        if (!showErrorPromptOnCancel)
          return true;
        this.UIObserver.ShowUIMessageBox(UITranslator.GetString(ProFitStringKeys.noah_cannot_view_noah_cant_connect_message), UITranslator.GetString(ProFitStringKeys.noah_cannot_view_noah_cant_connect_title), MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
        return false;
      }
      finally
      {
        this.UIObserver.RestoreCursor(CursorType.Wait);
      }
    }

    /// <summary>
    /// Creates a wrapper on demand so registration works before Initialize. It is a null wrapper
    /// unless IsNoah4Installed is already true.
    /// </summary>
    public bool RegisterWithNoah(IManufacturerInfo info, bool requireArtwork)
    {
      if (this._noah4 == null)
        this.GetNewModuleAPIWrapper();
      return this._noah4.RegisterWithNoah(info, requireArtwork);
    }

    /// <summary>
    /// Like RegisterWithNoah, this builds a wrapper first if none exists yet.
    /// </summary>
    public void Unregister(IManufacturerInfo info)
    {
      if (this._noah4 == null)
        this.GetNewModuleAPIWrapper();
      this._noah4.Unregister(info);
    }

    /// <summary>
    /// Runs on the UI thread through the callback set in GetNewModuleAPIWrapper. Warning, Error,
    /// HearingDeviceChanged, ClientChanged, ClientSecuredDataChanged, CloseCounsellingStatusView
    /// and Unknown have no case and are ignored.
    /// </summary>
    internal void OnEventPublisher_Notify(Noah4NotificationType notification)
    {
      switch (notification)
      {
        case Noah4NotificationType.Notify:
        case Noah4NotificationType.Debug:
        case Noah4NotificationType.Message:
        case Noah4NotificationType.CurrentPatientChanged:
        case Noah4NotificationType.ClientUpdate:
          Noah4Root.Noah4NotificationEventHandler actionUpdated = this.ActionUpdated;
          if (actionUpdated == null)
            break;
          actionUpdated(this, new Noah4NotificationType?(notification));
          break;
        // ModuleDisconnect reconnects only if PatientHasChanged is already set. MustDisconnect
        // shows a warning and then asks the UI to shut down.
        case Noah4NotificationType.ModuleDisconnect:
          this.HandleModuleDisconnect();
          break;
        case Noah4NotificationType.MustDisconnect:
          this._logger.Error(string.Format(CultureInfo.InvariantCulture, "Noah4 MustDisconnect event"));
          string messageBoxMessage = UITranslator.GetString(ProFitStringKeys.noah_api_error_blocked_message);
          string messageBoxTitle = UITranslator.GetString(ProFitStringKeys.catFitting);
          this.UIObserver.ShowUIMessageBox(messageBoxMessage, messageBoxTitle, MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
          this.UIObserver.InvokeShutdown();
          break;
        // If the user keeps the fitting session, the notification is ignored completely. Otherwise
        // the client is re-fetched, and the patient-changed event is raised only if a client was
        // present before. PatientHasChanged is then set so the disconnect handling below
        // reconnects.
        case Noah4NotificationType.CurrentPatientCleared:
          if (!this.UIObserver.AttemptExitSession())
            break;
          Noah4Root.Noah4NotificationEventHandler actionUpdated1 = this.ActionUpdated;
          if (actionUpdated1 != null)
            actionUpdated1(this, new Noah4NotificationType?(notification));
          int hadCurrentClient = this.HasCurrentClient ? 1 : 0;
          Noah4Client.Instance.SyncWithNoah4 = true;
          this.SetCurrentClient(Noah4Client.Instance);
          Noah4Client.Instance.Fetch();
          if (hadCurrentClient != 0)
            this.RaisePatientChangedEvent();
          this.PatientHasChanged = true;
          this.HandleModuleDisconnect();
          break;
        case Noah4NotificationType.CurrentActionChanged:
          // Sleeps 250 ms on the calling thread before listeners are told and the client is
          // re-fetched with Fetch(false). It then raises patient-updated, not patient-changed.
          Thread.Sleep(250);
          Noah4Root.Noah4NotificationEventHandler actionUpdated2 = this.ActionUpdated;
          if (actionUpdated2 != null)
            actionUpdated2(this, new Noah4NotificationType?(notification));
          Noah4Client.Instance.SyncWithNoah4 = true;
          Noah4Client.Instance.Fetch(false);
          this.SetCurrentClient(Noah4Client.Instance);
          this.RaisePatientUpdatedEvent();
          break;
        case Noah4NotificationType.ClientAssociatedDataChanged:
        case Noah4NotificationType.ClientDetailsChanged:
          Noah4Root.Noah4NotificationEventHandler actionUpdated3 = this.ActionUpdated;
          if (actionUpdated3 == null)
            break;
          actionUpdated3(this, new Noah4NotificationType?(notification));
          break;
      }
    }

    /// <summary>
    /// Nothing happens when Noah is not installed. After disconnecting, it reconnects with a fresh
    /// wrapper only when the patient has changed. The reconnect shows no prompts, and a failure
    /// leaves the root disconnected.
    /// </summary>
    private void HandleModuleDisconnect()
    {
      if (!this.IsNoah4Installed)
        return;
      this.DisconnectFromNoah();
      if (!this.PatientHasChanged)
        return;
      this.GetNewModuleAPIWrapper();
      if (!this.ConnectToNoah(false, false))
        return;
      // Records whether a client was present before the fetch, so the patient-changed event is
      // only raised when one existed. It then returns to the welcome view.
      int hadCurrentClient = this.HasCurrentClient ? 1 : 0;
      Noah4Client.Instance.SyncWithNoah4 = true;
      Noah4Client.Instance.Fetch();
      this.SetCurrentClient(Noah4Client.Instance);
      Noah4Root.Noah4NotificationEventHandler actionUpdated = this.ActionUpdated;
      if (actionUpdated != null)
        actionUpdated(this, new Noah4NotificationType?());
      if (hadCurrentClient != 0)
        this.RaisePatientChangedEvent();
      this.UIObserver.NavigateToWelcome();
    }

    /// <summary>
    /// Used during Initialize. The client follows Noah only when connected, and any fetch exception
    /// is logged at debug level while the current client becomes null.
    /// </summary>
    private void SetCurrentClient()
    {
      IOfficeSystemClient currentClient;
      try
      {
        bool connectedToNoah4 = this.IsConnectedToNoah4;
        Noah4Client.Instance.SyncWithNoah4 = connectedToNoah4;
        Noah4Client.Instance.Fetch();
        currentClient = Noah4Client.Instance;
      }
      catch (Exception ex)
      {
        this._logger.SwallowedExceptionDebug(1, "");
        currentClient = null;
      }
      this.SetCurrentClient(currentClient);
    }

    /// <summary>
    /// The clientless provider applies exactly when Noah is not installed.
    /// </summary>
    private bool SupportsClientlessAudiogramProvider => !this.IsNoah4Installed;

    /// <summary>
    /// Returns null while Noah is installed. Otherwise it creates a null provider once and keeps
    /// returning it.
    /// </summary>
    public override IOfficeSystemClientlessAudiogramProvider ClientlessAudiogramProvider
    {
      get
      {
        if (!this.SupportsClientlessAudiogramProvider)
          return null;
        if (this._clientlessAudiogramProvider == null)
          this._clientlessAudiogramProvider = new NullOfficeSystemClientlessAudiogramProvider();
        return this._clientlessAudiogramProvider;
      }
    }

    /// <summary>
    /// An existing wrapper is disconnected, ConnectStatusChanged is raised, and the wrapper is
    /// disposed before it is replaced. The installed flag decides between the live API and the null
    /// wrapper.
    /// </summary>
    private void GetNewModuleAPIWrapper()
    {
      if (this._noah4 != null)
      {
        this._noah4.Disconnect();
        EventHandler connectStatusChanged = this.ConnectStatusChanged;
        if (connectStatusChanged != null)
          connectStatusChanged(this, EventArgs.Empty);
        this._noah4.Dispose();
      }
      if (this.IsNoah4Installed)
      {
        CallbackHandler cbh = new CallbackHandler();
        string execPath = Noah4Root.Instance.UIObserver?.ExecutablePath();
        // The API's notification callback hands each event to the UI observer's UI-thread
        // executor. There it is converted by GetNoah4NotificationType and routed to
        // OnEventPublisher_Notify on the singleton.
        this._noah4 = new Noah4ZendavexApi(cbh, execPath, e =>
        {
          Noah4Root.EventHandlerNotifyDelegate method = new Noah4Root.EventHandlerNotifyDelegate(args => Noah4Root.Instance.OnEventPublisher_Notify(Noah4Root.GetNoah4NotificationType((NotificationType) args)));
          Noah4Root.Instance.UIObserver.ExecuteOnUIThread(method, e);
        });
      }
      else
        this._noah4 = new NullModuleAPIWrapper();
    }

    /// <summary>
    /// Maps raw API notifications to the app's enum, with several raw values sharing one target.
    /// Any value without a case maps to Unknown.
    /// </summary>
    internal static Noah4NotificationType GetNoah4NotificationType(
      NotificationType notification)
    {
      switch (notification)
      {
        case NotificationType.Notify:
          return Noah4NotificationType.Notify;
        case NotificationType.Warning:
          return Noah4NotificationType.Warning;
        case NotificationType.Error:
          return Noah4NotificationType.Error;
        case NotificationType.Debug:
          return Noah4NotificationType.Debug;
        case NotificationType.Message:
          return Noah4NotificationType.Message;
        case NotificationType.CurrentPatientChanged:
          return Noah4NotificationType.CurrentPatientChanged;
        case NotificationType.ClientAssociatedDataChanged:
          return Noah4NotificationType.ClientAssociatedDataChanged;
        case NotificationType.ModuleDisconnect:
          return Noah4NotificationType.ModuleDisconnect;
        case NotificationType.MustDisconnect:
          return Noah4NotificationType.MustDisconnect;
        // The module API's names: a patient switched in Noah, an action edited, a new session.
        case NotificationType.PatientSwitched:
        case NotificationType.CurrentPatientCleared:
          return Noah4NotificationType.CurrentPatientCleared;
        case NotificationType.ActionEdited:
        case NotificationType.CurrentActionChanged:
          return Noah4NotificationType.CurrentActionChanged;
        case NotificationType.HearingDeviceChanged:
          return Noah4NotificationType.HearingDeviceChanged;
        case NotificationType.ClientChanged:
          return Noah4NotificationType.ClientChanged;
        case NotificationType.ClientUpdate:
          return Noah4NotificationType.ClientUpdate;
        case NotificationType.ClientDetailsChanged:
          return Noah4NotificationType.ClientDetailsChanged;
        case NotificationType.ClientSecuredDataChanged:
          return Noah4NotificationType.ClientSecuredDataChanged;
        case NotificationType.NewSession:
        case NotificationType.ClientSessionListChanged:
          return Noah4NotificationType.ClientSessionListChanged;
        case NotificationType.CloseCounsellingStatusView:
          return Noah4NotificationType.CloseCounsellingStatusView;
        default:
          return Noah4NotificationType.Unknown;
      }
    }

    /// <summary>
    /// The argument is null when the event is raised after a fresh patient fetch rather than for a
    /// specific Noah notification.
    /// </summary>
    internal delegate void Noah4NotificationEventHandler(
      object sender,
      Noah4NotificationType? e);
  }
}
