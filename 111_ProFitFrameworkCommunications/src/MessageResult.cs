namespace ProFit.Framework.Communications;

/// <summary>
/// Message boxes results constants.
/// </summary>
public class MessageResult
{
    /// <summary>
    /// Yes string
    /// </summary>
    public const string Yes = "Yes";
}
