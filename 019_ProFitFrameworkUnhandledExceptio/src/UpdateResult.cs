/*
 * Result of adding details to an uploaded file; Message starts empty rather than null.
 */
namespace ProFit.Framework.UnhandledExceptions
{
    public class UpdateResult
    {
        public bool Success { get; set; }

        public string Message { get; set; } = string.Empty;
    }
}
