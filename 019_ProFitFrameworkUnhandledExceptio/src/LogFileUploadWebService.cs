using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace ProFit.Framework.UnhandledExceptions;

/// <summary>
///     Uploads log files to the log file service.
/// </summary>
public class LogFileUploadWebService : IDisposable
{
    /// <summary>
    ///     The key sent with every upload.
    /// </summary>
    private static readonly Guid API_KEY = new Guid("00000000-0000-0000-0000-000000000000");

    /// <summary>
    ///     Options used to read the upload response.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

    /// <summary>
    ///     The backing field for HttpClient.
    /// </summary>
    private readonly HttpClient _httpClient;

    /// <summary>
    ///     Whether the instance has been disposed.
    /// </summary>
    private bool _disposed;

    /// <summary>
    ///     Initializes a new instance of the class.
    /// </summary>
    public LogFileUploadWebService()
    {
        // A single client is kept for the lifetime of this instance and released only through
        // Dispose.
        _httpClient = new HttpClient();
        // Asks the server to accept the headers before the body is sent, so a rejected upload does
        // not transmit the whole log file first.
        _httpClient.DefaultRequestHeaders.ExpectContinue = true;
        // Uploads of large log files may run long; the limit covers the whole request, including
        // reading the response body.
        _httpClient.Timeout = TimeSpan.FromSeconds(150);
    }

    /// <summary>
    ///     Gets the Base URL
    /// </summary>
    private string GetBaseUrl()
    {
        // A non-empty override from configuration replaces the built-in base URL; a null or empty
        // value falls back to it.
        string baseUrlFromConfig = ProFit.Framework.Configuration.AppConfigSettings.GetAppSettingFromAnywhere("LogFileUploadUrlOverride");
        return string.IsNullOrEmpty(baseUrlFromConfig) ? "https://logupload.example" : baseUrlFromConfig;
    }

    /// <summary>
    ///     Uploads a log file to the server.
    /// </summary>
    /// <param name="filePath">The path of the log file.</param>
    /// <param name="application">The application that generated the log file.</param>
    /// <param name="country">The country from which the log file was generated.</param>
    /// <param name="targetAudience">The target audience for the log file.</param>
    /// <param name="locale">The locale of the log file.</param>
    /// <param name="applicationVersion">The version of the application that generated the log file.</param>
    /// <param name="isZenrovioMachine">Indicates whether the log file was generated on a Zenrovio machine.</param>
    /// <param name="description">The description of the log file.</param>
    /// <param name="contactName">The name of the contact for the log file.</param>
    /// <param name="emailOrPhone">The email or phone number of the contact for the log file.</param>
    /// <param name="accountNumber">The account number associated with the log file.</param>
    /// <param name="contactMe">Indicates whether the contact should be notified.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the upload result.</returns>
    public async Task<UploadResult> UploadLogFileAsync(string filePath, string application, string country, string targetAudience, string locale, string applicationVersion, bool isZenrovioMachine, string description, string contactName, string emailOrPhone, string accountNumber, bool contactMe)
    {
        // Checked up front so a missing file fails before any form parts are built or a request is
        // made.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("File not found: " + filePath);
        }

        // Owns every part added below, so disposing it in the finally block also disposes the
        // string and file parts.
        var content = new MultipartFormDataContent();

        try
        {
            // Add required form parts
            SafeAddStringContent(content.Add, API_KEY.ToString(), "key");
            // Null values are sent as empty parts rather than being omitted, so the server always
            // receives every field name.
            SafeAddStringContent(content.Add, application, "application");
            SafeAddStringContent(content.Add, country, "country");
            SafeAddStringContent(content.Add, targetAudience, "targetAudience");
            SafeAddStringContent(content.Add, locale, "locale");
            SafeAddStringContent(content.Add, applicationVersion, "applicationVersion");
            // bool.ToString gives "True" or "False", not lowercase JSON literals.
            SafeAddStringContent(content.Add, isZenrovioMachine.ToString(), "isZenrovioMachine");
            SafeAddStringContent(content.Add, description, "description");
            SafeAddStringContent(content.Add, contactName, "contactName");
            SafeAddStringContent(content.Add, emailOrPhone, "emailOrPhone");
            SafeAddStringContent(content.Add, accountNumber, "accountNumber");
            SafeAddStringContent(content.Add, contactMe.ToString(), "contactMe");

            // Add file content
            var fileContent = new ByteArrayContent(await File.ReadAllBytesAsync(filePath));
            // The file is read fully into memory; the whole file size is held until the request
            // completes.
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            // The part name and the file name (without directory) are what the server sees; the
            // local path is never sent.
            content.Add(fileContent, "logFile", Path.GetFileName(filePath));

            // Make the POST request
            var response = await _httpClient.PostAsync(GetBaseUrl() + "/fittinglogfile/uploadlogfileandretrievecode", content);

            // Read and process response
            var responseContent = await response.Content.ReadAsStringAsync();

            // The body is read before this check so the server's error text can be included in the
            // exception message.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Upload failed: {response.StatusCode} - {responseContent}");
            }

            // Property names are matched case-insensitively; a "null" JSON body deserializes to
            // null and is turned into an exception.
            return JsonSerializer.Deserialize<UploadResult>(responseContent, _jsonSerializerOptions) ?? throw new InvalidOperationException("Failed to deserialize upload response");
        }
        finally
        {
            // Runs on success and on every failure, including the missing-response and
            // deserialization cases.
            content?.Dispose();
        }
    }

    /// <summary>
    ///     Performs the dispose operation.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Performs the dispose operation.
    /// </summary>
    /// <param name="disposing">The disposing.</param>
    protected void Dispose(bool disposing)
    {
        // Releasing the client only when disposing is true; a second call finds _disposed set and
        // does nothing.
        if (!_disposed && disposing)
        {
            _httpClient?.Dispose();
        }

        _disposed = true;
    }

    /// <summary>
    ///     Safely adds content to a multipart form data content.
    /// </summary>
    /// <param name="add">The method that adds the part to the multipart form data content.</param>
    /// <param name="content">The value to be added.</param>
    /// <param name="name">The name of the content.</param>
    private void SafeAddStringContent(Action<StringContent, string> add, string content, string name)
    {
        // Null is replaced with an empty string because StringContent does not accept a null
        // value.
        add(new StringContent(content ?? string.Empty), name);
    }
}
