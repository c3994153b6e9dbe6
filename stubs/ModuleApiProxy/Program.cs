// Stand-in for the office system's module API proxy: the host-side process that a fitting module
// starts (ModuleApiProxyLib) and talks to over HTTPS on localhost. The office system behind it is
// a host that can't be had here, so this stand-in keeps one user and one patient, and keeps on disk, as the office
// system keeps them across its starts, the modules registered and the patient's identifiers, setups and actions, and
// answers the REST routes the module calls. It listens on the port
// given as --port=N with the certificate named by MODULEAPIPROXY_CERTIFICATE (a PKCS#12 file), and
// ends when its standard input closes, as it does when the module that started it goes.
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using SharedLib.Models;
using Action = SharedLib.Models.Action;

int port = int.Parse(args.Single(a => a.StartsWith("--port=")).Substring("--port=".Length));
string certificatePath = Environment.GetEnvironmentVariable("MODULEAPIPROXY_CERTIFICATE");
var certificate = X509CertificateLoader.LoadPkcs12FromFile(certificatePath, null);

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(options => options.ListenLocalhost(port, listen => listen.UseHttps(certificate)));
var app = builder.Build();

var patient = new Patient { Id = 1, FirstName = "Test", LastName = "Patient", CreateDate = DateTime.UtcNow.Date };
var user = new User { Name = "Test User", Initials = "TU" };
IResult NotFound(string message) => Results.Json(new { Message = message }, new System.Text.Json.JsonSerializerOptions(), statusCode: 404);

var api = app.MapGroup("/api");
api.MapGet("/health", () => Results.Json(new { FileVersion = "1.0.0.0" }));
// The modules registered with the office system, by manufacturer and module id; a module can register without connecting.
// The office system keeps them across its starts, in Modules.json in the folder of its certificate.
var registryFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(certificatePath)), "Modules.json");
var registrations = new ConcurrentDictionary<(int, int), RegistrationData>((File.Exists(registryFile)
    ? JsonSerializer.Deserialize<List<RegistrationData>>(File.ReadAllText(registryFile)) : new List<RegistrationData>())
    .ToDictionary(r => (r.ManufacturerId, r.ManufacturerModuleId)));
void SaveRegistrations() => File.WriteAllText(registryFile, JsonSerializer.Serialize(registrations.Values.ToList()));
// The patient's identifiers ("type=id"), by which a module finds and selects the patient, its setup data per module and
// the actions stored: kept in Patient.json beside Modules.json, so that a module started later finds them.
var patientFile = Path.Combine(Path.GetDirectoryName(registryFile), "Patient.json");
var patientData = File.Exists(patientFile) ? JsonSerializer.Deserialize<PatientData>(File.ReadAllText(patientFile)) : new PatientData(new(), new(), new());
var identifiers = new ConcurrentDictionary<string, string>(patientData.Identifiers, StringComparer.OrdinalIgnoreCase);
var patientSetups = new ConcurrentDictionary<int, byte[]>(patientData.PatientSetups);
var actions = new ConcurrentDictionary<int, Action>(patientData.Actions.ToDictionary(a => a.Id));
int lastActionId = actions.Keys.DefaultIfEmpty(0).Max();
void SavePatient()
{
    lock (patientFile)
        File.WriteAllText(patientFile, JsonSerializer.Serialize(new PatientData(new(identifiers), new(patientSetups), actions.Values.ToList())));
}
api.MapPost("/ModuleApi/RegisterModule", (RegistrationData registration) =>
{
    registrations[(registration.ManufacturerId, registration.ManufacturerModuleId)] = registration;
    SaveRegistrations();
    return Results.Json(true);
});
api.MapPost("/ModuleApi/UnRegisterModule", (RegistrationData registration) =>
{
    bool removed = registrations.TryRemove((registration.ManufacturerId, registration.ManufacturerModuleId), out _);
    SaveRegistrations();
    return Results.Json(removed);
});
// The connected module, one registered: the office system files each action it stores under that module's id.
int connectedModuleId = 0;
api.MapGet("/ModuleApi/Connect", (int moduleId) =>
{
    if (!registrations.Values.Any(r => r.ManufacturerModuleId == moduleId))
    {
        return Results.Json(ConnectRes.ERRMODULENOTFOUND);
    }

    connectedModuleId = moduleId;
    return Results.Json(ConnectRes.Success);
});
api.MapGet("/ModuleApi/Disconnect", () => Results.Json(true));
// A current Noah 4 (its version turns on what the module tests for), whose modules may select the patient and whose
// actions keep fast-view data of any size.
api.MapGet("/ModuleApi/NoahProperties", () => Results.Json(new NoahProperties
{
    ClientVersion = new NoahProperties.NoahVersion { FileMajorPart = 4, FileMinorPart = 17, FileBuildPart = 0 },
    ServerMachineName = Environment.MachineName,
    ModulesCanSetPatient = true,
    MaxFastViewBlobSize = int.MaxValue
}));
// The module reads its launch (module and action) from the command line Noah started it with; here it is no
// inter-module server.
api.MapGet("/ModuleApi/LaunchInfo", () => Results.Json(new LaunchInfo()));
// The office system's modules are those registered: each under the module id it is launched with, and the executable it starts.
api.MapGet("/NoahObjects/Modules", () => Results.Json(registrations.Values.OrderBy(r => r.ManufacturerModuleId)
    .Select(r => new SharedLib.Models.Module { ModuleId = r.ManufacturerModuleId, Name = r.ModuleName, Path = r.ExePath }).ToList()));
