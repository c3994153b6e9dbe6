using System.Windows.Input;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Turns a link of a text (markdown or HTML) into the command that follows it.
    /// </summary>
    public interface IUriCommandResolver
    {
        ICommand ResolveCommand(string uri);
    }
}
