using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using log4net;
using log4net.Config;
using log4net.Repository;
using Microsoft.AspNet.SignalR.Client;
using RestSharp;
using SharedLib.Config;
using SharedLib.Helpers;
using SharedLib.Models;
using Action = SharedLib.Models.Action;
using Module = SharedLib.Models.Module;

namespace ModuleApiProxyLib;

/// <summary>
/// ModuleApiLib - singleton, one instance only
/// </summary>
public class ModuleApiLib
{
    /// <summary>
    /// The singleton instance of the ModuleApiLib class.
    /// </summary>
    private static readonly Lazy<ModuleApiLib> lazy = new(() => new ModuleApiLib());

    /// <summary>
    /// A semaphore used to serialize the requests sent to the ModuleApiProxy.
    /// </summary>
    private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    private static readonly string _hubName = "ModuleApiEventHub";

    private RestClient? _proxyClientDefault;
    private RestClient? _proxyClientWithCustomTimeout;
    private Process? _proxyProcess;
    private readonly ILog _log;
    private ModuleApiProxyConfigurationData? _proxyConfigurationData;
    private readonly EventHub _eventHub;
    private string _url = "";
    private readonly string configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privevex\\Noah\\ConfigFiles\\ModuleApiProxyLib.config");
    private readonly Stopwatch sw = new Stopwatch();

    /// <summary>
    /// Gets a value indicating whether the instance is started or not.
    /// </summary>
    private bool ProxyProcessIsStarted { get; set; }

    /// <summary>
    /// Gets a value indicating whether the instance is connected or not.
    /// </summary>
    private bool ProxyIsConnected { get; set; }

    /// <summary>
    /// Gets a value indicating whether the API calls are logged.
    /// </summary>
    private bool LogApiCalls { get; set; } = true;

    /// <summary>
    /// Event received
    /// </summary>
    public event EventHandler<NotifyEventArgs>? EventReceived;

    /// <summary>
    /// Private constructor of the ModuleApiLib class.
    /// </summary>
    private ModuleApiLib()
    {
        // The default config must exist before log4net is configured from it. ConfigureAndWatch
        // then reloads logging settings whenever the file changes.
        CreateConfigIfNotExists();
        // CreateRepository throws if the name is already registered, and a new one is created for
        // each instance. The private constructor behind Lazy means this happens only once per
        // process.
        ILoggerRepository logRepo = LogManager.CreateRepository("ModuleApiProxyLibLogRepo");
        XmlConfigurator.ConfigureAndWatch(logRepo, new FileInfo(configFile));
        _log = LogManager.GetLogger(logRepo.Name, typeof(ModuleApiLib));
        // The handler only acts on IMC2DataDefinitions. For every other assembly it returns null,
        // so the default failure behaviour stays in place.
        AssemblyLoadContext.Default.Resolving += OnDefaultOnResolving;

        _proxyConfigurationData = null;

        EventReceived = null;

        _proxyClientDefault = null;
        _proxyClientWithCustomTimeout = null;

        _eventHub = new EventHub();
        try
        {
            string appFilename = Process.GetCurrentProcess().MainModule?.FileName ?? Assembly.GetEntryAssembly()?.Location ?? "Unknown";
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            _log.DebugFormat("ModuleApiLib.ModuleApiLib: CommandLine='\"{0}\" {1}'", appFilename, string.Join(" ", args));

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(appFilename);
            if (myFileVersionInfo.FileVersion != null)
            {
                _log.DebugFormat("ModuleApiLib.ModuleApiLib: File Version: {0}", myFileVersionInfo.FileVersion);
                _log.DebugFormat("ModuleApiLib.ModuleApiLib: Product Version: {0}", myFileVersionInfo.ProductVersion);
                _log.DebugFormat("ModuleApiLib.ModuleApiLib: ProductName: {0}", myFileVersionInfo.ProductName);
            }
        }
        catch (Exception ex)
        {
            _log.Error(ex);
        }
    }

    private Assembly? OnDefaultOnResolving(AssemblyLoadContext context, AssemblyName assemblyName)
    {
        string gacPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET", "assembly", "GAC_MSIL");
        // For some reason an exception will be thrown. Noah module is still working. Resolve these dependencies manually

        if (assemblyName.Name != null && assemblyName.Name.Equals("IMC2DataDefinitions", StringComparison.InvariantCultureIgnoreCase))
        {
            _log.DebugFormat("ModuleApiLib.OnDefaultOnResolving: resolving " + assemblyName.Name);
            string pkt = BitConverter.ToString(assemblyName.GetPublicKeyToken() ?? Array.Empty<byte>()).Replace("-", "").ToLower();
            Version? version = assemblyName.Version;
            string assemblyPath = Path.Combine(gacPath, assemblyName.Name ?? "", $"v4.0_{version}__{pkt}", assemblyName.Name + ".dll");
            if (File.Exists(assemblyPath))
            {
                _log.DebugFormat("ModuleApiLib.OnDefaultOnResolving: Assembly " + assemblyName.Name + " found in " + assemblyPath);
                return context.LoadFromAssemblyPath(assemblyPath);
            }

            _log.DebugFormat("ModuleApiLib.OnDefaultOnResolving: Assembly " + assemblyName.Name + " NOT found in " + assemblyPath);
        }

        return null;
    }

