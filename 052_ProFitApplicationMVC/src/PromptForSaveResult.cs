/*
 * Holds one settable string, the custom description, and nothing else.
 */
namespace ProFit.Application.MVC
{
    public class PromptForSaveResult
    {
        public string CustomDescription { get; set; }
    }
}
