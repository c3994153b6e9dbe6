/*
 * A button command that also reports whether it is checked.
 */
namespace Zenrovio.Shared.Framework.MVVM
{
    public interface ICheckableButtonCommand : IButtonCommand
    {
        bool IsChecked { get; }
    }
}
