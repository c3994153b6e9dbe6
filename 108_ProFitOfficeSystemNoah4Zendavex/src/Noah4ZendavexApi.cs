/*
 * Adapts the singleton ModuleApiLib proxy to the office system's module API: each query runs
 * synchronously through AsyncHelper.RunSync, and results are wrapped in the Noah4Zendavex patient,
 * user, module and action types. Proxy events arrive in InstanceOnEventReceived. It either answers
 * a callback-handler request, or it clears the matching cached user, patient or session data and
 * then forwards the notification number to the handler given at construction. The current user and
 * patient are fetched lazily and cached under the static _currentInfoLock. Connect must succeed
 * before the launch-info calls and LaunchWithAction return anything, and Dispose detaches the
 * subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Versioning;
using ModuleApiProxyLib;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem.Interface.Noah4;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Helpers;
using SharedLib.Models;
using BindingFlags = System.Reflection.BindingFlags;
using Path = System.IO.Path;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
    [SupportedOSPlatform("windows")]
    public class Noah4ZendavexApi : ProFit.OfficeSystem.Noah4.IModuleAPI, INoah4ZendavexApi
    {
        private readonly INoah4CallbackHandler _callbackhandler;
        private readonly string _executablePath;
        private readonly Action<int> _eventHandler;
        /// <summary>
        /// Set only after Connect gets ConnectRes.Success and cleared by Disconnect; it gates
        /// GetLaunchInfoModuleID, GetLaunchInfoAction and LaunchWithAction, which return null or
        /// false while it is false.
        /// </summary>
        private bool                 _connected;

        private readonly IBasicLog _logger;

        /// <summary>
        /// Static, so the IMC pair set through SetActiveImcClient is shared by every instance and
        /// used by every subscribed instance's event handler; the client may be null, which the
        /// handler tolerates.
        /// </summary>
        private static ProFit.OfficeSystem.Noah4.IIMCClient _imcClient;
        private static ProFit.OfficeSystem.Noah4.IIMCServerEx _imcServer;

        public Noah4ZendavexApi(INoah4CallbackHandler callbackhandler, string executablePath, Action<int> eventHandler)
        {
            this._callbackhandler = callbackhandler;
            this._executablePath = executablePath;
            this._eventHandler = eventHandler;
            _logger = BasicLogManager.GetLogger(GetType());
            // The singleton's event now references this instance, so it stays reachable and keeps
            // receiving events until Dispose unsubscribes.
            ModuleApiLib.Instance.EventReceived += InstanceOnEventReceived;
        }

        public bool IsConnected => _connected;

        /// <summary>
        /// Holds the host check after the first lookup that succeeds; it stays null when the lookup
        /// throws, so a later read retries instead of caching the false from the catch.
        /// </summary>
        private bool? _isNoahES;

        public bool IsNoahES
        {
            get
            {
                try
                {
                    if (_isNoahES.HasValue == false)
                    {
                        // A server machine name containing the fixed fragment in any letter case
                        // gives true; a null machine name gives false through the null-conditional
                        // fallback, and that false is cached.
                        var noahProperties = AsyncHelper.RunSync(ModuleApiLib.Instance.GetNoahProperties);
                        _isNoahES = noahProperties.ServerMachineName?.Contains("noah-es.com", StringComparison.InvariantCultureIgnoreCase) ??
                                    false;
                    }

                    return _isNoahES.Value;
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Callback-handler requests take priority: when the event names one, the handler's answer
        /// goes back to the proxy and the notification value is not looked at; request names other
        /// than the two below get no reply here.
        /// </summary>
        private void InstanceOnEventReceived(object sender, NotifyEventArgs e)
        {
            if (string.IsNullOrEmpty(e.ICallbackHandlerRequest) == false)
            {
                switch (e.ICallbackHandlerRequest)
                {
                    case nameof(INoah4CallbackHandler.AcceptToDisconnect):
                        ModuleApiLib.Instance.AcceptToDisconnectCallBack(_callbackhandler.AcceptToDisconnect());
                        break;
                    case nameof(INoah4CallbackHandler.CanSwitchPatient):
                        ModuleApiLib.Instance.CanSwitchPatientCallBack(_callbackhandler.CanSwitchPatient());
                        break;
                }

                return;
            }


            switch (e.Notification)
            {
                case NotificationType.ImcDataReady:
                    // IMC notifications go only to the static IMC client and are not forwarded to
                    // _eventHandler; with no client set they are ignored.
                    var dataReady = IMCUtil.DeserializeIMCDataReady(e.CmdData);
                    _imcClient?.DataReady(dataReady);
                    break;
                case NotificationType.ImcServerReady:
                    _imcClient?.ServerReady(_imcServer);
                    break;
                case NotificationType.UserLogon:
                case NotificationType.UserLogoff:
                    // Logon and logoff invalidate only the cached user before forwarding, so the
                    // next CurrentUser read refetches it.
                    ClearUserCache();
                    _eventHandler((int)e.Notification);
                    break;
                case NotificationType.PatientSwitch:
                case NotificationType.PatientSwitched:
                    // Both patient notifications drop the cached patient and user; only
                    // PatientSwitched also empties the static action cache.
                    ClearPatientCache(e.Notification == NotificationType.PatientSwitched);
                    _eventHandler((int)e.Notification);
                    break;
                case NotificationType.ActionEdited:
                case NotificationType.EditFilmEnded:
                case NotificationType.SaveAll:
                case NotificationType.EditItemEnded:
                case NotificationType.ProtocolAdded:
                case NotificationType.NewSession:
                    // These drop only the cached sessions of the current patient, so the next
                    // Sessions read refetches them while the patient stays cached.
                    ClearSessionCache();
                    _eventHandler((int)e.Notification);
                    break;
                default:
                    _eventHandler((int)e.Notification);
                    break;
            }
        }

        /// <summary>
        /// One lock guards the user, patient and session caches across all instances and
        /// Noah4ZendavexPatient. Nested locking on it inside ClearPatientCache works because Monitor
        /// locks are re-entrant.
        /// </summary>
        internal static readonly object _currentInfoLock = new object();

        /// <summary>
        /// Replaces the IMC pair for all instances at once; an ImcServerReady notification later
        /// hands the server stored here to the client.
        /// </summary>
        internal static void SetActiveImcClient(ProFit.OfficeSystem.Noah4.IIMCClient imcClient, ProFit.OfficeSystem.Noah4.IIMCServerEx imcServer)
        {
            _imcClient = imcClient;
            _imcServer = imcServer;
        }

        ProFit.OfficeSystem.Noah4.IPatient _currentPatient;
        public ProFit.OfficeSystem.Noah4.IPatient CurrentPatient
        {
            get
            {
                lock (_currentInfoLock)
                {
                    // Refetched when nothing is cached or when the cached wrapper holds no proxy
                    // patient (IsSet false), so an empty result is retried on every read rather
                    // than kept.
                    if (_currentPatient == null||_currentPatient.IsSet()==false)
                    {
                        var patient = AsyncHelper.RunSync(ModuleApiLib.Instance.GetCurrentPatient);
                        // The wrapper keeps this API instance and passes it on to the session
                        // wrappers it builds.
                        _currentPatient = new Noah4ZendavexPatient(this, patient);
                    }

                    return _currentPatient;
                }
            }
        }

        ProFit.OfficeSystem.Noah4.IUser _currentUser;
        public ProFit.OfficeSystem.Noah4.IUser CurrentUser
        {
            get
            {
                lock (_currentInfoLock)
                {
                    // Same rule as CurrentPatient: refetched while nothing is cached or the cached
                    // user reports IsSet false.
                    if (_currentUser == null||_currentUser.IsSet()==false)
                    {
                        var user = AsyncHelper.RunSync(ModuleApiLib.Instance.GetCurrentUser);
                        _currentUser = new Noah4ZendavexUser(user);
                    }

                    return _currentUser;
                }
            }
        }

        /// <summary>
        /// Builds a new list of wrappers on every read; nothing is cached, so each access makes a
        /// proxy call.
        /// </summary>
        public List<ProFit.OfficeSystem.Noah4.IModule> Modules
        {
            get
            {
                var modules = new List<ProFit.OfficeSystem.Noah4.IModule>();
                var needed = AsyncHelper.RunSync(ModuleApiLib.Instance.GetModules);
                foreach (var module in needed)
                {
                    modules.Add(new Noah4ZendavexModule(module));
                }

                return modules;
            }
        }

        /// <summary>
        /// Any result other than ConnectRes.Success throws NoahModuleConnectException and leaves
        /// _connected as it was.
        /// </summary>
        public void Connect(int moduleId)
        {
            var response = AsyncHelper.RunSync(async () => await ModuleApiLib.Instance.Connect(moduleId));
            if (response != ConnectRes.Success)
            {
                throw new NoahModuleConnectException(response);
            }

            _connected = true;
        }

        /// <summary>
        /// The proxy is called only when a connection was recorded; the flag is cleared either way,
        /// so a second call makes no proxy call.
        /// </summary>
        public void Disconnect()
        {
            if (_connected)
            {
                var result = AsyncHelper.RunSync(ModuleApiLib.Instance.Disconnect);
                _logger.Debug($"Disconnect from Noah result = {result}");
            }

            _connected = false;
        }

        public void Dispose()
        {
            ModuleApiLib.Instance.EventReceived -= InstanceOnEventReceived;
        }

        /// <summary>
        /// Launch info is fetched fresh on each call, not cached from Connect.
        /// </summary>
        public int? GetLaunchInfoModuleID()
        {
            if (_connected == false)
            {
                return null;
            }

            var launchInfo = AsyncHelper.RunSync(ModuleApiLib.Instance.GetLaunchInfo);
            return launchInfo.ModuleId;
        }

        /// <summary>
        /// Returns null when not connected or when the launch info has no action id; otherwise the
        /// action is fetched and wrapped with this API.
        /// </summary>
        public object GetLaunchInfoAction()
        {
            if (_connected == false)
            {
                return null;
            }

            var launchInfo = AsyncHelper.RunSync(ModuleApiLib.Instance.GetLaunchInfo);

            if (launchInfo.ActionId.HasValue == true)
            {
                var act = AsyncHelper.RunSync(async () => await ModuleApiLib.Instance.GetAction(launchInfo.ActionId.Value));
                return new Noah4ZendavexAction(this, act);
            }

            return null;
        }

        /// <summary>
        /// Example: moduleName "12" parses to 12, and the launch is requested only if a module with
        /// id 12 is in the proxy's current list; if none matches, the name is not numeric or the
        /// module is not connected, the result is false.
        /// </summary>
        public bool LaunchWithAction(string moduleName)
        {
            if (_connected == false)
            {
                return false;
            }

            if (Int32.TryParse(moduleName, NumberStyles.Any, CultureInfo.InvariantCulture, out int moduleID) == false)
            {
                return false;
            }

            var modules = AsyncHelper.RunSync(ModuleApiLib.Instance.GetModules);
            foreach (var module in modules)
            {
                if (module.ModuleId == moduleID)
                {
                    AsyncHelper.RunSync(async () =>
                                        {
                                            await ModuleApiLib.Instance.LaunchWithAction(moduleID);
                                        });
                    return true;
                }
            }

            return false;
        }

        public void PutInfoByPatientID(string identification)
        {
            AsyncHelper.RunSync(async () =>
                                {
                                    await ModuleApiLib.Instance.PutInfoByPatientID(identification);
                                });
        }

        /// <summary>
        /// Exceptions from the proxy call are logged and turned into an Error result with patient
        /// id -1, so failure is reported through the return value and patientId.
        /// </summary>
        public bool SetPatientByInfo(int[] patientInfo, out int patientId)
        {
            _logger.Info($"SetPatientById isNull:{patientInfo == null}");
            var response = AsyncHelper.RunSync(async () =>
            {
                try
                {
                    return await ModuleApiLib.Instance.SetPatientByInfo(patientInfo);
                }
                catch (Exception ex)
                {
                    _logger.Error("SetPatientById exception", ex);
                    return new SetPatientByInfoResponse { Result = SwitchPatientRes.Error , PatientId = -1};
                }
            });
            patientId = response.PatientId;
            var returnValue = response.Result == SwitchPatientRes.Success;
            _logger.Info($"SetPatientById success:{returnValue}, patientId:{patientId}");

            // The patient cache, and with it the user and action caches, is dropped only after a
            // successful switch to a non-negative id that differs from the cached patient's. With
            // no cached patient the id is compared against null, and the caches are cleared.
            lock (_currentInfoLock)
            {
                if (returnValue == true && patientId > -1 && patientId != _currentPatient?.Id)
                {
                    ClearPatientCache(true);
                }
            }
            return returnValue;
        }

        public void Unregister(IManufacturerInfo info)
        {
            AsyncHelper.RunSync(async () => { return await ModuleApiLib.Instance.UnRegisterModule(info.ManufacturerCode, info.ModuleID); });
        }

        /// <summary>
        /// Returns false when required artwork is missing or the derived executable path does not
        /// exist; missing optional artwork is registered with an empty button path.
        /// </summary>
        public bool RegisterWithNoah(IManufacturerInfo info, bool requireArtwork)
        {
            var fileInfo = new FileInfo(_executablePath);
            // Artwork is looked up relative to the directory of the executable path given at
            // construction.
            var buttonPath = Path.Combine(fileInfo.DirectoryName, info.GetManufacturerNoah4ResourcePath());
            if (File.Exists(buttonPath) == false)
            {
                if (requireArtwork)
                {
                    _logger.Error("Error: Could not find resource file: " + buttonPath);
                    return false;
                }
                buttonPath = string.Empty;
            }

            var exePath = Path.GetDirectoryName(Path.Combine(_executablePath, info.GetManufacturerShortcutPath()));
            if (File.Exists(exePath) == false)
            {
                _logger.Error("Error: Could not find path: " + exePath);
                return false;
            }

            RegistrationData registerParams = new RegistrationData()
                                              {
                                                  ModuleName         = info.Noah4ModuleName,
                                                  ModuleCategory     = (int)info.Noah4ModuleCategory,
                                                  ExePath            = exePath,
                                                  ManufacturerId     = info.ManufacturerCode,
                                                  ManufacturerModuleId = info.ModuleID,
                                                  ButtonDLLPath      = buttonPath,
                                                  Show               = info.Noah4ShowModuleFlag,
                                                  Version            = VersionNumberProvider.Instance.ProFitVersionDisplayShort,
                                                  ActionMake = new List<SharedLib.Models.Registration.DataType>(),
                                                  ActionShow = new List<SharedLib.Models.Registration.DataType>(),
                                                  ModuleAlias = new List<SharedLib.Models.Registration.ModuleAlias>()
                                              };

            registerParams.ActionMake.Add(new SharedLib.Models.Registration.DataType()
                                          {
                                              DataTypeCode = 131,
                                              DataFmtStd = 100
                                          });
            registerParams.ActionShow.Add(new SharedLib.Models.Registration.DataType()
                                          {
                                              DataTypeCode = 132,
                                              DataFmtStd = 100
                                          });

            registerParams.ModuleAlias.Add(new SharedLib.Models.Registration.ModuleAlias
                                           { ManufacturerId = 1, ModuleId = 8 });

            // The proxy's registration result is not examined; once both path checks pass, this
            // method returns true.
            AsyncHelper.RunSync(async () => { return await ModuleApiLib.Instance.RegisterModule(registerParams); });
            return true;
        }

        /// <summary>
        /// Example: client file parts 4, 12 and 3 give "4.12.3"; the revision part is left out, and
        /// invariant culture keeps the digits unlocalized.
        /// </summary>
        public string GetVersion()
        {
            SharedLib.Models.NoahProperties.NoahVersion ver = AsyncHelper.RunSync(ModuleApiLib.Instance.GetNoahProperties).ClientVersion;
            string major = ver.FileMajorPart.ToString(CultureInfo.InvariantCulture);
            string minor = ver.FileMinorPart.ToString(CultureInfo.InvariantCulture);
            string build = ver.FileBuildPart.ToString(CultureInfo.InvariantCulture);
            return (major + "." + minor + "." + build);
        }

        /// <summary>
        /// A missing size becomes 0 through GetValueOrDefault.
        /// </summary>
        public int GetMaxFastDataSize()
        {
            var dataSize = AsyncHelper.RunSync(ModuleApiLib.Instance.GetNoahProperties).MaxFastViewBlobSize;
            return dataSize.GetValueOrDefault();
        }


        public int[] GetPatientIDsByInfo(string patientInfo)
        {
            return AsyncHelper.RunSync(async () => await ModuleApiLib.Instance.GetPatientIDsByInfo(patientInfo));
        }

        public PatientSetup[] GetPatientsSetupEx()
        {
            return AsyncHelper.RunSync(async () => await ModuleApiLib.Instance.GetPatientsSetupEx());
        }

        public PatientSetup[] GetPatientSetupForCompanyModulesEx()
        {
            return AsyncHelper.RunSync(async () => await ModuleApiLib.Instance.GetPatientSetupForCompanyModulesEx());
        }

        /// <summary>
        /// Read from the host properties on every access; a missing value counts as false.
        /// </summary>
        public bool ModulesCanSetPatient
        {
            get
            {
                var properties = AsyncHelper.RunSync(ModuleApiLib.Instance.GetNoahProperties);
                return properties.ModulesCanSetPatient.GetValueOrDefault();
            }
        }

        public bool EditOldActionsAllowed
        {
            get
            {
                // A null result counts as false.
                var result = AsyncHelper.RunSync(async () => await ModuleApiLib.Instance.EditOldActionsAllowed());
                return result ?? false;
            }
        }

        public ProFit.OfficeSystem.Noah4.IAction CreateNewAction(Interface.ItemRecordType type)
        {
           return new Noah4ZendavexAction(this, type);
        }
        /// <summary>
        /// Only the cached user is dropped; the patient stays cached.
        /// </summary>
        public void ClearUserCache()
        {
            lock (_currentInfoLock)
            {
                _currentUser = null;
            }
        }

        /// <summary>
        /// Dropping the patient also drops the user; the static action cache, shared by every
        /// instance, is emptied only when patientChanged is true.
        /// </summary>
        public void ClearPatientCache(bool patientChanged)
        {
            lock (_currentInfoLock)
            {
                _currentPatient = null;
                ClearUserCache();
                if (patientChanged == true)
                {
                    Noah4ZendavexAction.NoahCachedActions.Clear();
                }
            }
        }

        /// <summary>
        /// Only a cached Noah4ZendavexPatient has its sessions cleared; with no patient cached
        /// there is nothing to do, and the patient itself is kept.
        /// </summary>
        public void ClearSessionCache()
        {
            lock (_currentInfoLock)
            {
                if (_currentPatient is Noah4ZendavexPatient zendavexPatient)
                {
                    zendavexPatient.ClearCurrentSessions();
                }

                return;
            }
        }

        /// <summary>
        /// Copies only the protocol number; null input gives null.
        /// </summary>
        static SharedLib.Models.Protocol FromProtocol(ProFit.OfficeSystem.Noah4.IProtocol protocol)
        {
            if (protocol == null) return null;

            SharedLib.Models.Protocol p = new SharedLib.Models.Protocol();
            p.Number = protocol.Number;

            return p;
        }

        /// <summary>
        /// Converts an IModule back into the proxy model; null input gives null, and a null
        /// protocol collection becomes an empty list rather than null.
        /// </summary>
        public static SharedLib.Models.Module FromModule(ProFit.OfficeSystem.Noah4.IModule module)
        {
            if (module == null) return null;
            SharedLib.Models.Module m = new SharedLib.Models.Module();

            m.ModuleId = module.ModuleId;
            m.IMCServer = module.IMCServer;
            m.Name = module.Name;
            m.Path = module.Path;
            m.Protocols = new();

            if (module.Protocols != null)
            {
                foreach (var protocol in module.Protocols)
                {
                    m.Protocols.Add(FromProtocol(protocol));
                }
            }

            return m;
        }
    }
}