    /// <summary>
    /// If config file doesn't exist, write default config (embedded file)
    /// </summary>
    private void CreateConfigIfNotExists()
    {
        if (!File.Exists(configFile))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configFile)!);
            File.WriteAllText(configFile, Properties.Resources.ModuleApiProxyLib_config);
        }
    }

    /// <summary>
    /// Gets the singleton instance of the ModuleApiLib class.
    /// </summary>
    public static ModuleApiLib Instance => lazy.Value;

    /// <summary>
    /// Starts the ModuleApiProxy executable file.
    /// </summary>
    /// <returns>True if the executable is started, otherwise false</returns>
    private async Task<bool> StartModuleApiProxy()
    {
        // Default wait for the proxy health check. It is only replaced when settings are loaded,
        // and that happens only on the first start because _proxyConfigurationData is cached
        // afterwards.
        int maxStartupRetryTimeInSeconds = 60;
        // Configuration is resolved once and kept for the life of the singleton. A restart after
        // StopModuleApiProxy reuses it and only picks a new port.
        if (_proxyConfigurationData == null)
        {
            var proxySubFolderName = string.Empty;
            var moduleApiLibSettings = GetModuleApiLibSettingsSettings();
            if (moduleApiLibSettings != null)
            {
                proxySubFolderName = moduleApiLibSettings.ProxySubFolderName;
            }

            if (_log.IsDebugEnabled)


            {
                _log.Debug($"proxySubFolderName: {proxySubFolderName}");
            }

            if (moduleApiLibSettings != null)
            {
                maxStartupRetryTimeInSeconds = moduleApiLibSettings.MaxStartupRetryTimeInSeconds;
            }

            if (_log.IsDebugEnabled)
            {
                _log.Debug($"maxStartupRetryTimeInSeconds: {maxStartupRetryTimeInSeconds}");
            }

            // An empty ProxySubFolderName makes this the application base directory itself.
            // Example: base "C:\App\" with ".proxy" gives "C:\App\.proxy".
            var configFolderName = Path.Combine(AppContext.BaseDirectory, proxySubFolderName);
            if (_log.IsDebugEnabled)
            {
                _log.Debug($"configFolderName: {configFolderName}");
            }

            _proxyConfigurationData = Configuration.LoadConfigurationData(configFolderName);
            if (_proxyConfigurationData == null)
            {
                _log.Error("proxyConfigurationData == null");
                if (_log.IsErrorEnabled)
                {
                    _log.Error("ModuleApiLib.StartModuleApiProxy: No ModuleApiProxy configuration data was found");
                }

                return false;
            }

            // Location in the loaded configuration is relative to the proxy folder. It is replaced
            // with the full path so that a later restart does not combine it a second time.
            var moduleApiProxyFilename = Path.Combine(configFolderName, _proxyConfigurationData.Location);
            if (_log.IsDebugEnabled)
            {
                _log.Debug($"moduleApiProxyFilename: {moduleApiProxyFilename}");
            }

            if (moduleApiProxyFilename != null)
            {
                _proxyConfigurationData.Location = moduleApiProxyFilename;
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"proxyConfigurationData.Location: {_proxyConfigurationData.Location}");
                }
            }
        }

        // Checked after loading configuration so that a repeated call while the process is running
        // does nothing and returns true.
        if (ProxyProcessIsStarted)
        {
            return true;
        }
        
        if (_proxyConfigurationData.Location == null)
        {
            if (_log.IsErrorEnabled)
            {
                _log.ErrorFormat("ModuleApiLib.StartModuleApiProxy: {0} is null", nameof(_proxyConfigurationData.Location));
            }

            return false;
        }

        ushort minPort = _proxyConfigurationData.MinPort;
        ushort maxPort = _proxyConfigurationData.MaxPort;

        // The port is only probed as free at this moment. Another process could take it before the
        // proxy binds to it. A null result still produces a URL with an empty port, and the health
        // check is then skipped.
        int? firstAvailablePort = await GetFirstAvailablePortPort(minPort, maxPort);

        _url = $"https://localhost:{firstAvailablePort}";

        var optionsProxyDefault = new RestClientOptions(_url + "/api");
        _proxyClientDefault = new RestClient(optionsProxyDefault);

        // A second client with a five-minute timeout exists for the calls RunRequest routes to it,
        // namely PatientByInfo and Connect, which can block on host-side work.
        var optionsProxyWithCustomTimeout = new RestClientOptions(_url + "/api")
        {
            Timeout = TimeSpan.FromMinutes(5)
        };
        _proxyClientWithCustomTimeout = new RestClient(optionsProxyWithCustomTimeout);

        _proxyProcess = new Process();
        _proxyProcess.StartInfo.UseShellExecute = false;
        _proxyProcess.StartInfo.RedirectStandardError = false;
        _proxyProcess.StartInfo.RedirectStandardOutput = false;
        // Standard input is redirected even though nothing here writes to it. The pipe stays open
        // for the life of the child process.
        _proxyProcess.StartInfo.RedirectStandardInput = true;
        _proxyProcess.StartInfo.FileName = _proxyConfigurationData.Location;
        _proxyProcess.StartInfo.Arguments = $"--port={firstAvailablePort}";
        _proxyProcess.StartInfo.CreateNoWindow = true;
        // EnableRaisingEvents lets Exited fire, but no handler is attached here. If the proxy
        // dies, ProxyProcessIsStarted stays true until StopModuleApiProxy is called.
        _proxyProcess.EnableRaisingEvents = true;

        ProxyProcessIsStarted = _proxyProcess.Start();
        if (!ProxyProcessIsStarted)
        {
            if (_log.IsErrorEnabled)
            {
                _log.Error("ModuleApiLib.StartModuleApiProxy: Failed to start ModuleApiProxy process");
            }

            return false;
        }

        if (firstAvailablePort != null)
        {
            // Blocks the calling thread while polling. On failure the process is stopped so the
            // next request starts everything fresh.
            var isConnected = IsModuleApiProxyResponding(firstAvailablePort.Value, maxStartupRetryTimeInSeconds);
            if (!isConnected)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("ModuleApiLib.StartModuleApiProxy: Failed to connect to the ModuleApiProxy process");
                }

                StopModuleApiProxy();
                return false;
            }

            // This guard checks the Error level but then logs at Debug level.
            if (_log.IsErrorEnabled)
            {
                _log.Debug("ModuleApiLib.StartModuleApiProxy: Successfully connected to the ModuleApiProxy process");
            }
        }


        if (_log.IsDebugEnabled)
        {
            _log.DebugFormat("ModuleApiLib.StartModuleApiProxy: Started process (processId={0})", _proxyProcess.Id);
        }
        
        // The event hub is only attached after the proxy answers its health check, so SignalR
        // never connects to a port that is not yet listening.
        _eventHub.InitilizeHub(_url, _hubName);
        _eventHub.EventReceived += OnEventReceived;

        // This stores the port in log4net's global context, so log layouts that reference the
        // "port" property can include it.
        GlobalContext.Properties["port"] = firstAvailablePort;

        if (_log.IsDebugEnabled)
        {
            _log.DebugFormat("ModuleApiLib.StartModuleApiProxy: Started ModuleApiProxy process (port: {0})", firstAvailablePort);
        }

        return true;
    }

    /// <summary>
    /// Stops the ModuleApiProxy executable file.
    /// </summary>
    private void StopModuleApiProxy()
    {
        if (ProxyProcessIsStarted)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("ModuleApiLib.StopModuleApiProxy: Stopping ModuleApiProxy process");
            }

            try
            {
                if (_proxyProcess != null)
                {
                    // CloseMainWindow returns false for a process without a window, and the proxy
                    // is started with CreateNoWindow. That means Kill is the usual path.
                    var isCloseMainWindowSuccessful = _proxyProcess.CloseMainWindow();
                    if (_log.IsDebugEnabled)
                    {
                        _log.DebugFormat("ModuleApiLib.StopModuleApiProxy: Stopping process (processId={0})", _proxyProcess.Id);
                    }

                    if (!isCloseMainWindowSuccessful)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.DebugFormat("ModuleApiLib.StopModuleApiProxy: Killing ModuleApiProxy process (processId={0})", _proxyProcess.Id);
                        }
                        _proxyProcess.Kill();
                    }

                    // These resets happen only if Kill and the rest succeed. If an exception is
                    // caught instead, ProxyProcessIsStarted stays true and RunRequest will not try
                    // to start the proxy again.
                    ProxyProcessIsStarted = false;
                    ProxyIsConnected = false;
                    _proxyProcess = null;
                    _eventHub.EventReceived -= OnEventReceived;
                    _eventHub.UninitializeHub();
                }
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.ErrorFormat("ModuleApiLib.StopModuleApiProxy - {0}", ex);
                }
            }
        }

        if (_log.IsDebugEnabled)
        {
            _log.DebugFormat("ModuleApiLib.StopModuleApiProxy: ProxyProcessIsStarted: {0}, ProxyIsConnected: {1}", ProxyProcessIsStarted, ProxyIsConnected);
        }
    }

    /// <summary>
    /// Obtains the port of the first availabe port
    /// </summary>
    private async Task<int?> GetFirstAvailablePortPort(ushort minPort, ushort maxPort)
    {
        if (_log.IsDebugEnabled)
        {
            _log.DebugFormat("ModuleApiLib.GetFirstAvailablePortPort: minPort: {0}, maxPort: {1}", minPort, maxPort);
        }

        // This blocks synchronously for half a second before probing ports, even though the method
        // is async.
        Task.Delay(500).GetAwaiter().GetResult();
        var firstAvailablePort = IpUtilities.GetAvailablePort(minPort, maxPort);

        if (_log.IsDebugEnabled)
        {
            var processId = Environment.ProcessId;
            _log.DebugFormat("ModuleApiLib.GetFirstAvailablePortPort: firstAvailablePort: {0}, ProcessId: {1}", firstAvailablePort, processId);
        }

        // There is nothing asynchronous to wait for here. The port probe is synchronous and the
        // result is simply wrapped in a completed task.
        return await Task.FromResult(firstAvailablePort);
    }

    /// <summary>
    /// Gets the installed Noah version.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is the installed Noah version; otherwise <c>null</c>.
    /// </returns>
    public static async Task<Version?> GetInstalledNoahVersion()
    {
        return await Task.FromResult(Utils.GetInstalledNoahVersion());
    }

    /// <summary>
    /// Gets launch info data.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a LaunchInfo; otherwise <c>null</c>.
    /// </returns>
    public async Task<LaunchInfo> GetLaunchInfo()
    {
        string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();

        CmdLineModuleApi cmdLine = Util.ParseCmdLineModuleAPI(args);

        LaunchInfo launchInfo = new LaunchInfo
        {
            ActionId = cmdLine.ActionID,
            ArchivedActionId = cmdLine.ArchivedActionID,
            ActionGroup = cmdLine.ActionGroup,
            ModuleId = cmdLine.ModuleID,
            Print = cmdLine.Print ?? false
        };

        // The host-side IMC flag is only asked for once connected, because
        // GetLaunchInfoFromModuleApiProxy is a connected-only request. Before Connect,
        // IsLauchedAsIMCServer keeps its default value.
        if (ProxyIsConnected)
        {
            // Check if is IMC server
            LaunchInfo? imcLaunchInfo = await GetLaunchInfoFromModuleApiProxy();
            if (imcLaunchInfo != null)
            {
                launchInfo.IsLauchedAsIMCServer = imcLaunchInfo.IsLauchedAsIMCServer;
            }
        }

        return await Task.FromResult(launchInfo);
    }

    /// <summary>
    /// Gets the launch info data.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a LaunchInfo; otherwise <c>null</c>.
    /// </returns>
    private async Task<LaunchInfo?> GetLaunchInfoFromModuleApiProxy()
    {
        var request = new RestRequest("ModuleApi/LaunchInfo", Method.Get);

        return await RunRequest<LaunchInfo>(request);
    }
    
    /// <summary>
    /// Get the properties for the installed NOAH.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a NoahProperties object; otherwise <c>null</c>.
    /// </returns>
    public async Task<NoahProperties?> GetNoahProperties()
    {
        var request = new RestRequest("ModuleApi/NoahProperties", Method.Get);

        return await RunRequest<NoahProperties>(request, allowDisconnectedRequest: true);
    }

    /// <summary>
    /// Edit old actions/reports
    /// </summary>
    /// <returns>
    /// Tru if not in read-only more, otherwise false
    /// </returns>
    public async Task<bool?> EditOldActionsAllowed()
    {
        var request = new RestRequest("ModuleApi/EditOldActionsAllowed", Method.Get);

        return await RunRequest<bool>(request);
    }

    /// <summary>
    /// Get the language identiifer for the communication message to the application.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is the language identifier; otherwise <c>null</c>.
    /// </returns>
    public async Task<int?> GetLanguageId()
    {
        var request = new RestRequest("ModuleApi/LanguageId", Method.Get);

        return await RunRequest<int>(request);
    }
    
    /// <summary>
    /// Gets the region identifier for the computer currently executing the current process.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is the the region identifier; otherwise <c>null</c>.
    /// </returns>
    public async Task<int?> GetRegionId()
    {
        var request = new RestRequest("ModuleApi/RegionId", Method.Get);

        return await RunRequest<int>(request);
    }
    
    /// <summary>
    /// Accept to disconnect call back (who or what can accept a request to disconnect)
    /// </summary>
    /// <param name="accepted">If true ACCEPT_TO_DISCONNECT, else NOT_ACCEPT_TO_DISCONNECT</param>
    public async Task AcceptToDisconnectCallBack(bool accepted)
    {
        var request = new RestRequest("ModuleApi/Callback/AcceptToDisconnect", Method.Post)
            .AddQueryParameter("accepted", accepted);

        // Task as the type argument only means "ignore the body". On success RunRequest returns
        // either null or whatever deserializes into Task. Errors still throw.
        await RunRequest<Task>(request!);
    }
    
    /// <summary>
    /// Can switch patient call back
    /// </summary>
    /// <param name="accepted">If accepted the module must restart with SwitchPatientWithoutDisconnect and reconnect</param>
    public async Task CanSwitchPatientCallBack(bool accepted)
    {
        var request = new RestRequest("ModuleApi/Callback/CanSwitchPatient", Method.Post)
            .AddQueryParameter("accepted", accepted);

        await RunRequest<Task>(request);
    }
    
    /// <summary>
    /// Launch with action
    /// </summary>
    /// <param name="moduleId">id of module or manufacturer module</param>
    /// <param name="action">Optional action to open with, can be null</param>
    public async Task LaunchWithAction(int moduleId, Action? action = null)
    {
        if (action != null)
        {
            var request = new RestRequest("ModuleApi/LaunchWithAction", Method.Post)
                .AddQueryParameter("moduleId", moduleId, true)
                .AddJsonBody(action);

            await RunRequest<Task>(request);
        }
        else
        {
            var request = new RestRequest("ModuleApi/LaunchWithAction", Method.Post)
                .AddQueryParameter("moduleId", moduleId, true);

            await RunRequest<Task>(request);
        }
    }
    
    /// <summary>
    /// Close and launch with action
    /// </summary>
    /// <param name="moduleId">id of module or manufacturer module</param>
    /// <param name="action">Optional action to open with, can be null</param>
    public async Task CloseAndLaunchWithAction(int moduleId, Action? action)
    {
        if (action != null)
        {
            var request = new RestRequest("ModuleApi/CloseAndLaunchWithAction", Method.Post)
                .AddQueryParameter("moduleId", moduleId, true)
                .AddJsonBody(action);

            await RunRequest<Task>(request);
        }
        else
        {
            var request = new RestRequest("ModuleApi/CloseAndLaunchWithAction", Method.Post)
                .AddQueryParameter("moduleId", moduleId, true);

            await RunRequest<Task>(request);
        }

        // On success the whole host process ends with code 0. If the request throws, the exception
        // propagates and neither the stop nor the exit runs.
        StopModuleApiProxy();
        Environment.Exit(0);
    }

    /// <summary>
    /// Register module
    /// </summary>
    /// <param name="regData">Registration data</param>
    /// <returns>True otherwise false if failed to register</returns>
    public async Task<bool> RegisterModule(RegistrationData regData)
    {
        var request = new RestRequest("ModuleApi/RegisterModule", Method.Post)
            .AddJsonBody(regData);

        return await RunRequest<bool>(request, allowDisconnectedRequest: true);
    }
    
    /// <summary>
    /// Unregister module
    /// </summary>
    /// <param name="manufacturerId">Id of the company that the module belongs to</param>
    /// <param name="manufacturerModuleId">Module id for ManufacturerModuleId or null if for Noah module</param>
    /// <returns>True otherwise false if failed to unregister</returns>
    public async Task<bool> UnRegisterModule(int manufacturerId, int manufacturerModuleId)
    {
        var request = new RestRequest("ModuleApi/UnRegisterModule", Method.Post)
            .AddJsonBody(new RegistrationData { ManufacturerId = manufacturerId, ManufacturerModuleId = manufacturerModuleId });

        return await RunRequest<bool>(request, allowDisconnectedRequest: true);
    }

    /// <summary>
    /// Connect the module.
    /// </summary>
    /// <param name="moduleId">Id of module or manufacturer module</param>
    /// <returns>
    /// If the method succeeds, the <c>Status</c> of <c>ConnectRes</c> is 0; otherwise <c>Status</c> value are different from 0.
    /// </returns>
    public async Task<ConnectRes> Connect(int moduleId, bool connectAsPrintHandler = false, bool switchPatientWithoutDisconnect = false)
    {
        // Connect is idempotent on this side. Once connected it returns Success without contacting
        // the host, even if the arguments differ.
        if (ProxyIsConnected)
        {
            return ConnectRes.Success;
        }

        var request = new RestRequest("ModuleApi/Connect", Method.Get)
            .AddParameter("moduleId", moduleId, true)
            .AddParameter("connectAsPrintHandler", connectAsPrintHandler, true)
            .AddParameter("switchPatientWithoutDisconnect", switchPatientWithoutDisconnect, true);

        ConnectRes status = await RunRequest<ConnectRes>(request, allowDisconnectedRequest: true);

        // AlreadyConnectedToNoah also counts as connected, so later connected-only requests are
        // allowed in that case too.
        if (status == ConnectRes.Success || status == ConnectRes.AlreadyConnectedToNoah)
        {
            ProxyIsConnected = true;
        }

        return status;
    }

    private void OnEventReceived(object sender, NotifyEventArgs args)
    {
        // A callback-handler request and a notification share one event type. The empty
        // ICallbackHandlerRequest field is what marks a plain notification. Both kinds are
        // forwarded to subscribers.
        if (string.IsNullOrEmpty(args.ICallbackHandlerRequest))
        {
            if (_log.IsDebugEnabled)
            {
                _log.DebugFormat("ModuleApiLib.OnEventReceived: - Notification: {0}, actionId: {1}, args.SessionId: {2}, ManufacturerId: {3}", args.Notification.ToString(), args.ActionId, args.SessionId, args.ManufacturerId);
            }
        }
        else
        {
            if (_log.IsDebugEnabled)
            {
                _log.DebugFormat("ModuleApiLib.OnEventReceived: - ICallbackHandlerRequest: {0}", args.ICallbackHandlerRequest);
            }
        }

        EventReceived?.Invoke(this, args);
    }
    
    /// <summary>
    /// Disconnect the module.
    /// </summary>
    /// <returns>
    /// If the method succeeds the return value is true; otherwise false.
    /// </returns>
    public async Task<bool> Disconnect()
    {
        var request = new RestRequest("ModuleApi/Disconnect", Method.Get);

        bool isDisconnected = await RunRequest<bool>(request, allowDisconnectedRequest: true);

        // The proxy process is only stopped when the host confirms the disconnect. A false result
        // leaves the proxy and ProxyIsConnected unchanged.
        if (isDisconnected)
        {
            StopModuleApiProxy();
        }

        return isDisconnected;
    }

    /// <summary>
    /// Get current user
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a User object; otherwise <c>null</c>.
    /// </returns>
    public async Task<User?> GetCurrentUser()
    {
        var request = new RestRequest("User/CurrentUser", Method.Get);

        return await RunRequest<User>(request);
    }
    
    /// <summary>
    /// Gets the user setup data.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a byte array with the user setup data; otherwise <c>null</c>.
    /// </returns>
    public async Task<byte[]?> GetUserSetupData()
    {
        var request = new RestRequest("User/SetupData", Method.Get);

        return await RunRequest<byte[]>(request);
    }

    /// <summary>
    /// Sets the user setup data.
    /// </summary>
    public async Task SetUserSetupData(byte[] setupData)
    {
        var request = new RestRequest("User/SetupData", Method.Put)
            .AddJsonBody(setupData);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Deletes the user setup data
    /// </summary>
    public async Task DeleteUserSetupData()
    {
        var request = new RestRequest("User/SetupData", Method.Delete);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Gets the harmony of all patients.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is an array of byte arrays with the setup data for the patients; otherwise <c>null</c>.
    /// </returns>
    public async Task<PatientSetup[]?> GetPatientsSetupEx()
    {
        var request = new RestRequest("ModuleApi/PatientsSetupEx", Method.Get);

        return await RunRequest<PatientSetup[]>(request);
    }

    /// <summary>
    /// Gets the setup data for all active modules (manufacturers and Noah) on all patients.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is an array of byte arrays with the setup data for the patients; otherwise <c>null</c>.
    /// </returns>
    public async Task<PatientSetup[]?> GetPatientSetupForCompanyModulesEx()
    {
        var request = new RestRequest("ModuleApi/PatientSetupForCompanyModulesEx", Method.Get);

        return await RunRequest<PatientSetup[]>(request);
    }

    /// <summary>
    /// Gets the value that indicates whether Noah is alive.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>bool</c> indicating whether Noah is alive or not; otherwise <c>null</c>.
    /// </returns>
    public async Task<bool> IsNoahAlive()
    {
        var request = new RestRequest("ModuleApi/IsNoahAlive", Method.Get);

        return await RunRequest<bool>(request);
    }

    /// <summary>
    /// Gets all the keys for the manufactuer specific setup
    /// </summary>
    /// <param name="manufacturerId">id of manufacturer</param>
    /// <returns>An array of strings that represent the keys to be used when reading/modifying/deleting setup data</returns>
    public async Task<string[]> GetManufacturerSetupKeys(int manufacturerId)
    {
        var request = new RestRequest("ModuleApi/ManufacturerSetupKeys", Method.Get)
            .AddQueryParameter("manufacturerId", manufacturerId, true);

        return await RunRequest<string[]>(request);
    }

    /// <summary>
    /// Get the manufacturer specific setup data
    /// </summary>
    /// <param name="manufacturerId">Id of manufacturer</param>
    /// <param name="keys">Keys to use when reading manufacturer specific setup, received by <see cref="GetManufacturerSetupKeys(int)"/></param>
    /// <returns>An array with the setup data, the array is one to one with the keys array</returns>
    public async Task<ManufacturerSetup[]> GetManufacturerSetupData(int manufacturerId, string[] keys)
    {
        var request = new RestRequest("ModuleApi/ManufacturerSetup", Method.Get)
            .AddQueryParameter("manufacturerId", manufacturerId, true)
            .AddQueryParameter("keys", string.Join('@', keys), true);

        return await RunRequest<ManufacturerSetup[]>(request);
    }

    /// <summary>
    /// Put the manufacturer specific setup data
    /// </summary>
    public async Task SetManufacturerSetupData(ManufacturerSetup[] setupData)
    {
        var request = new RestRequest("ModuleApi/ManufacturerSetup", Method.Put)
            .AddJsonBody(setupData);

        await RunRequest<bool>(request);
    }

    /// <summary>
    /// Delete the manufacturer specific setup data
    /// </summary>
    /// <param name="manufacturerId">Id of manufacturer</param>
    public async Task DeleteManufacturerSetupData(int manufacturerId, string key)
    {
        var request = new RestRequest("ModuleApi/ManufacturerSetup", Method.Delete)
            .AddQueryParameter("manufacturerId", manufacturerId, true)
            .AddQueryParameter("key", key, true);

        await RunRequest<bool>(request);
    }

    /// <summary>
    /// Get the module alias for the current module instance as defined in Advance setup
    /// </summary>
    /// <returns>Null if failed to get alias, else the module alias</returns>
    public async Task<int?> GetModuleAlias()
    {
        var request = new RestRequest("ModuleApi/ModuleAlias", Method.Get);

        return await RunRequest<int?>(request);
    }

    /// <summary>
    /// Overrides the module alias for the module
    /// </summary>
    /// <param name="moduleAlias">The module alias</param>
    public async Task SetModuleAlias(int moduleAlias)
    {
        var request = new RestRequest("ModuleApi/ModuleAlias", Method.Put)
            .AddQueryParameter("moduleAlias", moduleAlias, true);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Puts the validation files.
    /// </summary>
    /// <param name="path">The path.</param>
    public async Task PutValidationFiles(string path)
    {
        // Despite the name, this is sent as a GET with the path as a parameter.
        var request = new RestRequest("ModuleApi/ValidationFiles", Method.Get)
            .AddParameter("path", path, true);

        await RunRequest<Task>(request, allowDisconnectedRequest: true);
    }

    /// <summary>
    /// Gets the running modules.
    /// </summary>
    /// <returns>Null if the method fails.</returns>
    public async Task<int[]> GetRunningModules()
    {
        var request = new RestRequest("ModuleApi/RunningModules", Method.Get);

        return await RunRequest<int[]>(request, allowDisconnectedRequest: true);
    }


    /// <summary>
    /// Gets the names of the remote hosts.
    /// </summary>
    /// <returns>An array of names.</returns>
    public async Task<IEnumerable<string>> GetNamesForRemoteHost()
    {
        var request = new RestRequest("ModuleApi/RemoteHostNames", Method.Get);

        return await RunRequest<IEnumerable<string>>(request, allowDisconnectedRequest: true);
    }

    /// <summary>
    /// Gets info for current patient
    /// </summary>
    /// <returns>
    /// Info for current patient or null if no patient is selected
    /// </returns>
    public async Task<Patient?> GetCurrentPatient()
    {
        var request = new RestRequest("CurrentPatient", Method.Get);

        return await RunRequest<Patient>(request);
    }

    /// <summary>
    /// Gets the setup data.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a byte array with the setup data for the current patient; otherwise <c>null</c>.
    /// </returns>
    public async Task<byte[]?> GetSetupData()
    {
        var request = new RestRequest("CurrentPatient/SetupData", Method.Get);

        return await RunRequest<byte[]>(request);
    }

    /// <summary>
    /// Sets the patient setup data.
    /// </summary>
    public async Task SetSetupData(byte[] setupData)
    {
        var request = new RestRequest("CurrentPatient/SetupData", Method.Put)
            .AddJsonBody(setupData);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Changes the patient info.
    /// Id type must exist in Default comobox type id.
    /// </summary>
    /// <param name="identification">Format '{idTypeFancyName}={id}'</param>
    public async Task PutInfoByPatientID(string identification)
    {
        var request = new RestRequest("CurrentPatient/Identifier", Method.Put)
            .AddParameter("identification", identification, ParameterType.QueryString);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Deletes the patient by a given patient identification (typeFancyName whichever is first match in list). .
    /// </summary>
    /// <param name="identification">Format '{idTypeFancyName}={id}'</param>
    public async Task DeleteInfoByPatientID(string identification)
    {
        var request = new RestRequest("CurrentPatient/Identifier", Method.Delete)
            .AddParameter("identification", identification, ParameterType.QueryString);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Sets the patient with a patient information array.
    /// </summary>
    /// <returns>
    /// Example return value would be :
    /// <code>{ "none": 0, "happy": 2, "someOneElseTookTheLock": 3, "fail": -1, "unknownError": -99 }</code>
    /// </returns>
    public async Task<SetPatientByInfoResponse?> SetPatientByInfo(int[]? patientInfo)
    {
        if (patientInfo == null)
        {
            var request = new RestRequest("CurrentPatient/PatientByInfo", Method.Put);

            return await RunRequest<SetPatientByInfoResponse>(request);
        }
        else
        {
            var request = new RestRequest("CurrentPatient/PatientByInfo", Method.Put)
                .AddJsonBody(patientInfo);

            return await RunRequest<SetPatientByInfoResponse>(request);
        }
    }

    /// <summary>
    /// Get patient Ids by a given patient info
    /// </summary>
    /// <param name="patientInfo">Format '{idTypeFancyName}={id};{idTypeFancyName}={id};...;{idTypeFancyName}={id}'</param>
    /// <example>GetPatientIDsByInfo("nationalid=011111-1111;personalnumber=149")</example>
    public async Task<int[]?> GetPatientIDsByInfo(string patientInfo)
    {
        var request = new RestRequest("CurrentPatient/PatientByInfo", Method.Get)
            .AddParameter("patientInfo", patientInfo, ParameterType.QueryString);

        return await RunRequest<int[]>(request);
    }

    /// <summary>
    /// Gets the current session info.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>Session</c>; otherwise <c>null</c>.
    /// </returns>
    public async Task<Session?> GetCurrentSession()
    {
        var request = new RestRequest("Sessions/CurrentSession", Method.Get);

        return await RunRequest<Session>(request);
    }

    /// <summary>
    /// Gets all the sessions for the filtered patient.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type <c>Session</c>; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<Session>> GetSessions()
    {
        var request = new RestRequest("Sessions", Method.Get);

        List<Session>? result = await RunRequest<List<Session>>(request);
        // In list-returning calls, a null or 204 reply becomes an empty list. Callers cannot tell
        // "none" apart from an empty reply.
        return result ?? new List<Session>();
    }
    
    /// <summary>
    /// Sets the session filter.
    /// </summary>
    /// <param name="sessionFilter">The session filter.</param>
    public async Task SetSessionFilter(SessionFilter sessionFilter)
    {
        var request = new RestRequest("Sessions/SessionFilter", Method.Post)
            .AddJsonBody(sessionFilter);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Reset the session filter.
    /// </summary>
    public async Task ResetSessionFilter()
    {
        var request = new RestRequest("Sessions/SessionFilter", Method.Delete);

        await RunRequest<Task>(request);
    }
    
    /// <summary>
    /// Sets the module filter.
    /// </summary>
    /// <param name="moduleFilter">The module filter.</param>
    public async Task SetModuleFilter(ModuleFilter moduleFilter)
    {
        var request = new RestRequest("ModuleApi/ModuleFilter", Method.Post)
            .AddJsonBody(moduleFilter);

        await RunRequest<Task>(request);
    }
    
    /// <summary>
    /// Reset the module filter.
    /// </summary>
    public async Task ResetModuleFilter()
    {
        var request = new RestRequest("ModuleApi/ModuleFilter", Method.Delete);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Gets all the actions for the filtered session.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type <c>Action</c>; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<Action>> GetActions()
    {
        var request = new RestRequest("Actions", Method.Get);

        List<Action>? result = await RunRequest<List<Action>>(request);
        return result ?? new List<Action>();
    }
    
    /// <summary>
    /// Gets the action with the specified actionId.
    /// </summary>
    /// <param name="actionId">The action identifier of the action.</param>
    /// <returns>
    /// If the method succeeds, the return value is a <c>Action</c>; otherwise <c>null</c>.
    /// </returns>
    public async Task<Action?> GetAction(int actionId)
    {
        var request = new RestRequest($"Actions/{actionId}", Method.Get);

        return await RunRequest<Action>(request);
    }

    /// <summary>
    /// Creates a new action.
    /// </summary>
    /// <param name="newAction">The new action.</param>
    /// <param name="createDate">The create date. If set to null, DateTime.MinValue is sent</param>
    /// <returns>
    /// If the method succeeds, the return value is the new action identifier; otherwise <c>0</c>.
    /// </returns>
    public async Task<int> CreateAction(NewAction newAction, DateTime? createDate = null)
    {
        // A null date is sent as DateTime.MinValue in round-trip "O" format,
        // "0001-01-01T00:00:00.0000000". Kind information is kept in the text, so local and UTC
        // dates serialize differently.
        var resultCreateDate = createDate == null ? DateTime.MinValue.ToString("O") : createDate.Value.ToString("O");

        var request = new RestRequest("Actions", Method.Post)
            .AddQueryParameter("createDate", resultCreateDate)
            .AddJsonBody(newAction);

        return await RunRequest<int>(request);
    }
    
    /// <summary>
    /// Updates the action.
    /// </summary>
    /// <param name="actionWithUpdates">The action with updates.</param>
    public async Task UpdateAction(Action actionWithUpdates)
    {
        var request = new RestRequest("Actions", Method.Put)
            .AddJsonBody(actionWithUpdates);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Removes the specified action.
    /// </summary>
    /// <param name="actionId">The action identifier of the action to remove.</param>
    public async Task RemoveAction(int actionId)
    {
        var request = new RestRequest("Actions", Method.Delete)
            .AddQueryParameter("actionId", actionId, true);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Validates the action data.
    /// </summary>
    /// <param name="newAction">The new action.</param>
    public async Task ValidateData(NewAction newAction)
    {
        var request = new RestRequest("Actions/ValidateData", Method.Post)
            .AddJsonBody(newAction);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Gets all the action converters.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type <c>ActionConverter</c>; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<ActionConverter>> GetActionConverters()
    {
        var request = new RestRequest("ActionConverters", Method.Get);

        List<ActionConverter>? result = await RunRequest<List<ActionConverter>>(request);

        return result ?? new List<ActionConverter>();
    }

    /// <summary>
    /// Converts the a action to a specific format.
    /// </summary>
    /// <param name="actionId">The action identifier or the action that are going to be converted.</param>
    /// <param name="convertToFormat">The format of the action converter which the action are going to be converted to.</param>
    /// <returns>
    /// If the method succeeds, the return value is a converted <c>Action</c>;  If the action cannot be converted <c>NULL</c> is returned;
    /// </returns>
    public async Task<Action?> ConvertAction(int actionId, short convertToFormat)
    {
        var request = new RestRequest("ActionConverters/ConvertAction", Method.Post)
            .AddQueryParameter("actionId", actionId, true)
            .AddQueryParameter("convertToFormat", convertToFormat, true);

        Action? result = await RunRequest<Action>(request);

        return result;
    }

    /// <summary>
    /// Gets a list of action categories.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type ActionCategory; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<ActionCategory>?> GetActionCategories()
    {
        var request = new RestRequest("NoahObjects/ActionCategories", Method.Get);

        List<ActionCategory>? result = await RunRequest<List<ActionCategory>>(request);
        return result ?? new List<ActionCategory>();
    }

    /// <summary>
    /// Gets a list of manufacturers. If modules from manufacturer are licensed for the current company and workstation
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type Manufacturer; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<Manufacturer>?> GetManufacturers()
    {
        var request = new RestRequest("NoahObjects/Manufacturers", Method.Get);

        List<Manufacturer>? result = await RunRequest<List<Manufacturer>>(request);
        return result ?? new List<Manufacturer>();
    }

    /// <summary>
    /// Gets a list of modules.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type Module; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<Module>?> GetModules()
    {
        var request = new RestRequest("NoahObjects/Modules", Method.Get);

        List<Module>? result = await RunRequest<List<Module>>(request);
        return result ?? new List<Module>();
    }

    /// <summary>
    /// Gets a list of module categories.
    /// </summary>
    /// <returns>
    /// If the method succeeds, the return value is a <c>List</c>s of type ModuleCategory; otherwise <c>null</c>.
    /// </returns>
    public async Task<List<ModuleCategory>?> GetModuleCategories()
    {
        RestRequest request = new("NoahObjects/ModuleCategories", Method.Get);

        List<ModuleCategory>? result = await RunRequest<List<ModuleCategory>>(request);
        return result ?? new List<ModuleCategory>();
    }

    /// <summary>
    /// Starts a new IMC Server instance at module.
    /// </summary>
    /// <returns><c>true</c> if the method succeeds; otherwise <c>false</c>.</returns>
    public async Task<bool> LaunchIMC(Module module)
    {
        var request = new RestRequest("IMC/LaunchIMC", Method.Post)
            .AddJsonBody(module);

        return await RunRequest<bool>(request);
    }
    
    /// <summary>
    /// Executes an IMC command in the IMC Server.
    /// </summary>
    /// <param name="cmd">The command object that should be executed.</param>
    /// <returns>return command result, could also be null</returns>
    public async Task<IMCServerCommand> IMCCommand(IMCServerCommand cmd)
    {
        // The command is serialized before it is sent, and the reply is deserialized. Passing an
        // already-serialized command would encode it twice.
        cmd = IMCUtil.SerializeCommand(cmd, true);

        var request = new RestRequest("IMC/Command", Method.Post)
            .AddJsonBody(cmd);

        IMCServerCommand? result = await RunRequest<IMCServerCommand>(request);

        // A null reply is replaced by an empty command before deserializing, so callers never
        // receive null even though the doc says they could.
        return IMCUtil.DeserializeCommandReturn(result ?? new IMCServerCommand());
    }
    
    /// <summary>
    /// Sets a IMC command result (return value).
    /// </summary>
    /// <param name="cmd">The command object result.</param>
    public async Task SetIMCCommandResult(IMCServerCommand cmd)
    {
        cmd = IMCUtil.SerializeCommand(cmd, true);

        var request = new RestRequest("IMC/CommandResult", Method.Post)
            .AddJsonBody(cmd);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Stops the IMC server if running (may be required to do)
    /// </summary>
    public async Task StopIMCServer()
    {
        var request = new RestRequest("IMC/Stop", Method.Post);

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Informs that new IMC data is ready for the module
    /// </summary>
    /// <param name="data">Data received from server will be removed when method runs.</param>
    public async Task IMCDataReady(object data)
    {
        string serializedIMCDataReady = IMCUtil.SerializeIMCDataReady(data);
        var request = new RestRequest("IMC/DataReady", Method.Post)
            .AddParameter(new JsonParameter("", serializedIMCDataReady, ContentType.Json));

        await RunRequest<Task>(request);
    }

    /// <summary>
    /// Runs an async Http Rest request.
    /// </summary>
    /// <param name="request">The <c>RestRequest</c> to use.</param>
    /// <param name="allowDisconnectedRequest">if set to <c>true</c> [allow disconnected request].</param>
    private async Task<T?> RunRequest<T>(RestRequest request, bool allowDisconnectedRequest = false)
    {
        // Every call is serialized through one static semaphore, so only one request is ever in
        // flight. Lazy proxy start, the connection check and the HTTP call all happen inside it,
        // which keeps two first callers from each starting a proxy process. A request that blocks,
        // up to five minutes on the long-timeout client, holds up all others.
        await _semaphoreSlim.WaitAsync();
        try
        {
            if (LogApiCalls && _log.IsDebugEnabled)
            {
                _log.DebugFormat("ModuleApiLib.RunRequest: - Enter: ({0}) - {1}", request.Method, request.Resource);
            }

            if (!ProxyProcessIsStarted)
            {
                try
                {
                    // The startup is awaited synchronously while the semaphore is held. The health
                    // polling inside it blocks this thread with Thread.Sleep for up to
                    // maxStartupRetryTimeInSeconds, 60 by default.
                    var result = StartModuleApiProxy().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (!result)
                    {
                        _log.Error("ModuleApiLib.RunRequest - ModuleApiProxy failed to start");
                        throw new ModuleApiException("ModuleApiProxy startup failed");
                    }
                }
                catch (Exception ex)
                {
                    // A ModuleApiException means startup already logged and reported its failure,
                    // so it is rethrown without a second log entry. Any other exception is logged
                    // here and then rethrown unchanged.
                    if (ex is ModuleApiException)
                    {
                        throw;
                    }

                    if (_log.IsErrorEnabled)
                    {
                        _log.Error("ModuleApiLib.RunRequest - StartModuleApiProxy failed", ex);
                    }

                    throw;
                }
            }


            // Is client lib initilized?
            if (_proxyClientDefault == null || _proxyClientWithCustomTimeout == null)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("ModuleApiLib.RunRequest - Client lib isn't initialized");
                }

                throw new ModuleApiException("Client lib isn't initialized");
            }

            // Is client lib connected Noah?
            if (!allowDisconnectedRequest && !ProxyIsConnected)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("ModuleApiLib.RunRequest - Client lib isn't connected");
                }

                throw new InvalidOperationException("Client lib isn't connected");
            }

            // sw is a single instance field. It is only safe to share because the semaphore
            // serializes every caller.
            sw.Restart();
            RestResponse<T>? response = null;
            try
            {
                RestClient proxyClient;
                // The resource string is compared exactly, so renaming either path in the request
                // constructors silently sends it back to the default client and its shorter
                // timeout.
                if (request.Resource == "CurrentPatient/PatientByInfo" ||            // this call may take more time, specially if NOAH requries the module to do DisconnectReq before returning, 
                    request.Resource == "ModuleApi/Connect" )                        // this call may take more time, specially if DisconnectAndSwitchPatient is called with waitForIMCResult
                {
                    proxyClient = _proxyClientWithCustomTimeout;
                }
                else
                {
                    proxyClient = _proxyClientDefault;
                }

                response = await proxyClient.ExecuteAsync<T>(request);
                if (response != null)
                {
                    _log.DebugFormat("ModuleApiLib.RunRequest - response.IsSuccessful={0}", response.IsSuccessful);
                }
                else
                {
                    _log.Debug("ModuleApiLib.RunRequest - response is null");
                }

                if (response is { IsSuccessful: false })
                {
                    _log.DebugFormat("ModuleApiLib.RunRequest - response.ErrorMessage: {0}", response.ErrorMessage);
                    _log.DebugFormat("ModuleApiLib.RunRequest - response.ErrorException: {0}", response.ErrorException);
                    _log.DebugFormat("ModuleApiLib.RunRequest - response.ResponseStatus: {0}", response.ResponseStatus);
                    _log.DebugFormat("ModuleApiLib.RunRequest - response.ContentLength: {0}", response.ContentLength);
                    _log.DebugFormat("ModuleApiLib.RunRequest - response.ContentType: {0}", response.ContentType);
                }

                if (response == null)
                {
                    if (_log.IsErrorEnabled)
                    {
                        _log.ErrorFormat("ModuleApiLib.RunRequest - Exception: ModuleApi Request failed. (request={0})", request);
                    }

                    if (response?.ErrorException != null)
                    {
                        throw new ModuleApiException(message: $"ModuleApi Request failed. (request={request})", innerException: response.ErrorException) { StatusCode = -1 };
                    }

                    throw new ModuleApiException(message: $"ModuleApi Request failed. (request={request})") { StatusCode = -1 };

                }

                // A successful response that has content but status 204 returns default(T). For
                // value types that is false or 0, which callers cannot tell apart from a real
                // false or 0.
                if (response is { IsSuccessful: true, Content: not null })
                {
                    return response is
                    {
                        StatusCode: HttpStatusCode.NoContent
                    } ? default : response.Data;
                }

                // From here on the response exists but was not a success, or it was a success with
                // null Content. The second case also falls through and throws a ModuleApiException
                // with the response's status code.
                var message = "";
                // The error body is expected to be JSON with a "Message" property. A non-JSON body
                // makes JsonDocument.Parse throw, and the generic catch below then wraps that as
                // "ModuleApi Request failed".
                if (response.Content != null)
                {
                    using JsonDocument doc = JsonDocument.Parse(response.Content);
                    if (doc.RootElement.TryGetProperty("Message", out var messageElement))
                    {
                        message = messageElement.GetString();
                    }
                }

                // The server's "Message" takes priority. RestSharp's transport error message is
                // only used when no "Message" property was found.
                if (message == "" && response.ErrorMessage != null)
                {
                    message = response.ErrorMessage;
                }
                    
                throw new ModuleApiException
                {
                    StatusCode = (int)response.StatusCode,
                    StatusCodeName = response.StatusCode,
                    Content = response.Content,
                    ContentLength = response.ContentLength,
                    ContentType = response.ContentType,
                    ErrorMessage = message
                };
            }
            catch (ModuleApiException ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.ErrorFormat("ModuleApiLib.RunRequest - ModuleApiException: ModuleApi Request failed. StatusCode {0} ErrorMessage {1} HResult {2}", ex.StatusCode, ex.ErrorMessage, ex.HResult);
                }

                throw;
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("ModuleApiLib.RunRequest - Exception: ModuleApi Request failed");
                }

                throw new ModuleApiException("ModuleApi Request failed", ex);
            }
            finally
            {
                sw.Stop();
                if (LogApiCalls && _log.IsDebugEnabled)
                {
                    // HostExecutionTime is a response header set by the proxy. Comparing it with
                    // sw shows how much of the round trip was spent outside the host.
                    object? hostExecutionTime = response?.Headers?.FirstOrDefault(h => h.Name == "HostExecutionTime")?.Value;

                    if (_log.IsDebugEnabled)
                    {
                        _log.DebugFormat("ModuleApiLib.RunRequest: - Leave: ({0}) - {1} ({2})  [{3}ms ({4}ms)]", request.Method, request.Resource, response?.StatusCode ?? 0, sw.ElapsedMilliseconds, hostExecutionTime);
                    }
                }
            }
        }
        finally
        {
            // The release happens in the outer finally, so it also runs when startup or the
            // connection check throws. Otherwise one failure would deadlock every later call.
            _semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Get module configuration data from ModuleApiLibSettings.json
    /// </summary>
    private ModuleApiLibSettings GetModuleApiLibSettingsSettings()
    {
        var filename = Path.Combine(AppContext.BaseDirectory, "ModuleApiLibSettings.json");

        if (_log.IsInfoEnabled)
        {
            _log.InfoFormat("ModuleApiLib.StartModuleApiProxy.GetModuleApiLibSettingsSettings: File '{0}'", filename);
        }

        // A missing settings file is not an error. It defaults to the ".proxy" subfolder and
        // leaves MaxStartupRetryTimeInSeconds at the type's default, which then replaces the
        // 60-second default. A file that is present but cannot be read or parsed throws.
        if (!File.Exists(filename))
        {
            var subFolder = ".proxy";
                        
            if (_log.IsInfoEnabled)
            {
                _log.InfoFormat("ModuleApiLib.StartModuleApiProxy.GetModuleApiLibSettingsSettings: '{0}' does NOT exist.", filename);
                _log.InfoFormat("ModuleApiLib.StartModuleApiProxy.GetModuleApiLibSettingsSettings: Defaulting to '{0}'", subFolder);
            }


            var moduleApiLibSettings = new ModuleApiLibSettings()
            {
                ProxySubFolderName = subFolder,
            };
            return moduleApiLibSettings;
        }

        try
        {
            var fileContent = File.ReadAllText(filename);
            var moduleApiLibSettings = JsonSerializer.Deserialize<ModuleApiLibSettings>(fileContent, new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            });
            // Deserialize returns null for the JSON text "null". The caller handles that by
            // keeping its defaults.
            return moduleApiLibSettings;
        }
        catch (Exception ex)
        {
            if (_log.IsErrorEnabled)
            {
                _log.Error("ModuleApiLib.StartModuleApiProxy.GetModuleApiLibSettingsSettings: Retrieving 'ModuleApiLibSettings' failed.", ex);
            }

            throw;
        }
    }

    /// <summary>
    /// Checks if the ModuleApiProxy is running and responding from https://localhost:{port}/api/health.
    /// </summary>
    /// <param name="port">The port where the /health endpoint is listening..</param>
    /// <param name="maxStartupRetryTimeInSeconds">The maximum time in seconds to wait for the ModuleApiProxy to become ready.</param>
    private bool IsModuleApiProxyResponding(int port, int maxStartupRetryTimeInSeconds)
    {
        using var httpClient = new HttpClient();
        httpClient.Timeout = TimeSpan.FromSeconds(5);

        string healthCheckUrl = $"https://localhost:{port}/api/health";

        bool isReady = false;
        var totalStopwatch = Stopwatch.StartNew();

        // This polls about once per second. Each attempt can take up to the 5-second HttpClient
        // timeout, so the total wait can go past the limit by one attempt.
        while (!isReady && totalStopwatch.Elapsed.TotalSeconds < maxStartupRetryTimeInSeconds)
        {
            Stopwatch attemptStopwatch = Stopwatch.StartNew();
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, healthCheckUrl);
                // HTTPS to localhost uses default certificate validation. An untrusted proxy
                // certificate shows up only as repeated failures until the time limit, as the
                // closing log message hints.
                var response = httpClient.Send(request);
                if (response.IsSuccessStatusCode)
                {
                    string fileVersion = "Unknown";

                    try
                    {
                        var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                        if (!string.IsNullOrWhiteSpace(content))
                        {
                            using var jsonDoc = JsonDocument.Parse(content);
                            var root = jsonDoc.RootElement;

                            if (root.TryGetProperty("FileVersion", out JsonElement fileVersionProperty))
                            {
                                fileVersion = fileVersionProperty.GetString() ?? "Unknown";
                                
                            }
                        }
                        else
                        {
                            _log.Warn("Received empty or null response body from the health endpoint.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Unexpected error while processing the health endpoint response: " + ex.Message, ex);
                    }
                    
                    _log.Debug($"ModuleApiProxy is ready! Received FileVersion: {fileVersion}");
                    // On successful response, we consider the health check http request successful
                    isReady = true;
                    _log.Debug("ModuleApiProxy is ready!");
                }
            }
            catch (HttpRequestException ex)
            {
                _log.Debug("Waiting for ModuleApiProxy to be ready: " + ex.Message);
            }
            catch (Exception ex)
            {
                _log.Error("An error occurred: " + ex.Message);
            }

            // Log elapsed time for the attempt
            _log.Debug($"Waiting ({totalStopwatch.Elapsed.TotalSeconds}s)");
            attemptStopwatch.Stop();
            var elapsedMs = attemptStopwatch.ElapsedMilliseconds;
            // Attempts are padded to one second. An attempt that took longer than that moves
            // straight on to the next one.
            if (elapsedMs < 1000)
            {
                Thread.Sleep(1000 - (int)elapsedMs);
            }
        }

        if (!isReady)
        {
            _log.Debug($"ModuleApiProxy did not become ready within {maxStartupRetryTimeInSeconds} seconds.");
            _log.Debug("Verify that the ModuleApiProxy has a valid certificate");
        }
        return isReady;
    }
}
