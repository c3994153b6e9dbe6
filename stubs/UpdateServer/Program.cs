// Stand-in for the update service that the updater in the tray (075 UpdaterService, DownloadManager) calls at its
// UpdaterApiUrl setting: a host this machine lacks. It answers only those calls, from the updates folder it is
// started with (--updates <folder>; its address with --urls, e.g. http://localhost:5095):
// - each subfolder holding an update.json is one update: the manifest in the updater's own Update shape (Id, Title,
//   Description, Version, Mandatory, RequiresUser, UpdateType, Files), each of its Files naming by Url a file in that
//   subfolder;
// - POST /Update answers the newest update whose Version is above the Version the updater posts, each file's Url the
//   address here that serves it and its Size the file's length; with none, {"Update":null}, as the updater reads none;
// - GET /files/<subfolder>/<file> serves the file;
// - POST /Log/LogEvent2 appends the posted event, one line with the time received, to events.log in the folder.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateSlimBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
string updates = Path.GetFullPath(app.Configuration["updates"] ?? throw new ArgumentException("--updates <folder> is required"));
string events = Path.Combine(updates, "events.log");

// The updater joins its address and "/Update" with a slash of its own, so an address ending in one asks for "//Update".
app.Use((context, next) =>
{
    context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value, "/{2,}", "/"));
    return next();
});
app.UseRouting();

app.MapPost("/Update", async (HttpRequest request) =>
{
    JsonNode check = await JsonNode.ParseAsync(request.Body);
    string posted = check?["ApplicationProperties"]?.AsArray().FirstOrDefault(p => (string)p?["Name"] == "Version")?["Value"]?.GetValue<string>();
    JsonNode update = null;
    string folder = null;
    if (Version.TryParse(posted, out Version installed))
    {
        (folder, update) = Directory.GetDirectories(updates)
            .Where(d => File.Exists(Path.Combine(d, "update.json")))
            .Select(d => (d, JsonNode.Parse(File.ReadAllText(Path.Combine(d, "update.json")))))
            .Where(u => Version.Parse((string)u.Item2["Version"]) > installed)
            .OrderByDescending(u => Version.Parse((string)u.Item2["Version"]))
            .FirstOrDefault();
    }

    foreach (JsonNode file in update?["Files"]?.AsArray() ?? new JsonArray())
    {
        string name = (string)file["Url"];
        file["Url"] = $"{request.Scheme}://{request.Host}/files/{Uri.EscapeDataString(Path.GetFileName(folder))}/{Uri.EscapeDataString(name)}";
        file["Size"] = new FileInfo(Path.Combine(folder, name)).Length;
    }

    return Results.Text(new JsonObject { ["Update"] = update }.ToJsonString(), "application/json");
});

app.MapGet("/files/{update}/{name}", (string update, string name) =>
{
    string path = Path.Combine(updates, update, name);
    return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
});

app.MapPost("/Log/LogEvent2", async (HttpRequest request) =>
{
    JsonNode logEvent = await JsonNode.ParseAsync(request.Body);
    lock (events)
    {
        File.AppendAllText(events, $"{DateTime.Now:O} {logEvent.ToJsonString()}{Environment.NewLine}");
    }

    return Results.Ok();
});

app.Run();
