using System.Text.Json.Serialization;

namespace ProFit.Framework.UnhandledExceptions;

/// <summary>
///     Represents the UploadResult class.
/// </summary>
public class UploadResult
{
    /// <summary>
    ///     Gets or sets the value of the success property.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    ///     Gets or sets the RetrievalCode property.
    /// </summary>
    public string RetrievalCode { get; set; } = string.Empty;
}
