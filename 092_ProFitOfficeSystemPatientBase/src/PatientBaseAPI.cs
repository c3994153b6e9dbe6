/*
 * Wraps a patient database data provider in an API bound to one session. A login through the UI
 * observer sets the session token and user, and each later data call passes that token to the
 * provider. Patient search, recent-patient lists, patient records, client linking and action saves
 * go straight to the provider, and session timeouts and one specific database error number become
 * observer messages. For the current patient it keeps two caches under one lock: sessions grouped
 * by action-group date, and actions with blob data keyed by id with a last-access time. Changing
 * patient, saving an action or launching a module with one invalidates them, and a one-shot timer
 * trims the blob cache after access stops.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.Main;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase
{
   public class PatientBaseAPI : IPatientBaseAPI, IDisposable, ILogin
   {
      #region Private Fields

      /// <summary>
      /// Built once in the constructor from the module id and initial action token; GetLaunchInfo
      /// hands back this same instance.
      /// </summary>
      private IPatientBaseLaunchInfo _launchInfo = null;
      /// <summary>
      /// Set to true only by a successful Connect, which returns early while it is true; Disconnect
      /// resets it in its finally block even when logout throws.
      /// </summary>
      private bool _isLoggedIn = false;
      /// <summary>
      /// Receives login, module launch, patient browser and every error message call; it is never
      /// null-checked, so each of those paths needs a non-null observer.
      /// </summary>
      private IPatientBaseObserver _uiObserver;
      /// <summary>
      /// Backing field for PatientBaseDataProvider, filled lazily by its getter unless the setter
      /// supplied one first.
      /// </summary>
      private IPatientBaseDataProvider _patientBaseDataProvider;

      /// <summary>
      /// Session stubs of the current patient; null means GetCurrentPatientSessions rebuilds the
      /// list from the provider on its next call.
      /// </summary>
      private List<IPatientBaseSession> _currentPatientSessions;
      /// <summary>
      /// Actions with blob data for the current patient, keyed by action id; PruneCacheInternal
      /// keeps at most ten entries accessed within the last five minutes.
      /// </summary>
      private IDictionary<Guid, (IActionData Action, DateTime LastAccess)> _currentPatientActionsWithBlobs;
      /// <summary>
      /// Created on the first PruneCache call and re-armed by each later one, so trimming runs once
      /// 500 ms after the last access instead of on every access.
      /// </summary>
      private System.Threading.Timer _currentPatientActionsWithBlobsPruneTimer;
      /// <summary>
      /// Capacity and page size used when GetRecentPatientDataForRange is asked for count -1.
      /// </summary>
      private const int FIND_ALL_PATIENTS = 2000;




      /// <summary>
      /// Guards both caches and the timer; C# locks are reentrant, so ClearCache and
      /// GetActionWithBlobData_Internal can call PruneCache while already holding it.
      /// </summary>
      private readonly object _lockCurrentPatientCache = new object();



      #endregion

      #region Constructors

      /// <summary>Constructs a basic instance of the PatientBaseAPI but requires a login call to verify Data Provider Connection
      /// and actually obtain a session/user.!!</summary>
      /// <param name="moduleId"></param>
      /// <param name="uiObserver"></param>
      public PatientBaseAPI(int moduleId, IPatientBaseActionToken initialActionToken, string inspireRunPath,
         IPatientBaseObserver uiObserver)
      {
         _launchInfo = new PatientBaseLaunchInfo(moduleId, initialActionToken);
         _uiObserver = uiObserver;
      }

      /// <summary>Constructs a fully recognized instance of PatientBaseAPI without connecting to the data provider and calling login.</summary>
      /// <remarks>DO NOT USE THIS CONSTRUCTOR outside the context of the API, i.e. to launch Inspire ReFit from a patient record. 
      /// Patient-related modules are always given a PatientBaseAPI instance through their launch method signature and will receive a
      /// properly configured accessor.</remarks>
      /// <param name="moduleId"></param>
      /// <param name="sessionToken"></param>
      /// <param name="userId"></param>
      /// <param name="uiObserver"></param>
      public PatientBaseAPI(int moduleId, Guid sessionToken, IPatientBaseActionToken initialActionToken, string userId,
         string inspireRunPath, IPatientBaseObserver uiObserver) : 
         this(moduleId, initialActionToken, inspireRunPath, uiObserver)
      {
         // Sets token and user directly without going through Connect, so _isLoggedIn stays false:
         // a later Connect still prompts a login and Disconnect skips the provider logout.
         SessionToken = sessionToken;
         SetCurrentUser(userId);
      }

      public IPatientBaseDataProvider PatientBaseDataProvider
      {
         get
         {
            // Falls back to a new SQL provider on first access; once created or assigned, the same
            // instance serves every later call.
            if (_patientBaseDataProvider == null)
               _patientBaseDataProvider = new SqlPatientBaseDataProvider();

            return _patientBaseDataProvider;
         }
         set => _patientBaseDataProvider = value;
      }

      /// <summary>
      /// CAUTION!!  This method should ONLY be used to manage the API's lifecycle outside of the PatientBaseSystem constructor.
      /// The constructor is the gateway for authorizing requests with an instance of the data provider.
      /// Using this method without then calling login will cause the API to be uninitialized and any method call to fail.
      /// This method exists to better "hydrate" an API instance in situations such as an external module, i.e. Inspire Refit
      /// where passing off the PatientBaseAPI instance to a deeper system is much more complicated than simple dependency injection.
      /// </summary>
      /// <param name="userId"></param>
      public void SetCurrentUser(string userId)
      {
         // Builds the user from the id alone; the session token and the logged-in flag are left
         // unchanged.
         CurrentUser = new PatientBaseUser(userId);
      }
      private IPatientBasePatient CreatePatient(Guid patientId)
      {
         // Returns null when the provider has no details for the id, otherwise wraps them in a
         // patient bound to this API.
         var patient = PatientBaseDataProvider.GetPatientDetails(SessionToken, patientId);
         if (patient != null)
            return PatientBasePatient.CreatePatient(this, patient);
         return null;
      }
      #endregion

      #region Version Numbers

      public IPatientBaseAPIVersion ClientVersion
      {
         get
         {
            // Returns a new version object on each access with the fixed parts 0.0.1.
            return new PatientBaseVersion
            {
               FileMajorPart = 0,
               FileMinorPart = 0,
               FileBuildPart = 1
            };
         }
      }

      #endregion

      #region Public Properties

      public IPatientBasePatient CurrentPatient { get; private set; }

      public Guid SessionToken { get; private set; }

      public IPatientBaseUser CurrentUser { get; private set; }

      #endregion

      #region Public Methods

      public IPatientBaseLaunchInfo GetLaunchInfo()
      {
         return this._launchInfo;
      }

      public IPatientBaseAction CreateAction(ItemRecordType type)
      {
         // Reads CurrentPatient.ID, so SetCurrentPatient must have set a non-null patient first;
         // the record type's numeric value, cast to short, becomes the data type code.
         return PatientBaseAction.CreateAction(this, CurrentPatient.ID, new PatientBaseDataType
         {
            Code = (short) type
         });
      }

      public IPatientBaseDataType CreateDataType()
      {
         return PatientBaseDataType.CreateEmptyDataType();
      }

      public IPatientBaseDataType CreateDataType(short code, int format, int formatExt)
      {
         return PatientBaseDataType.CreateDataType(code, format, formatExt);
      }

      public void SetCurrentPatient(IPatientBasePatient patient)
      {
         // Compares ids with null propagation: null to null keeps the caches, while switching to
         // another id, or to or from null, clears both. The same id keeps the caches even when a
         // new patient object is assigned.
         if (CurrentPatient?.ID != patient?.ID)
            ClearCache();

         CurrentPatient = patient;
      }

      public IList<IPatientBaseModule> Modules
      {
         get
         {
            // Builds a new single-entry list on each access, with an empty path.
            return new List<IPatientBaseModule>
            {
               new PatientBaseModule
               {
                  Name = "zenrovioaud",
                  ModuleId = 0x95555,
                  Path = string.Empty
               }
            };
         }
      }

      public void Connect(int moduleId, StartupOperation pbStartupOperation)
      {
         if (_isLoggedIn)
            return;

         // The observer performs the actual login; a null result is treated like a rejected login.
         var userInfo = _uiObserver.Login(this, pbStartupOperation);
         if (userInfo != null && userInfo.LoginResult)
         {
            SessionToken = userInfo.SessionToken;
            // User details are loaded with the freshly issued token, so the token is assigned
            // first.
            CurrentUser = new PatientBaseUserManager().GetUserData(SessionToken, userInfo.UserId);
            _isLoggedIn = true;
         }
         else
         {
            // On failure the user and token are reset to empty-guid values before the exception,
            // so callers that catch it see no leftover session.
            CurrentUser = new PatientBaseUser(Guid.Empty.ToString());
            SessionToken = Guid.Empty;
            _isLoggedIn = false;
            throw new Exception("Not connected to the database.");
         }
      }

      public void Disconnect()
      {
         try
         {
            if (_isLoggedIn)
            {
               // Logout is only attempted while logged in; any exception from it is swallowed so
               // Disconnect never throws.
               PatientBaseDataProvider.Logout(SessionToken);
            }
         }
         catch
         {
            // ignored
         }
         finally
         {
            _isLoggedIn = false;
         }
      }

      public void LaunchWithAction(IPatientBaseModule module, IPatientBaseAction action, out Action callback)
      {
         // The observer assigns the out callback. The following ClearCache drops the cached blob
         // entry and session data for that action's date, so the next read goes back to the
         // provider; a null action clears both caches entirely.
         _uiObserver.LaunchModule(this, module, action, out callback);
         ClearCache(action);
      }

      public bool SetPatientByInfo(int[] patientInfo, out IPatientBasePatient patient)
      {
         // Shows the patient browser and reports whether a patient was picked; CurrentPatient is
         // not changed here.
         patient = _uiObserver.ShowPatientBrowser(this);

         return patient != null;
      }

      public byte[] GetSetupData(IPatientBaseModule module)
      {
         // The preference key is the module id as "0x" plus eight uppercase hex digits, e.g. 255
         // becomes "0x000000FF", the same key SetSetupData writes. The stored bytes are returned
         // as decoded from Base64 without unzipping, so data written by SetSetupData comes back as
         // the zip archive.
         var preferences = PatientBaseDataProvider.GetUserPreferences(
            SessionToken,
            string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", module.ModuleId));
         return preferences == null ? null : Convert.FromBase64String(preferences.BlobData);
      }

      /// <summary>
      /// Database saves are compressed into a zip file named "UserPreferences.zip"
      /// encapsulating a single xml file with the setup preferences.
      /// </summary>
      /// <param name="module"></param>
      /// <param name="preferencesDocument"></param>
      public void SetSetupData(IPatientBaseModule module, XmlDocument preferencesDocument)
      {
         using (MemoryStream preferencesMemoryStream = new MemoryStream())
         {
            using (XmlTextWriter preferencesXmlTextWriter = new XmlTextWriter(preferencesMemoryStream, Encoding.UTF8))
            {
               preferencesDocument.WriteTo(preferencesXmlTextWriter);
               // Flushing pushes all buffered XML into the memory stream before it is compressed;
               // without it the archive could hold truncated XML.
               preferencesXmlTextWriter.Flush();

               using (MemoryStream compressedPreferenceStream = 
                  preferencesMemoryStream.CompressToSingleEntryZipArchive("UserPreferences.zip"))
               {
                  byte[] compressedDataContent = compressedPreferenceStream.ToArray();

                  // Nothing is saved when compression produced no bytes, leaving any earlier
                  // preferences in place.
                  if (compressedDataContent.Length > 0)
                  {
                     string dataContentString = Convert.ToBase64String(compressedDataContent);

                     PatientBaseDataProvider.SaveUserPreferences(
                        SessionToken,
                        string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", module.ModuleId),
                        dataContentString);
                  }
               }
            }
         }

         // After saving, the General section's TargetAudience and Locale "value" attributes are
         // read; a missing element leaves its value empty.
         var targetAudience = string.Empty;
         var locale = string.Empty;

         var targetAudienceValue = preferencesDocument.SelectSingleNode("/PFSNETUserPreferences/General/TargetAudience");
         if (targetAudienceValue != null && targetAudienceValue.Attributes != null)
         {
            targetAudience = targetAudienceValue.Attributes["value"].Value;
         }

         var localeValue = preferencesDocument.SelectSingleNode("/PFSNETUserPreferences/General/Locale");
         if (localeValue != null && localeValue.Attributes != null)
         {
            locale = localeValue.Attributes["value"].Value;
         }

         // The database is only updated when both values are present; one alone is ignored.
         if (!string.IsNullOrEmpty(targetAudience) && !string.IsNullOrEmpty(locale))
         {
            UpdateTargetAudienceLocaleInDatabase(targetAudience, locale);
         }
      }

      public ILoginData Login(string username, string password)
      {
         // Passes the credentials straight to the provider; this does not set the session token or
         // the logged-in flag, which only Connect does.
         return PatientBaseDataProvider.Login(username, password);
      }

      public IList<IPatientBasePatient> GetSearchPatientDataForRange(string searchText, int start, int count, out int totalRows)
      {
         // The list capacity is count, so a negative count makes the List constructor throw before
         // the try block is reached.
         var patientList = new List<IPatientBasePatient>(count);

         try
         {
            ISearchResult searchResult = null;
            // Text that parses as a date in the current culture goes to the date search overload,
            // e.g. "03/04/2021" under en-US becomes March 4; all other text goes to the text
            // search.
            if (DateTime.TryParse(searchText, CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.None, out var searchDate))
            {
               // This is a date, treat it as such.
               searchResult = PatientBaseDataProvider.SearchPatientList(SessionToken, start, count, searchDate);
            }
            else
            {
               // This is not a date, use normal processing.
               searchResult = PatientBaseDataProvider.SearchPatientList(SessionToken, start, count, searchText);
            }
            if (searchResult?.Clients != null)
            {
               // totalRows comes from the provider's ResultCount rather than from counting
               // Clients, so paging callers get the count the provider reports.
               totalRows = searchResult.ResultCount;
               patientList.AddRange(searchResult.Clients.Select(patient =>
                  PatientBasePatient.CreatePatient(this, patient)));
            }
            else
            {
               totalRows = 0;
            }
         }
         catch (PatientBaseSessionTimeoutException)
         {
            // A timeout shows the observer message and yields an empty list with a total of zero,
            // without throwing.
            _uiObserver.ShowSessionTimeOutMessage();
            totalRows = 0;
         }
         catch (PatientBaseDataException pbe)
         {
            // Only error number 65007 produces a message; every other data error silently yields
            // an empty list and zero total.
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
            totalRows = 0;
         }

         return patientList;
      }

      public IList<IPatientBasePatient> GetRecentPatientDataForRange(int start, int count, out int totalRecentPatientCount)
      {
         // -1 requests everything, mapped to FIND_ALL_PATIENTS (2000); other negative values still
         // reach the List constructor.
         if (count == -1)
            count = FIND_ALL_PATIENTS;

         var patientList = new List<IPatientBasePatient>(count);

         try
         {
            var searchResult = PatientBaseDataProvider.GetRecentPatients(SessionToken, start, count);

            if (searchResult?.Clients != null)
            {
               totalRecentPatientCount = searchResult.ResultCount;
               patientList.AddRange(searchResult.Clients.Select(patient =>
                  PatientBasePatient.CreatePatient(this, patient)));
            }
            else
            {
               totalRecentPatientCount = 0;
            }
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
            totalRecentPatientCount = 0;
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
            totalRecentPatientCount = 0;
         }

         return patientList;
      }

      public IPatientBasePatientDataContainer GetPatientData(IPatientBasePatient patient)
      {
         try
         {
            // Only PatientBaseDataException is turned into a null result; other exception types
            // propagate to the caller.
            return new PatientBasePatientDataContainer(PatientBaseDataProvider.GetPatientDetails(SessionToken,
                                                                                                 patient.ID));
         }
         catch (PatientBaseDataException)
         {
         }

         return null;
      }

      public Guid AddNewPatient(IPatientBasePatientDataContainer patientData)
      {
         try
         {
            // Returns Guid.Empty when the provider raises a data error, so callers must check for
            // it.
            return PatientBaseDataProvider.AddPatient(SessionToken, patientData);
         }
         catch (PatientBaseDataException)
         {
         }

         return Guid.Empty;
      }

      public void UpdatePatient(IPatientBasePatient patient, IPatientBasePatientDataContainer patientData)
      {
         try
         {
            // Unlike the activate and select methods, data errors here reach the caller and no
            // observer message is shown.
            PatientBaseDataProvider.UpdatePatient(SessionToken, patient.ID, patientData);
         }
         catch (PatientBaseDataException)
         {
            throw;
         }
      }

      public void ActivatePatient(IPatientBasePatient patient)
      {
         try
         {
            // Errors are reported through the observer and not thrown, so the caller cannot tell
            // whether activation happened.
            PatientBaseDataProvider.ActivatePatient(SessionToken, patient.ID);
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }
      }

      public void DeactivatePatient(IPatientBasePatient patient)
      {
         try
         {
            PatientBaseDataProvider.DeactivatePatient(SessionToken, patient.ID);
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }
      }

      public void SelectPatient(IPatientBasePatient patient)
      {
         try
         {
            PatientBaseDataProvider.SelectPatient(SessionToken, patient.ID);
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }
      }

      public IList<IPatientBaseSession> GetSessions(Guid patientId)
      {
         try
         {
            // Only the current patient's sessions are cached; for any other patient the list is
            // rebuilt from the provider on every call.
            if (CurrentPatient != null && patientId == CurrentPatient.ID)
               return GetCurrentPatientSessions();
            else
            {
               var sessions = new List<IPatientBaseSession>();
               List<IActionData> actions = PatientBaseDataProvider.GetActionListByActionGroup(SessionToken, patientId, null, null, false);

               if (actions != null)
               {
                  // Sorting is stable, so actions end up ordered by date and, within one date, by
                  // last modification. Each date becomes one session: three actions where two
                  // share a date yield two sessions, the earlier date first.
                  var uniqueSessionDates = actions
                      .OrderBy(action => action.ActionGroup.Date)
                      .ThenBy(action => action.LastModifiedDate)
                      .OrderBy(action => action.ActionGroup.Date)
                      .GroupBy(g => g.ActionGroup.Date)
                      .Select(g => new { Actions = g, ActionGroup = g.Key });

                  sessions.AddRange(uniqueSessionDates
                      .Select(g => PatientBaseSession.CreateSessionStub(this, _patientBaseDataProvider, _uiObserver, g.ActionGroup, patientId, g.Actions)));
               }
               return sessions;
            }
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }

         // Timeouts and data errors end here with an empty list, never null.
         return new List<IPatientBaseSession>();
      }

      private IList<IPatientBaseSession> GetCurrentPatientSessions()
      {
         lock (_lockCurrentPatientCache)
         {
            // Built once per current patient and reused until ClearCache sets it back to null; 20
            // is only the initial capacity.
            if (_currentPatientSessions == null)
            {
               _currentPatientSessions = new List<IPatientBaseSession>(20);
               // Uses CurrentPatient.ID; GetSessions only reaches this after checking
               // CurrentPatient is not null.
               List<IActionData> actions = PatientBaseDataProvider.GetActionListByActionGroup(SessionToken, CurrentPatient.ID, null, null, false);

               if (actions != null)
               {
                  var uniqueSessionDates = actions
                      .OrderBy(action => action.ActionGroup.Date)
                      .ThenBy(action => action.LastModifiedDate)
                      .OrderBy(action => action.ActionGroup.Date)
                      .GroupBy(g => g.ActionGroup.Date)
                      .Select(g => new { Actions = g, ActionGroup = g.Key });

                  foreach (var session in uniqueSessionDates)
                  {
                     _currentPatientSessions.Add(PatientBaseSession.CreateSessionStub(this, _patientBaseDataProvider, _uiObserver, session.ActionGroup, CurrentPatient.ID, session.Actions));
                  }
               }
            }

            // Returns the cached list itself, so every caller shares the same instance.
            return _currentPatientSessions;
         }
      }

      public IPatientBaseAction GetActionWithBlobData(IPatientBaseAction actionHeader)
      {
         try
         {
            // Errors from the cached lookup are mapped to observer messages, and the caller then
            // receives null.
            return GetActionWithBlobData_Internal(actionHeader);


         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }

         return null;
      }

      private IPatientBaseAction GetActionWithBlobData_Internal(IPatientBaseAction actionHeader)
      {
         lock (_lockCurrentPatientCache)
         {
            // Re-arms the prune timer first, so trimming always falls 500 ms after the latest
            // access.
            PruneCache();



            // A cache hit needs both the current patient and a stored id; refreshing LastAccess
            // keeps the entry inside the five-minute window used by pruning.
            if (actionHeader.PatientId == CurrentPatient?.ID && (_currentPatientActionsWithBlobs?.TryGetValue(
                     actionHeader.Id,
                     out var cachedAction) ?? false))
            {
               _currentPatientActionsWithBlobs[cachedAction.Action.Id] = (cachedAction.Action, DateTime.Now);
               return PatientBaseAction.CreateAction(this, actionHeader.PatientId, cachedAction.Action, true);
            }

            // Loads the whole action group of the requested action, passing the same group as both
            // bounds and true unlike the session lists, so sibling actions of that group are
            // fetched too.
            List<IActionData> actions = PatientBaseDataProvider.GetActionListByActionGroup(SessionToken, actionHeader.PatientId, actionHeader.ActionGroup, actionHeader.ActionGroup, true);

            if (actionHeader.PatientId == CurrentPatient?.ID && actions != null)
            {
               // Recreated here when ClearCache has set it to null; every fetched action of the
               // current patient is stored, so later requests for its siblings hit the cache.
               _currentPatientActionsWithBlobs = _currentPatientActionsWithBlobs ?? new Dictionary<Guid, (IActionData, DateTime)>();

               foreach (var action in actions)
               {
                  _currentPatientActionsWithBlobs[action.Id] = (action, DateTime.Now);
               }
            }

            // Actions of patients other than the current one are returned without caching; null
            // comes back when the id is not in the fetched group.
            var specificAction = actions?.FirstOrDefault(a => a.Id == actionHeader.Id);
            if (specificAction != null)
            {
               return PatientBaseAction.CreateAction(this, actionHeader.PatientId, specificAction, true);
            }
         }

         return null;
      }

      public Guid SaveAction(IPatientBaseAction patientBaseAction)
      {
         try
         {
            Guid savedActionId = PatientBaseDataProvider.WriteAction(SessionToken, ActionData.Create(patientBaseAction));

            // Runs only after a successful write; on a timeout or data error Guid.Empty is
            // returned and the caches are left as they were.
            ClearCache(patientBaseAction);

            return savedActionId;
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }

         return Guid.Empty;
      }

      public void MergeClient(Guid parentId, Guid childId)
      {
         try
         {
            // Data errors from merging, unlinking and linking reach the caller, with no observer
            // message.
            PatientBaseDataProvider.MergeChildWithParent(SessionToken, parentId, childId);
         }
         catch (PatientBaseDataException)
         {
            throw;
         }
      }

      public void UnLinkClient(Guid childId)
      {
         try
         {
            PatientBaseDataProvider.UnlinkChildFromParent(SessionToken, childId);
         }
         catch (PatientBaseDataException)
         {
            throw;
         }
      }

      public void LinkClients(Guid parentId, Guid childId)
      {
         try
         {
            PatientBaseDataProvider.LinkClients(SessionToken, parentId, childId);
         }
         catch (PatientBaseDataException)
         {
            throw;
         }
      }

      public IList<IPatientBasePatient> GetClientChildren(Guid clientId)
      {
         var children = new List<IPatientBasePatient>();

         try
         {
            // A null child list from the provider leaves the result empty.
            var childClients = PatientBaseDataProvider.GetChildrenOfClient(SessionToken, clientId);
            if (childClients != null)
            {
               children.AddRange(childClients.Select(client => PatientBasePatient.CreatePatient(this, client)));
            }
         }
         catch (PatientBaseSessionTimeoutException)
         {
            _uiObserver.ShowSessionTimeOutMessage();
         }
         catch (PatientBaseDataException pbe)
         {
            if (pbe.Number == 65007)
            {
               // We're no longer connected to the active user's selected database.
               // Let the user know and return.
               _uiObserver.ShowDeactivatedDatabaseMessage();
            }
         }
         catch (Exception ex)
         {
            // Any other exception is logged instead of thrown, so this method never throws and may
            // return an empty list.
            BasicLogManager.GetLogger(typeof(PatientBaseAPI)).Error("Error get client children", ex);
         }

         return children;
      }

      #endregion

      #region IDisposable implementation

      public void Dispose()
      {
          // Nothing to do.
      }

      #endregion

      #region Static Methods

      public static bool CanConnectToPatientBase()
      {
         try
         {
            // Uses a fresh provider of its own, independent of any instance, session or login.
            var provider = new SqlPatientBaseDataProvider();
            return provider.IsDatabaseAvailable();
         }
         catch (Exception ex)
         {
            // Every failure is logged and reported as false.
            BasicLogManager.GetLogger(typeof(PatientBaseAPI)).Error("PatientBase Database is not available", ex);
            return false;
         }
      }

      public static void GetTargetAudienceLocaleFromDatabase(ref string targetAudience, ref string locale, bool useInspireFallbackValues)
      {
         var provider = new SqlPatientBaseDataProvider();
         // Without the fallback flag the setting names get a suffix, e.g. "TargetAudience" becomes
         // "TargetAudience_ProFit"; with it, the plain names are read.
         var prefix = useInspireFallbackValues ? String.Empty : "_ProFit";
         var defaultTargetAudience = provider.GetDatabaseSetting("TargetAudience" + prefix);
         var defaultLocale = provider.GetDatabaseSetting("Locale" + prefix);

         // Whatever the ref arguments held is overwritten; missing settings become empty strings.
         targetAudience = defaultTargetAudience==null ? string.Empty : defaultTargetAudience.ToString();
         locale = defaultLocale==null ? string.Empty : defaultLocale.ToString();
      }
      #endregion

      #region Internal Methods

      public string ChooseInactiveDatabaseDialog()
      {
         // Always opens the dialog in OpenSelectedDatabase mode and returns the observer's string
         // unchanged.
         return _uiObserver.ChooseInactiveDatabaseDialog(DataOptionsStartupMode.OpenSelectedDatabase);
      }

      public string UpgradeLegacyInactiveDatabaseDialog()
      {
         return _uiObserver.UpgradeLegacyInactiveDatabaseDialog();
      }

      public bool ShowLegacyDatabaseUpgradeDialog(string databaseName)
      {
         if (_uiObserver.ShowLegacyDatabaseUpgradeDialog(databaseName))
         {
            return true;
         }

         return false;
      }

      public void ShowRestartRequiredPopupMessage()
      {
         _uiObserver.ShowRestartRequiredPopupMessage();
      }

      // Show the Target Audience/Local dialog, populate the fields of the class
      public void ShowTargetAudienceLocaleDialog(ref string region, ref string country, ref string targetAudience, ref string locale)
      {
         // The ref values go to the observer, which may replace any of them.
         _uiObserver.ShowTargetAudienceLocaleDialog(ref region, ref country, ref targetAudience, ref locale);
      }

      public void UpdateTargetAudienceLocaleInDatabase(string targetAudience, string locale)
      {
         // Checks for an active database on the default local server; when there is none, nothing
         // is written and no error is raised.
         var currentServer = LocalSqlServersMetadata.Instance.DefaultServer;
         var activeDatabase = currentServer.GetActiveDatabase();

         if (activeDatabase != null)
         {
            // -- Write this information out to the active PBDB
            PatientBaseDataProvider.UpdateTargetAudienceLocale(targetAudience, locale);
         }
      }
      #endregion

      /// <summary>
      /// With no action both caches are dropped; with an action of the current patient only its
      /// blob entry and its date's session are invalidated; actions of other patients change
      /// nothing.
      /// </summary>
      private void ClearCache(IPatientBaseAction action = null)
      {
         lock (_lockCurrentPatientCache)
         {
            if (action != null)
            {
               if (action.PatientId == CurrentPatient?.ID)
               {
                  // An unsaved action with an empty id cannot have a cache entry, so the lookup is
                  // skipped.
                  if (action.Id != Guid.Empty && _currentPatientActionsWithBlobs?.ContainsKey(action.Id) == true)
                  {
                     _currentPatientActionsWithBlobs.Remove(action.Id);
                  }

                  // Compares the session's calendar date with the action group date, the same key
                  // the sessions were grouped by.
                  var matchingPatientSession = _currentPatientSessions?.FirstOrDefault(s => s.SessionDate.Date == action.ActionGroup.Date);

                  if (matchingPatientSession != null)
                     matchingPatientSession.ClearCache(); // Defer to the class.
                  else
                     _currentPatientSessions = null; // We have to remake this list next time.

                  PruneCache();
               }
               else
               {
                  // NOTE: We don't have to prune this because it's the old Patient, out of memory.
               }
            }
            else
            {
               _currentPatientSessions = null;
               _currentPatientActionsWithBlobs = null;
            }
         }
      }

      private void PruneCache()
      {
         lock (_lockCurrentPatientCache)
         {
            // Created only once; the callback runs on a thread-pool thread and takes the same lock
            // before touching the cache.
            _currentPatientActionsWithBlobsPruneTimer = _currentPatientActionsWithBlobsPruneTimer ?? new System.Threading.Timer(_ =>
            {
               PruneCacheInternal();
            }, null, TimeSpan.FromMilliseconds(500), System.Threading.Timeout.InfiniteTimeSpan);

            // Due time 500 ms with period -1 makes a single run, and each call pushes that run
            // back another 500 ms.
            _currentPatientActionsWithBlobsPruneTimer.Change(500, -1);
         }
      }

      private void PruneCacheInternal()
      {
         lock (_lockCurrentPatientCache)
         {
            if (_currentPatientActionsWithBlobs == null)
               return;

            // Keeps the ten most recently accessed entries from the last five minutes: with 14
            // entries, 12 of them recent, the 10 newest of those 12 stay.
            var cutoff = DateTime.Now - TimeSpan.FromMinutes(5);
            var toKeep = _currentPatientActionsWithBlobs
               .Where(kvp => kvp.Value.LastAccess >= cutoff)
               .OrderByDescending(kvp => kvp.Value.LastAccess)
               .Take(10)
               .ToArray();

            // The same dictionary instance is emptied and refilled rather than replaced.
            _currentPatientActionsWithBlobs.Clear();
            foreach (var item in toKeep)
               _currentPatientActionsWithBlobs[item.Key] = item.Value;
         }
      }
   } // class PatientBaseAPI
} // namespace ProFit.OfficeSystem.PatientBase