api.MapGet("/CurrentPatient", () => Results.Json(patient));
api.MapGet("/User/CurrentUser", () => Results.Json(user));
api.MapGet("/Actions", () => Results.Json(actions.Values.OrderBy(a => a.Id).ToList()));
// The patient's sessions: the actions created on one day form a session, oldest first.
api.MapGet("/Sessions", () => Results.Json(actions.Values.GroupBy(a => a.CreateDate.Date).OrderBy(g => g.Key)
    .Select((g, i) => new Session { Id = i + 1, CreateDate = g.Key, Actions = g.OrderBy(a => a.Id).ToList() }).ToList()));
api.MapGet("/Actions/{actionId:int}", (int actionId) =>
    actions.TryGetValue(actionId, out var action) ? Results.Json(action) : NotFound($"Action {actionId} does not exist"));
api.MapPost("/Actions", (string createDate, NewAction newAction) =>
{
    var date = DateTime.Parse(createDate, null, System.Globalization.DateTimeStyles.RoundtripKind);
    var action = new Action
    {
        Id = Interlocked.Increment(ref lastActionId),
        ModuleId = connectedModuleId,
        UserInitials = user.Initials,
        CreateDate = date == DateTime.MinValue ? DateTime.Now : date,
        LastModifiedDate = DateTime.Now,
        ActionGroup = newAction.ActionGroup,
        DataType = newAction.DataType,
        Hidden = newAction.Hidden,
        Description = newAction.Description,
        PrivateData = newAction.PrivateData,
        PublicData = newAction.PublicData,
        FastView = newAction.FastView
    };
    actions[action.Id] = action;
    SavePatient();
    return Results.Json(action.Id);
});
api.MapPut("/Actions", (Action update) =>
{
    if (!actions.ContainsKey(update.Id))
    {
        return NotFound($"Action {update.Id} does not exist");
    }

    update.LastModifiedDate = DateTime.Now;
    actions[update.Id] = update;
    SavePatient();
    return Results.NoContent();
});
api.MapDelete("/Actions", (int actionId) =>
{
    if (!actions.TryRemove(actionId, out _))
    {
        return NotFound($"Action {actionId} does not exist");
    }

    SavePatient();
    return Results.NoContent();
});

// This office system lets a module edit the actions of earlier days' sessions.
api.MapGet("/ModuleApi/EditOldActionsAllowed", () => Results.Json(true));
// The module's answers to the office system's disconnect and patient-switch requests.
api.MapPost("/ModuleApi/Callback/AcceptToDisconnect", (bool accepted) => Results.NoContent());
api.MapPost("/ModuleApi/Callback/CanSwitchPatient", (bool accepted) => Results.NoContent());
// Launching a module starts the executable it registered with Noah's launch switch naming the module.
api.MapPost("/ModuleApi/LaunchWithAction", (int moduleId) =>
{
    var module = registrations.Values.FirstOrDefault(r => r.ManufacturerModuleId == moduleId);
    if (module == null)
    {
        return NotFound($"Module {moduleId} is not registered");
    }

    System.Diagnostics.Process.Start(module.ExePath, "-NoahModuleAPIModule=" + moduleId);
    return Results.NoContent();
});
// The setup data the module keeps for the patient (per module) and for the user.
byte[] userSetup = null;
api.MapGet("/CurrentPatient/SetupData", () => Results.Json(patientSetups.GetValueOrDefault(connectedModuleId)));
api.MapPut("/CurrentPatient/SetupData", (byte[] setup) => { patientSetups[connectedModuleId] = setup; SavePatient(); return Results.NoContent(); });
api.MapGet("/User/SetupData", () => Results.Json(userSetup));
api.MapPut("/User/SetupData", (byte[] setup) => { userSetup = setup; return Results.NoContent(); });
IResult PatientSetups() => Results.Json(patientSetups.Select(s => new PatientSetup { PatientId = patient.Id, ModuleId = s.Key, Setup = s.Value }).ToArray());
api.MapGet("/ModuleApi/PatientsSetupEx", PatientSetups);
api.MapGet("/ModuleApi/PatientSetupForCompanyModulesEx", PatientSetups);
api.MapPut("/CurrentPatient/Identifier", (string identification) =>
{
    var parts = identification.Split('=', 2);
    identifiers[parts[0]] = parts.ElementAtOrDefault(1);
    SavePatient();
    return Results.NoContent();
});
api.MapGet("/CurrentPatient/PatientByInfo", (string patientInfo) => Results.Json(patientInfo.Split(';').Select(i => i.Split('=', 2))
    .All(i => identifiers.TryGetValue(i[0], out var id) && id == i.ElementAtOrDefault(1)) ? new[] { patient.Id } : new int[0]));
// Selecting a patient among the given ids (none given: the office system's choice, its one patient).
api.MapPut("/CurrentPatient/PatientByInfo", async (HttpRequest request) =>
{
    var ids = request.ContentLength > 0 ? await request.ReadFromJsonAsync<int[]>() : new[] { patient.Id };
    return Results.Json(ids.Contains(patient.Id)
        ? new SetPatientByInfoResponse { Result = SwitchPatientRes.Success, PatientId = patient.Id }
        : new SetPatientByInfoResponse { Result = SwitchPatientRes.Error, PatientId = -1 });
});
// No action converters and no other modules to hold an inter-module session with are installed.
api.MapPost("/ActionConverters/ConvertAction", (int actionId, short convertToFormat) => Results.NoContent());
api.MapPost("/IMC/LaunchIMC", () => Results.Json(false));
api.MapPost("/IMC/Command", () => Results.NoContent());
api.MapPost("/IMC/Stop", () => Results.NoContent());

await app.StartAsync();
await Console.In.ReadToEndAsync();
await app.StopAsync();

/// <summary>The office system's patient data kept across its starts.</summary>
record PatientData(Dictionary<string, string> Identifiers, Dictionary<int, byte[]> PatientSetups, List<Action> Actions);
