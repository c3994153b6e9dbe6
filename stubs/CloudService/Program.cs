// Stand-in for the remote-care cloud: its sign-in service and the cloud functions that the program's cloud provider
// (028 CloudServiceProvider) calls for remote fitting, a host these machines lack. It answers, in the forms of the
// default (non-China) environments and on the one host that PROFIT_CLOUD_URL names to the program, only the calls that
// remote fitting makes: sign-in by password or by an access token it issued (a remote-fitting link's), with its token exchange,
// refresh and sign-out, the audiologist and its notification language, a patient's enrolment by office-system id, the
// phone number check and text message of an invite, the patient invite code, the video-call session keys, and for an
// enrolled patient its custom memories (read and updated), its hearing-aid data and its self-check results. Its accounts
// and enrolled patients are those it is started with, each patient enrolled with the account of the e-mail given:
//   CloudService --urls http://127.0.0.1:5080 --account=<e-mail>:<password> ... --patient=<office-system id>:<e-mail> ...
//                [--records <file>]
// Other accounts and wrong passwords are refused; the tokens it issues are checked on the later calls and dropped at
// sign-out; a patient of another account is refused; invite codes and session keys are made fresh per call, the session
// id one that the video-call stand-in's relay (stubs/OpenTok) joins. A number of digits (after an optional +) is a
// mobile line, any other unknown. Text messages and self-check results are appended, one line each with the time, to
// the records file (records.log in the folder it is started from unless --records names one); custom memories are kept
// in memory, none at first; hearing-aid data, which the patient's app reports, is none.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

const int TokenLifetimeSeconds = 3600;
const int InviteLifetimeDays = 7;

var accounts = args.Where(a => a.StartsWith("--account=")).Select(a => a["--account=".Length..].Split(':', 2))
    .ToDictionary(a => a[0], a => new Account(Guid.NewGuid().ToString("N"), a[0], a[1]), StringComparer.OrdinalIgnoreCase);
var patients = args.Where(a => a.StartsWith("--patient=")).Select(a => a["--patient=".Length..].Split(':', 2))
    .ToDictionary(p => p[0], p => new Patient(Guid.NewGuid().ToString("N"), accounts[p[1]], DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
var tokens = new ConcurrentDictionary<string, Token>();
var invites = new ConcurrentDictionary<string, Invite>();
var apiKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));

var builder = WebApplication.CreateSlimBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
string records = Path.GetFullPath(app.Configuration["records"] ?? "records.log");

string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
string Issue(string kind, SignIn signIn, bool expires = true)
{
    var token = NewToken();
    tokens[token] = new Token(kind, signIn, expires ? DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds) : DateTime.MaxValue);
    return token;
}
SignIn Find(string token, string kind) =>
    token != null && tokens.TryGetValue(token, out var found) && found.Kind == kind && found.Expires > DateTime.UtcNow ? found.SignIn : null;
async Task<JsonElement> Body(HttpRequest request) => (await JsonDocument.ParseAsync(request.Body)).RootElement;
string Text(JsonElement body, string name) => body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
string Bearer(HttpRequest request) => request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") ? header[7..] : null;
IResult Refused(string error) => Results.Json(new { error, message = error.Replace('_', ' ') }, statusCode: 401);
IResult SignedIn(Account account)
{
    var signIn = new SignIn(account);
    return Results.Json(new
    {
        id = account.Id, email = account.Email, name = account.Email, accountValidated = true, expiresIn = TokenLifetimeSeconds,
        accessToken = Issue("access", signIn), refreshToken = Issue("refresh", signIn, false)
    });
}
void Record(string kind, object what)
{
    lock (records)
    {
        File.AppendAllText(records, $"{DateTime.Now:O} {kind} {JsonSerializer.Serialize(what, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })}{Environment.NewLine}");
    }
}
// A call for an audiologist: its token must be a live one, and the audiologist the token's account.
IResult ForAccount(SignIn signIn, string audiologistId, Func<Account, IResult> answer) =>
    signIn is null ? Refused("invalid_token") : signIn.Account.Id != audiologistId ? Results.StatusCode(403) : answer(signIn.Account);
// A call for a patient, by its mobile user id: its token must be a live one, and the patient enrolled with the token's account.
IResult ForPatient(SignIn signIn, string mobileUserId, Func<Patient, IResult> answer) =>
    signIn is null ? Refused("invalid_token")
        : patients.Values.FirstOrDefault(p => p.MobileUserId == mobileUserId && p.Account == signIn.Account) is { } patient ? answer(patient) : Results.StatusCode(403);

