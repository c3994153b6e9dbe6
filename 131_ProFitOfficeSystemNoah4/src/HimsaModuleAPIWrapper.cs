/*
 * Adapts the Himsa ModuleAPI and its patient, session, user, action, module and IMC types to the
 * program's own interfaces. HimsaModuleAPIWrapper owns one ModuleAPI: Connect attaches the
 * callback handler, subscribes to notifications and marks the wrapper connected, and Disconnect
 * undoes this. While it is disconnected, the patient, user and module getters return wrappers
 * around null or empty lists, so callers test IsSet. Notifications are mapped to
 * Noah4NotificationType and handed to Noah4Root on the UI thread. HimsaActionWrapper stores the
 * values it writes in Save as local overrides, and the IMC proxies forward calls between the
 * library and the program's IMC client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Himsa.Noah.Modules;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem.Interfaces;
using IAction = ProFit.OfficeSystem.Noah4.IAction;
using IDataType = ProFit.OfficeSystem.Noah4.IDataType;
using IModule = ProFit.OfficeSystem.Noah4.IModule;
using IPatient = ProFit.OfficeSystem.Noah4.IPatient;
using IPatientSetup = ProFit.OfficeSystem.Noah4.IPatientSetup;
using ISession = ProFit.OfficeSystem.Noah4.ISession;
using ISessions = ProFit.OfficeSystem.Noah4.ISessions;
using IUser = ProFit.OfficeSystem.Noah4.IUser;
using ProFit.OfficeSystem.Interface;
using Action = Himsa.Noah.Modules.Action;

namespace ProFit.OfficeSystem.Noah4
{
    public class HimsaModuleAPIWrapper : IModuleAPI
    {
        /// <summary>
        /// Static, so every wrapper instance shares one lock and notifications are handled one at a
        /// time across all instances.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Created in the constructor and released only by Dispose.
        /// </summary>
        private ModuleAPI _moduleAPI;
        private readonly ICallbackHandler _callbackHandler;
        /// <summary>
        /// Set by Connect and cleared by Disconnect. CurrentPatient, CurrentUser, Modules, the
        /// launch-info methods, LaunchWithAction and SetPatientByInfo all test it.
        /// </summary>
        private bool _connected;

        /// <summary>
        /// The handler may be null; it is only used when Connect passes it to ModuleAPI.Connect.
        /// </summary>
        public HimsaModuleAPIWrapper(ICallbackHandler callbackHandler)
        {
            _moduleAPI = new ModuleAPI();
            _callbackHandler = callbackHandler;
        }

        /// <summary>
        /// Uses the static GetNoahProperties rather than the instance, so it works without Connect.
        /// It formats with the invariant culture so SetPatientByInfo can parse the result back; a
        /// client file version of 4.8.2 gives "4.8.2".
        /// </summary>
        public string GetVersion()
        {
            var version = ModuleAPI.GetNoahProperties().ClientVersion;
            string major = version.FileMajorPart.ToString(CultureInfo.InvariantCulture);
            string minor = version.FileMinorPart.ToString(CultureInfo.InvariantCulture);
            string build = version.FileBuildPart.ToString(CultureInfo.InvariantCulture);
            return $"{major}.{minor}.{build}";
        }

        /// <summary>
        /// Compares the lower-cased server machine name against a fixed host name. A null name or
        /// any exception gives false.
        /// </summary>
        public bool IsNoahES
        {
            get
            {
                try
                {
                    return ModuleAPI.GetNoahProperties().ServerMachineName?.ToLowerInvariant().Contains("noah-es.com") == true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Returns flag from Noah to allow setting Patient via Module API.
        /// </summary>
        public bool ModulesCanSetPatient
        {
            get
            {
                try
                {
                    // A missing (null) flag counts as false, as does any exception.
                    return ModuleAPI.GetNoahProperties().ModulesCanSetPatient ?? false;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Read straight from the instance ModuleAPI; this getter does not check _connected.
        /// </summary>
        public bool EditOldActionsAllowed
        {
            get { return _moduleAPI.EditOldActionsAllowed; }
        }

        /// <summary>
        /// Builds both file paths from the running executable's folder. Missing artwork fails only
        /// when requireArtwork is set. A missing module executable always returns false. Once both
        /// paths are resolved, the method returns true whatever RegisterModule does.
        /// </summary>
        public bool RegisterWithNoah(IManufacturerInfo info, bool requireArtwork)
        {
            FileInfo fi = new FileInfo(Noah4Root.Instance.UIObserver.ExecutablePath());

            string moduleButtonArt = fi.DirectoryName + @"\" + info.GetManufacturerNoah4ResourcePath();
            if (!File.Exists(moduleButtonArt))
            {
                if (requireArtwork)
                {
                    BasicLogManager.GetLogger(GetType()).Error("Error: Could not find resource file: " + moduleButtonArt);
                    return false;
                }
                else
                {
                    // An empty path registers the module without button artwork.
                    moduleButtonArt = string.Empty;
                }
            }

            string moduleExe = Path.GetDirectoryName(Noah4Root.Instance.UIObserver.ExecutablePath()) + @"\" + info.GetManufacturerShortcutPath();
            if (!File.Exists(moduleExe))
            {
                BasicLogManager.GetLogger(GetType()).Error("Error: Could not find path: " + moduleExe);
                return false;
            }

            // ActionMake and ActionShow each declare one data type in symbolic text format. The
            // version comes from the program's short display version, and the data object is
            // disposed once registration ends.
            using (RegistrationData regData = new RegistrationData
            {
                ModuleName = info.Noah4ModuleName,
                ModuleCategory = (int)info.Noah4ModuleCategory,
                ExePath = moduleExe,
                ManufacturerId = info.ManufacturerCode,
                ManufacturerModuleId = info.ModuleID,
                ButtonDLLPath = moduleButtonArt,
                HelpPath = "",
                PrintHandler = "",
                Show = info.Noah4ShowModuleFlag,
                ActionMake = new List<Registration.DataType>() { new Registration.DataType() { DataTypeCode = (short)ItemRecordType.ButtonInvocationFlag, DataFmtStd = (short)FormatStandard.SymbolicText } },
                ActionShow = new List<Registration.DataType>() { new Registration.DataType() { DataTypeCode = (short)ItemRecordType.ModuleActive, DataFmtStd = (short)FormatStandard.SymbolicText } },
                Protocols = null,
                ModuleAlias = new List<Himsa.Noah.Modules.Registration.ModuleAlias>() { new Himsa.Noah.Modules.Registration.ModuleAlias() { ManufacturerId = 1, ModuleId = 8 } },
                IMCServer = "",
                UninstallCmd = "",
                Version = new VersionNumberProvider().PFSVersionDisplayShort
            })
            {
                using (Registration registration = new Registration())
                {
                    try
                    {
                        registration.RegisterModule(regData);
                    }
                    catch { }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the registration keyed by manufacturer code and module id; any exception is
        /// caught and discarded.
        /// </summary>
        public void Unregister(IManufacturerInfo info)
        {
            using (Registration registration = new Registration())
            {
                try
                {
                    registration.UnRegisterModule(info.ManufacturerCode, info.ModuleID);
                }
                catch { }
            }
        }

        /// <summary>
        /// A concrete delegate type, so the lambda can be passed to ExecuteOnUIThread together with
        /// an object[] of arguments.
        /// </summary>
        private delegate void EventHandlerNotifyDelegate(NotifyEventArgs args);
        /// <summary>
        /// Runs under the shared static lock and ignores event args that are not NotifyEventArgs.
        /// Each notification is written to the console before it is mapped and dispatched.
        /// </summary>
        public virtual void EventPublisher_Notify(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (e is NotifyEventArgs nargs)
                {
                    Console.WriteLine(string.Format(CultureInfo.CurrentCulture, "Notification from ModuleAPI {0}", nargs.Notification));

                    //Event handler is always to happen on C# UI thread and they must be implemented as such.
                    //Used delegate dynamic invoke to prevent Cross-thread assemblies.

                    EventHandlerNotifyDelegate del = new EventHandlerNotifyDelegate(args =>
                    {
                        Noah4NotificationType notification = GetNoah4NotificationType(args.Notification);                        
                        Noah4Root.Instance.OnEventPublisher_Notify(notification);
                    });
                    Noah4Root.Instance.UIObserver.ExecuteOnUIThread(del, new object[] { nargs });
                }
            }
        }

        /// <summary>
        /// Maps each listed library value to the Noah4NotificationType member of the same name, so
        /// NoahClosing becomes Noah4NotificationType.NoahClosing. Any value not listed falls
        /// through to Invalid.
        /// </summary>
        internal static Noah4NotificationType GetNoah4NotificationType(NotificationType notification)
        {
            if (notification == NotificationType.CurrentPatientChanged) { return Noah4NotificationType.CurrentPatientChanged; }
            if (notification == NotificationType.CurrentSessionChanged) { return Noah4NotificationType.CurrentSessionChanged; }
            if (notification == NotificationType.CurrentUserChanged) { return Noah4NotificationType.CurrentUserChanged; }
            if (notification == NotificationType.ModuleClosing) { return Noah4NotificationType.ModuleClosing; }
            if (notification == NotificationType.NoahClosing) { return Noah4NotificationType.NoahClosing; }
            if (notification == NotificationType.NoahStarted) { return Noah4NotificationType.NoahStarted; }
            if (notification == NotificationType.ProtocolFilesChanged) { return Noah4NotificationType.ProtocolFilesChanged; }
            if (notification == NotificationType.WarnEventAfterSwitchingPatients) { return Noah4NotificationType.WarnEventAfterSwitchingPatients; }
            if (notification == NotificationType.Invalid) { return Noah4NotificationType.Invalid; }
            if (notification == NotificationType.SwitchingPatientsExpected) { return Noah4NotificationType.SwitchingPatientsExpected; }
            if (notification == NotificationType.AfterSwitchingPatients) { return Noah4NotificationType.AfterSwitchingPatients; }
            if (notification == NotificationType.BeforeSwitchReject) { return Noah4NotificationType.BeforeSwitchReject; }
            if (notification == NotificationType.SwitchedToActiveSession) { return Noah4NotificationType.SwitchedToActiveSession; }
            if (notification == NotificationType.PostActionChange) { return Noah4NotificationType.PostActionChange; }
            if (notification == NotificationType.PreActionChange) { return Noah4NotificationType.PreActionChange; }
            if (notification == NotificationType.PostActionRemove) { return Noah4NotificationType.PostActionRemove; }
            if (notification == NotificationType.PreActionRemove) { return Noah4NotificationType.PreActionRemove; }
            if (notification == NotificationType.PostActionPublicDataChange) { return Noah4NotificationType.PostActionPublicDataChange; }
            if (notification == NotificationType.PreActionPublicDataChange) { return Noah4NotificationType.PreActionPublicDataChange; }
            if (notification == NotificationType.CurrentUserSetupChanged) { return Noah4NotificationType.CurrentUserSetupChanged; }

            return Noah4NotificationType.Invalid;
        }

        /// <summary>
        /// Builds a new wrapper on every read. When disconnected, the wrapper holds null, so IsSet
        /// is false and its read-only properties return their defaults.
        /// </summary>
        public IPatient CurrentPatient
        {
            get
            {
                if (!_connected)
                {
                    return new HimsaPatientWrapper(null);
                }
                return new HimsaPatientWrapper(_moduleAPI.CurrentPatient);
            }
        }

        /// <summary>
        /// Unwrapped and internal so HimsaActionWrapper.Save can add actions to the session. Unlike
        /// the other getters it does not check _connected.
        /// </summary>
        internal Session CurrentSession
        {
            get { return _moduleAPI.CurrentSession; }
        }

        /// <summary>
        /// Same pattern as CurrentPatient: disconnected yields a wrapper whose IsSet is false.
        /// </summary>
        public IUser CurrentUser
        {
            get
            {
                if (!_connected)
                {
                    return new HimsaUserWrapper(null);
                }
                return new HimsaUserWrapper(_moduleAPI.CurrentUser);
            }
        }

        /// <summary>
        /// Returns a new list on each read, empty when disconnected, with one wrapper per module
        /// the API reports.
        /// </summary>
        public List<IModule> Modules
        {
            get
            {
                List<IModule> modules = new List<IModule>();
                if (!_connected)
                {
                    return modules;
                }
                foreach (Himsa.Noah.Modules.Module m in _moduleAPI.Modules)
                {
                    IModule wrappedModule = new HimsaModuleWrapper(m);
                    modules.Add(wrappedModule);
                }

                return modules;
            }
        }

        public void PutInfoByPatientID(string identification)
        {
            _moduleAPI.PutInfoByPatientID(identification);
        }

        /// <summary>
        /// Connects first, then subscribes to the event publisher, then sets the flag, so the
        /// guarded getters only reach the API once the connection call has returned.
        /// </summary>
        public virtual void Connect(int moduleId)
        {
            _moduleAPI.Connect(moduleId, _callbackHandler);

            // Subscribe to service notifications
            _moduleAPI.EventPublisher.Notify += new EventHandler(EventPublisher_Notify);

            _connected = true;
        }

        /// <summary>
        /// Removing a newly created delegate still detaches the handler, because delegate equality
        /// compares target and method. The flag is cleared after the API disconnects.
        /// </summary>
        public void Disconnect(bool isShutdown = false)
        {
            _moduleAPI.EventPublisher.Notify -= new EventHandler(EventPublisher_Notify);

            _moduleAPI.Disconnect();

            _connected = false;
        }

        /// <summary>
        /// Only releases the ModuleAPI; it neither unsubscribes nor disconnects, so Disconnect has
        /// to be called separately.
        /// </summary>
        public void Dispose()
        {
            _moduleAPI.Dispose();
        }

        /// <summary>
        /// Returns null while disconnected.
        /// </summary>
        public int? GetLaunchInfoModuleID()
        {
            if (!_connected)
            {
                return null;
            }

            // A missing launch info yields null, as in GetLaunchInfoAction.
            return this._moduleAPI.GetLaunchInfo()?.ModuleId;
        }

        /// <summary>
        /// Returns null when disconnected, when there is no launch info, or when the launch info
        /// carries no action; otherwise it returns a wrapper around that action.
        /// </summary>
        public object GetLaunchInfoAction()
        {
            if (!_connected)
            {
                return null;
            }

            var launchInfo = this._moduleAPI.GetLaunchInfo();
            if (launchInfo?.Action == null)
            {
                return null;
            }

            return new HimsaActionWrapper(launchInfo.Action);
        }

        /// <summary>
        /// moduleName must be a decimal module id; int.Parse throws for anything else, even when
        /// disconnected. It launches the first module whose id matches, with no action, and returns
        /// false when none matches.
        /// </summary>
        public bool LaunchWithAction(string moduleName)
        {
            int moduleId = int.Parse(moduleName, CultureInfo.InvariantCulture);
            if (!_connected)
            {
                return false;
            }

            foreach (Himsa.Noah.Modules.Module m in _moduleAPI.Modules)
            {
                if (m.ModuleId == moduleId)
                {
                    _moduleAPI.LaunchWithAction(m, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the library overload from the client version. "4.8.0" or "5.0.0" uses the
        /// three-out call, while "4.7.5" or an unparsable part uses the two-out call. Any exception
        /// yields patientId -1 and false.
        /// </summary>
        public bool SetPatientByInfo(int[] patientInfo, out int patientId)
        {
            if (!_connected)
            {
                patientId = -1;
                return false;
            }

            try
            {
                // GetVersion always returns three dot-separated numbers, so indexes 0 and 1 exist.
                var version = GetVersion().Split('.');
                int major = 0;
                int minor = 0;
                var parseSuccess = int.TryParse(version[0], NumberStyles.Any, CultureInfo.InvariantCulture, out major);
                if(parseSuccess)
                    parseSuccess = int.TryParse(version[1], NumberStyles.Any, CultureInfo.InvariantCulture, out minor);
                if(parseSuccess)
                {
                    //For 4.8 or greater we call the out lockedByUserId function
                    if(major > 4 || major == 4 && minor >= 8)
                        return SetPatientByInfo(patientInfo, out patientId, out _);
                    //Otherwise we fall out and use the classic option
                }
                return _moduleAPI.SetPatientByInfo(patientInfo, out patientId);
            }
            catch(Exception)
            {
                patientId = -1;
                return false;
            }
        }

        /// <summary>
        /// Used for clients at version 4.8 or later. The caller discards lockedByUserId. The result
        /// and patient id are logged at error level, and only SwitchPatientRes.Success counts as
        /// true.
        /// </summary>
        private bool SetPatientByInfo(int[] patientInfo, out int patientId, out int lockedByUserId)
        {
            var result = _moduleAPI.SetPatientByInfo(patientInfo, out patientId, out lockedByUserId);

            BasicLogManager.GetLogger(GetType()).Error((FormattableStringFactory.Create("CloudPatientSelection - Noah4.8+ - SwitchPatientRes: {0}", result)).ToString(CultureInfo.InvariantCulture));
            BasicLogManager.GetLogger(GetType()).Error((FormattableStringFactory.Create("CloudPatientSelection - Noah4.8+ - Patient ID: {0}", patientId)).ToString(CultureInfo.InvariantCulture));

            //When successful (patient is current), return True.
            return result == SwitchPatientRes.Success;
        }

        /// <summary>
        /// Returns whatever array the API writes to the out parameter; this method does not check
        /// _connected.
        /// </summary>
        public int[] GetPatientIDsByInfo(string patientInfo)
        {
            int[] patientIds;
            _moduleAPI.GetPatientIDsByInfo(patientInfo, out patientIds);

            return patientIds;
        }

        /// <summary>
        /// Wraps each setup record. Any exception gives null rather than an empty list, so callers
        /// must handle both.
        /// </summary>
        public IEnumerable<IPatientSetup> GetPatientsSetupEx()
        {
            try
            {
                IList<IPatientSetup> wrapperPatientSetups = new List<IPatientSetup>();
                var noahPatientSetups = _moduleAPI.GetPatientsSetupEx();
                foreach (var noahPatient in noahPatientSetups)
                {
                    wrapperPatientSetups.Add(new PatientSetupWrapper(noahPatient));
                }
                return wrapperPatientSetups;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Exposes the constructor's handler to subclasses, which can override Connect and
        /// EventPublisher_Notify.
        /// </summary>
        protected ICallbackHandler CallbackHandler
        {
            get
            {
                return _callbackHandler;
            }
        }

        /// <summary>
        /// Creates an unsaved action with only its data type code set; its Id stays 0 until Save
        /// adds it.
        /// </summary>
        public IAction CreateNewAction( ItemRecordType type )
        {
            return new HimsaActionWrapper(type);
        }
    }

    /// <summary>
    /// Read-only properties tolerate a null patient: the dates become the current time, the names
    /// null, Gender 0 and Email empty. The setup-data methods and AddNonCurrentAction require IsSet
    /// to be true.
    /// </summary>
    public class HimsaPatientWrapper : IPatient
    {
        private Patient _patient;

        public HimsaPatientWrapper(Patient himsaPatient)
        {
            _patient = himsaPatient;
        }

        public bool IsSet()
        {
            return (_patient != null);
        }

        public void SetSetupData(byte[] data)
        {
            _patient.SetSetupData(data);
        }

        public byte[] GetSetupData()
        {
            return _patient.GetSetupData();
        }

        /// <summary>
        /// Swaps the argument order for AddNonCurrentActionEx and returns the id the API assigns,
        /// which Save stores as the action's id.
        /// </summary>
        public int AddNonCurrentAction(Action action, DateTime backDate)
        {
            return _patient.AddNonCurrentActionEx(backDate, action);
        }

        public DateTime BirthDate => _patient?.BirthDate ?? DateTime.Now;

        public DateTime CreateDate => _patient?.CreateDate ?? DateTime.Now;

        public string FirstName => _patient?.FirstName ?? null;

        public short Gender => _patient?.Gender ?? 0;

        public string LastName => _patient?.LastName ?? null;

        /// <summary>
        /// Always returns a wrapper; with no patient the inner collection is null and its IsSet is
        /// false.
        /// </summary>
        public ISessions Sessions => new HimsaSessionsWrapper(_patient?.Sessions);

        public string Email => _patient == null ? string.Empty : _patient.Email;

    }

    /// <summary>
    /// Count and GetSession dereference the collection, so they require IsSet; GetSession builds a
    /// new wrapper on each call.
    /// </summary>
    public class HimsaSessionsWrapper : ISessions
    {
        private Sessions _sessions;

        public HimsaSessionsWrapper(Sessions sessions)
        {
            _sessions = sessions;
        }

        public int Count
        {
            get { return _sessions.Count; }
        }

        public ISession GetSession(int index)
        {
            return new HimsaSessionWrapper(_sessions[index]);
        }

        public bool IsSet()
        {
            return (_sessions != null);
        }
    }

    /// <summary>
    /// Actions and CreateDate dereference the session and require IsSet.
    /// </summary>
    public class HimsaSessionWrapper : ISession
    {
        private Session _session;

        public HimsaSessionWrapper(Session session)
        {
            _session = session;
        }

        public IActions Actions
        {
            get { return new HimsaActionsWrapper(_session.Actions); }
        }

        public DateTime CreateDate
        {
            get { return _session.CreateDate; }
        }

        public bool IsSet()
        {
            return (_session != null);
        }
    }

    /// <summary>
    /// Every member except IsSet dereferences the user, so callers check IsSet first.
    /// </summary>
    public class HimsaUserWrapper : IUser
    {
        private User _user;

        public HimsaUserWrapper(User user)
        {
            _user = user;
        }

        public string Name
        {
            get { return _user.Name; }
        }

        public string Initials
        {
            get { return _user.Initials; }
        }

        public byte[] GetSetupData()
        {
            return _user.GetSetupData();
        }

        public void SetSetupData(byte[] data)
        {
            _user.SetSetupData(data);
        }

        public bool IsSet()
        {
            return (_user != null);
        }
    }

    /// <summary>
    /// Count and GetAction require a non-null collection; each GetAction call wraps the indexed
    /// action anew.
    /// </summary>
    public class HimsaActionsWrapper : IActions
    {
        private Actions _actions;

        public HimsaActionsWrapper(Actions actions)
        {
            _actions = actions;
        }

        public int Count
        {
            get { return _actions.Count; }
        }

        public IAction GetAction(int index)
        {
            return new HimsaActionWrapper(_actions[index]);
        }

        public bool IsSet()
        {
            return (_actions != null);
        }
    }

    /// <summary>
    /// Wraps either an existing library action or a new one built from a data type code. Reads
    /// prefer the values Save recorded in _propertyOverrides over the wrapped action's own values.
    /// </summary>
    public class HimsaActionWrapper : IAction
    {
        private Action _action;
        private IDataType _dataTypeWrapper;
        /// <summary>
        /// Values recorded by Save. A zero id or module id, a default date or null initials means
        /// "not overridden", so the getter falls back to the wrapped action; after a first Save, Id
        /// returns the id from the add call, not _action.Id.
        /// </summary>
        private (int id, DateTime createDate, DateTime modifiedDate, string initials, int moduleId, DateTime actionGroup) _propertyOverrides;

        /// <summary>
        /// Rejects a null action up front, because the data type wrapper and every member read it.
        /// </summary>
        public HimsaActionWrapper(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            _action = action;
            _dataTypeWrapper = new HimsaDataTypeWrapper(_action);
        }

        /// <summary>
        /// Only the code is set; format and format extension can be set later through DataType.
        /// </summary>
        public HimsaActionWrapper(ItemRecordType type)
        {
            _action = new Action();
            _action.DataType = new Himsa.Noah.Modules.DataType() { Code = (short)type };
            _dataTypeWrapper = new HimsaDataTypeWrapper(_action);
        }

        public IActions Parent
        {
            get { return new HimsaActionsWrapper(_action.Parent); }
        }

        public int Id
        {
            get
            {
                // A result of 0 marks an action that has not been saved yet; Save and Delete both
                // test for it.
                return _propertyOverrides.id != 0 ? _propertyOverrides.id : _action.Id;
            }
        }

        public int ModuleId
        {
            get
            {
                return _propertyOverrides.moduleId != 0 ? _propertyOverrides.moduleId : _action.ModuleId;
            }
        }

        public IDataType DataType
        {
            get { return _dataTypeWrapper; }
        }

        public DateTime CreateDate
        {
            get
            {
                return _propertyOverrides.createDate != default(DateTime) ? _propertyOverrides.createDate : _action.CreateDate;
            }
        }

        public DateTime LastModifiedDate
        {
            get
            {
                return _propertyOverrides.modifiedDate != default(DateTime) ? _propertyOverrides.modifiedDate : _action.LastModifiedDate;
            }
        }

        public string UserInitials
        {
            get
            {
                // Null initials in the override fall back to the action's own initials.
                return _propertyOverrides.initials ?? _action.UserInitials;
            }
        }

        public DateTime ActionGroup
        {
            get
            {
                return _propertyOverrides.actionGroup != default(DateTime) ? _propertyOverrides.actionGroup : _action.ActionGroup;
            }
            set
            {
                // Writes the library action and clears the override, so the getter then returns
                // the new value.
                _action.ActionGroup = value;
                _propertyOverrides.actionGroup = default;
            }
        }

        public string Description
        {
            get { return _action.Description; }
            set { _action.Description = value; }
        }

        public byte[] GetPublicData()
        {
            return _action.GetPublicData();
        }

        public void SetPublicData(byte[] data)
        {
            _action.SetPublicData(data);
        }

        public byte[] GetPrivateData()
        {
            return _action.GetPrivateData();
        }

        public void SetPrivateData(byte[] data)
        {
            _action.SetPrivateData(data);
        }

        /// <summary>
        /// Copies the data unchanged and maps the format by name; any format outside the four cases
        /// is stored as BMP.
        /// </summary>
        public void SetFastView(Noah4FastView fastView)
        {
            FastView newFastView = new FastView();
            newFastView.Data = fastView.Data;
            switch (fastView.Format)
            {
                case Noah4FastViewDataFormat.BMP:
                    newFastView.Format = FastViewDataFormat.BMP;
                    break;
                case Noah4FastViewDataFormat.Text:
                    newFastView.Format = FastViewDataFormat.Text;
                    break;
                case Noah4FastViewDataFormat.GIF:
                    newFastView.Format = FastViewDataFormat.GIF;
                    break;
                case Noah4FastViewDataFormat.JPG:
                    newFastView.Format = FastViewDataFormat.JPG;
                    break;
                default:
                    newFastView.Format = FastViewDataFormat.BMP;
                    break;
            }
            _action.SetFastView(newFastView);
        }

        /// <summary>
        /// The converted action gets a new wrapper, which starts with no overrides.
        /// </summary>
        public IAction ConvertData(short convertToFormat)
        {
            return new HimsaActionWrapper(_action.ConvertData(convertToFormat));
        }

        /// <summary>
        /// Requires a current session and throws ArgumentNullException without one. Every call
        /// records a new modified time. Only an action with id 0 is added to the host, and already
        /// saved actions just get their modified-date override updated.
        /// </summary>
        public void Save()
        {
            Session currentSession = ((HimsaModuleAPIWrapper)Noah4Root.Instance.Noah4).CurrentSession;
            if (currentSession == null)
            {
                throw new ArgumentNullException("currentSession");
            }

            // The kind is set to Unspecified so the local clock value is kept without time zone
            // marking.
            var currentDateTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            _propertyOverrides.modifiedDate = currentDateTime;
            if (Id == 0)
            {
                _propertyOverrides.createDate = currentDateTime;
                // Reads ActionGroup before this override is set, so it copies the group the action
                // currently holds.
                _propertyOverrides.actionGroup = ActionGroup;
                _propertyOverrides.initials = Noah4Root.Instance.Noah4.CurrentUser.Initials;
                _propertyOverrides.moduleId = ManufacturerInfos.Instance.ProFitManufacturerInfo.ModuleID;

                // Treats the stored group as UTC and converts it to local time, so the today test
                // uses the local date.
                var localActionGroup = DateTime.SpecifyKind(ActionGroup, DateTimeKind.Utc).ToLocalTime();
                // A group that falls on today's local date is added to the current session; any
                // other date, such as yesterday, is added through the current patient as a
                // backdated non-current action. The returned id is stored so that later Save calls
                // skip this branch and Delete can act.
                _propertyOverrides.id = localActionGroup.Date == DateTime.Today ? currentSession.Actions.Add(_action) : (((HimsaModuleAPIWrapper)Noah4Root.Instance.Noah4).CurrentPatient as HimsaPatientWrapper).AddNonCurrentAction(_action, DateTime.SpecifyKind(localActionGroup, DateTimeKind.Unspecified));
            }
        }

        /// <summary>
        /// An unsaved action (id 0) is left alone; otherwise the action is removed from its parent
        /// collection by id.
        /// </summary>
        public void Delete()
        {
            if (Id == 0)
            {
                return;
            }

            _action.Parent.Remove(Id);
        }
    }

    /// <summary>
    /// Getters tolerate a null module with 0 or empty strings; the setters and LaunchIMCModule need
    /// a module, and LaunchIMCModule does nothing without one.
    /// </summary>
    public class HimsaModuleWrapper : IModule
    {
        private Himsa.Noah.Modules.Module _module;
        /// <summary>
        /// Holds the proxy from the latest LaunchIMCModule call; each launch replaces it.
        /// </summary>
        private IMCClientProxy _imcClientProxy;

        public HimsaModuleWrapper(Himsa.Noah.Modules.Module module)
        {
            _module = module;
        }

        public int ModuleId
        {
            get
            {
                return _module?.ModuleId ?? 0;
            }
            set
            {
                _module.ModuleId = value;
            }
        }

        public string Name
        {
            get
            {
                return _module == null ? string.Empty : _module.Name;
            }
            set
            {
                _module.Name = value;
            }
        }

        public string Path
        {
            get
            {
                return _module == null ? string.Empty : _module.Path;
            }
            set
            {
                _module.Path = value;
            }
        }

        public string IMCServer
        {
            get
            {
                return _module == null ? string.Empty : _module.IMCServer;
            }
        }

        /// <summary>
        /// Returns a new list, empty when there is no module, with one wrapper per protocol.
        /// </summary>
        public List<IProtocol> Protocols
        {
            get
            {
                List<IProtocol> protocols = new List<IProtocol>();
                if (_module == null)
                {
                    return protocols;
                }

                foreach (Himsa.Noah.Modules.Protocol protocol in _module.Protocols)
                {
                    IProtocol wrappedProtocol = new HimsaProtocolWrapper(protocol);
                    protocols.Add(wrappedProtocol);
                }

                return protocols;
            }
        }

        public void LaunchIMCModule(IIMCClient imcClient)
        {
            if (_module == null)
            {
                return;
            }

            // Wraps the program's client so the library receives a Himsa IIMCClient.
            _imcClientProxy = new IMCClientProxy(imcClient);

            _module.LaunchIMCModule(_imcClientProxy);
        }

        public bool IsSet()
        {
            return (_module != null);
        }
    }

    /// <summary>
    /// Each property tolerates a null record: the ids become -1, CreateDate the current time and
    /// Setup null.
    /// </summary>
    public class PatientSetupWrapper : IPatientSetup
    {
        private readonly Himsa.Noah.Modules.PatientSetup _patientSetup;

        public PatientSetupWrapper(Himsa.Noah.Modules.PatientSetup patientSetup)
        {
            this._patientSetup = patientSetup;
        }

        public int ID => _patientSetup?.ID ?? -1;

        public DateTime CreateDate => _patientSetup?.CreateDate ?? DateTime.Now;

        public int PatientId => _patientSetup?.PatientId ?? -1;

        public int ModuleId => _patientSetup?.ModuleId ?? -1;

        public byte[] Setup => _patientSetup?.Setup;
    }

    /// <summary>
    /// Derives from MarshalByRefObject so remoting hands the library a reference to this object
    /// rather than a copy. It forwards the library's client callbacks to the program's IIMCClient.
    /// </summary>
    public class IMCClientProxy : MarshalByRefObject, Himsa.Noah.IMC.IIMCClient
    {
        private IIMCServerEx _imcServerExProxy;
        private readonly ProFit.OfficeSystem.Noah4.IIMCClient _imcClient;

        public IMCClientProxy(ProFit.OfficeSystem.Noah4.IIMCClient imcClient)
        {
            _imcClient = imcClient;
        }

        //indefinite lifetime - otherwise remoting infrastructure 
        //will call the Disconnect method periodically
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the server object does not implement Himsa
        /// IIMCServerEx. The wrapped server is kept in a field and then given to the program's
        /// client.
        /// </summary>
        public void ServerReady(ref object IIMCServer)
        {
            _imcServerExProxy = new IMCServerExProxy((Himsa.Noah.IMC.IIMCServerEx)IIMCServer);
            _imcClient.ServerReady(_imcServerExProxy);
        }

        public void DataReady(object data)
        {
            _imcClient.DataReady(data);
        }
    }

    /// <summary>
    /// Adapts a Himsa IIMCServerEx to the program's interface. CommandEx passes data and result by
    /// ref, so values the server writes reach the caller.
    /// </summary>
    public class IMCServerExProxy : ProFit.OfficeSystem.Noah4.IIMCServerEx
    {
        private readonly Himsa.Noah.IMC.IIMCServerEx _imcServer;

        public IMCServerExProxy(Himsa.Noah.IMC.IIMCServerEx imcServer)
        {
            _imcServer = imcServer;
        }

        public void CommandEx(int commandID, int info, ref object data, ref int result)
        {
            _imcServer.CommandEx(commandID, info, ref data, ref result);
        }

        /// <summary>
        /// Stop is reached through the IIMCServer interface; the cast throws if the server object
        /// does not implement it.
        /// </summary>
        public void Stop()
        {
            ((Himsa.Noah.IMC.IIMCServer)_imcServer).Stop();
        }
    }

    /// <summary>
    /// Reads come live from the action's current DataType. Each setter replaces the whole DataType
    /// with a copy that keeps the other two fields.
    /// </summary>
    public class HimsaDataTypeWrapper : IDataType
    {
        private Action _action;

        public HimsaDataTypeWrapper(Action action)
        {
            _action = action;
        }

        public short Code
        {
            get { return _action.DataType.Code; }
        }

        public short Format
        {
            get
            {
                return _action.DataType.Format;
            }
            set
            {
                // Setting Format to 5 on code 10, format 1, extension 0 gives code 10, format 5,
                // extension 0.
                _action.DataType = new Himsa.Noah.Modules.DataType { Code = this.Code, Format = value, FormatExt = this.FormatExt };
            }
        }

        public short FormatExt
        {
            get
            {
                return _action.DataType.FormatExt;
            }
            set
            {
                _action.DataType = new Himsa.Noah.Modules.DataType { Code = this.Code, Format = this.Format, FormatExt = value };
            }
        }
    }

    /// <summary>
    /// Number is read from the wrapped protocol, which must not be null.
    /// </summary>
    public class HimsaProtocolWrapper : IProtocol
    {
        private Himsa.Noah.Modules.Protocol _protocol;

        public HimsaProtocolWrapper(Himsa.Noah.Modules.Protocol protocol)
        {
            _protocol = protocol;
        }

        public short Number
        {
            get { return _protocol.Number; }
        }
    }
}
