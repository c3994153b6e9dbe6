/*
 * An immutable exit prompt: a message, an optional caption and an icon that defaults to None.
 */
using ProFit.Controls.CustomMessageCore;

namespace ProFit.Application.MVC.Controllers
{
    public class SessionExitPrompt
    {
        public SessionExitPrompt(string message, string caption = null, CustomMessageBoxIcon icon = CustomMessageBoxIcon.None)
        {
            Message = message;
            Caption = caption;
            Icon = icon;
        }

        public string Message { get; }
        public string Caption { get; }
        public CustomMessageBoxIcon Icon { get; }
    }
}