app.MapPost("/api/v2/Accounts/SignIn", async (HttpRequest request) =>
{
    var body = await Body(request);
    if (!accounts.TryGetValue(Text(body, "email") ?? "", out var account) || account.Password != Text(body, "password"))
    {
        return Refused("invalid_credentials");
    }

    return SignedIn(account);
});
// A sign-in of the account of a live access token it issued (a remote-fitting link's, or one a refresh gave).
app.MapPost("/api/v2/Accounts/SignInAuthenticatedUser", async (HttpRequest request) =>
    Find(Text(await Body(request), "authtoken"), "access") is { } signIn ? SignedIn(signIn.Account) : Refused("invalid_credentials"));
// The sign-in's access token exchanged for the token the cloud functions take.
app.MapPost("/getIdToken", async (HttpRequest request) =>
{
    var signIn = Find(Text(await Body(request), "authtoken"), "access");
    return signIn is null ? Refused("invalid_token") : Results.Json(new { idToken = Issue("id", signIn), expiresIn = TokenLifetimeSeconds, newUser = false });
});
app.MapPost("/api/v2/Accounts/RefreshToken", async (HttpRequest request) =>
{
    var signIn = Find(Text(await Body(request), "refresh_token"), "refresh");
    return signIn is null ? Refused("invalid_refresh_token") : Results.Json(new { accessToken = Issue("access", signIn), userId = signIn.Account.Id });
});
app.MapPost("/api/v2/Accounts/SignOut", (HttpRequest request) =>
{
    var signIn = Find(Bearer(request), "access");
    if (signIn is null)
    {
        return Refused("invalid_token");
    }

    foreach (var token in tokens.Where(t => t.Value.SignIn == signIn).Select(t => t.Key).ToList())
    {
        tokens.TryRemove(token, out _);
    }

    return Results.Ok();
});
app.MapPost("/getAudiologistInformation", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Text(body, "authtoken"), "id"), Text(body, "audiologistId"), account => Results.Json(new
    {
        organizationAdmin = false, emailVerified = true,
        @public = new { fullName = account.Email, emailNotificationLanguage = account.Language, emailNotifications = true }
    }));
});
// The account's language and its e-mail notification language, both kept as the audiologist's one language.
app.MapPost("/api/v2/Accounts/UpdateProfileInformation", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Bearer(request), "access"), Text(body, "audiologistId"), account =>
    {
        account.Language = Text(body, "language");
        return Results.Ok();
    });
});
app.MapPost("/inspireSetAudiologistEmailLanguageFS", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Text(body, "authtoken"), "id"), Text(body, "audiologistId"), account =>
    {
        account.Language = Text(body, "languageCode");
        return Results.Ok();
    });
});
// The enrolment of the patient with this office-system id (whoever it is enrolled with); none: Not Found.
app.MapPost("/getConnectedAudiologistMetadataByOfficeSystemId", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Text(body, "authtoken"), "id"), Text(body, "audiologistid"), _ =>
        patients.TryGetValue(Text(body, "officesystemid") ?? "", out var patient)
            ? Results.Json(new { audId = patient.Account.Id, mobileUserId = patient.MobileUserId, timeOfConnection = patient.Connected })
            : Results.NotFound());
});
// A fresh invite code for the office system's patient, which replaces any earlier one.
app.MapPost("/api/v1/generateRemoteProgrammingInviteCode", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Bearer(request), "id"), Text(body, "audiologistID"), account =>
    {
        var code = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8);
        invites[Text(body, "patientId") ?? ""] = new Invite(code, account, DateTimeOffset.UtcNow.AddDays(InviteLifetimeDays).ToUnixTimeMilliseconds(),
            body.TryGetProperty("hasTrialPeriod", out var trial) && trial.ValueKind == JsonValueKind.True, Text(body, "trialPeriodStartDate"), Text(body, "trialPeriodLength"));
        return Results.Json(new { token = code });
    });
});
// The audiologist's invite code for the patient with this office-system id; none: Not Found.
app.MapPost("/getRemoteProgrammingCodeByOfficeSystemId", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Text(body, "authtoken"), "id"), Text(body, "audiologistid"), account =>
        invites.TryGetValue(Text(body, "officesystemid") ?? "", out var invite) && invite.Account == account
            ? Results.Json(new
            {
                code = invite.Code, audId = account.Id, codeExpirationTime = invite.Expires, isTrialPatient = invite.Trial,
                trialStartDate = invite.TrialStart, trialLengthInDays = invite.TrialDays
            })
            : Results.NotFound());
});
// A fresh video-call session with a patient enrolled with the audiologist (by its mobile user id); other: Not Found.
app.MapPost("/getVonageSessionInformationForProFit", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForAccount(Find(Text(body, "authtoken"), "id"), Text(body, "audiologistId"), account =>
        patients.Values.Any(p => p.MobileUserId == Text(body, "userId") && p.Account == account)
            ? Results.Json(new { apiKey, sessionId = "session-" + Guid.NewGuid().ToString("N"), connectionToken = NewToken() })
            : Results.NotFound());
});
// The invite's number check: a number of digits, after an optional +, is a mobile line; any other Not Found.
app.MapPost("/twilioCheckPhoneInfo", async (HttpRequest request) =>
{
    var body = await Body(request);
    var number = Text(body, "phone_number") ?? "";
    return Find(Text(body, "authtoken"), "id") is null ? Refused("invalid_token")
        : Regex.IsMatch(number, @"^\+?[0-9]+\z") ? Results.Json(new { phone_number = number, carrier = new { type = "mobile" } }) : Results.NotFound();
});
// The invite's text message, recorded as it would be sent.
app.MapPost("/sendTwilioSMS", async (HttpRequest request) =>
{
    var body = await Body(request);
    var signIn = Find(Text(body, "authtoken"), "id");
    if (signIn is null)
    {
        return Refused("invalid_token");
    }

    Record("sms", new { from = signIn.Account.Email, number = Text(body, "phone_number"), code = Text(body, "code"), link = Text(body, "downloadLink") });
    return Results.Json(new { status = "sent", dateCreated = DateTime.UtcNow, dateSent = DateTime.UtcNow });
});
// The patient's custom memories by identifier, as the program last updated them.
app.MapPost("/getCustomMemoriesForPatient", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForPatient(Find(Text(body, "authtoken"), "id"), Text(body, "patientid"), patient =>
    {
        lock (patient.Memories)
        {
            return Results.Text(JsonSerializer.Serialize(patient.Memories), "application/json");
        }
    });
});
// Each posted update's fields replace the memory's (its LPI versions under the names the read gives them); a new
// identifier makes a memory, created now.
app.MapPost("/api/v1/updateCustomMemories", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForPatient(Find(Bearer(request), "id"), Text(body, "patientid"), patient =>
    {
        lock (patient.Memories)
        {
            foreach (var update in body.GetProperty("customMemoryUpdates").EnumerateArray())
            {
                var identifier = Text(update, "identifier") ?? "";
                if (!patient.Memories.TryGetValue(identifier, out var memory))
                {
                    patient.Memories[identifier] = memory = new() { ["createdDateTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                }

                foreach (var field in update.EnumerateObject())
                {
                    memory[field.Name.Replace("LpiVersion", "LogicalParameterInterfaceVersion")] = field.Value.Clone();
                }
            }
        }

        return Results.Ok();
    });
});
// The hearing-aid data by side that the patient's app reports: it has no stand-in, so none.
app.MapPost("/getHearingAidDataForPatient", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForPatient(Find(Text(body, "authtoken"), "id"), Text(body, "patientid"), _ => Results.Json(new Dictionary<string, object>()));
});
app.MapPost("/proFitSelfCheck", async (HttpRequest request) =>
{
    var body = await Body(request);
    return ForPatient(Find(Text(body, "authtoken"), "id"), Text(body, "userId"), patient =>
    {
        Record("selfcheck", new { patient = patient.MobileUserId, source = Text(body, "source"), results = body.GetProperty("passedFailedSelfChecksLogs") });
        return Results.Ok();
    });
});

app.Run();

sealed class Account(string id, string email, string password)
{
    public string Id { get; } = id;
    public string Email { get; } = email;
    public string Password { get; } = password;
    public string Language { get; set; }
}

/// <summary>One sign-in of an account; its tokens go together at sign-out.</summary>
sealed class SignIn(Account account)
{
    public Account Account { get; } = account;
}

record Token(string Kind, SignIn SignIn, DateTime Expires);

record Patient(string MobileUserId, Account Account, long Connected)
{
    public Dictionary<string, Dictionary<string, object>> Memories { get; } = new();
}

record Invite(string Code, Account Account, long Expires, bool Trial, string TrialStart, string TrialDays);
