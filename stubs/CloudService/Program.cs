// Stand-in for the remote-care cloud: its sign-in service and the cloud functions that the program's cloud provider
// (028 CloudServiceProvider) calls for remote fitting, a host these machines lack. It answers, in the forms of the
// default (non-China) environments and on the one host that PROFIT_CLOUD_URL names to the program, only the calls that
// job 15 makes: sign-in with its token exchange, refresh and sign-out, the audiologist and its notification language,
// a patient's enrolment by office-system id, the patient invite code, and the video-call session keys. Its accounts and
// enrolled patients are those it is started with, each patient enrolled with the account of the e-mail given:
//   CloudService --urls http://127.0.0.1:5080 --account=<e-mail>:<password> ... --patient=<office-system id>:<e-mail> ...
// Other accounts and wrong passwords are refused; the tokens it issues are checked on the later calls and dropped at
// sign-out; invite codes and session keys are made fresh per call, the session id one that the video-call stand-in's
// relay (stubs/OpenTok) joins.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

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
// A call for an audiologist: its token must be a live one, and the audiologist the token's account.
IResult ForAccount(SignIn signIn, string audiologistId, Func<Account, IResult> answer) =>
    signIn is null ? Refused("invalid_token") : signIn.Account.Id != audiologistId ? Results.StatusCode(403) : answer(signIn.Account);

app.MapPost("/api/v2/Accounts/SignIn", async (HttpRequest request) =>
{
    var body = await Body(request);
    if (!accounts.TryGetValue(Text(body, "email") ?? "", out var account) || account.Password != Text(body, "password"))
    {
        return Refused("invalid_credentials");
    }

    var signIn = new SignIn(account);
    return Results.Json(new
    {
        id = account.Id, email = account.Email, name = account.Email, accountValidated = true, expiresIn = TokenLifetimeSeconds,
        accessToken = Issue("access", signIn), refreshToken = Issue("refresh", signIn, false)
    });
});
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

record Patient(string MobileUserId, Account Account, long Connected);

record Invite(string Code, Account Account, long Expires, bool Trial, string TrialStart, string TrialDays);
