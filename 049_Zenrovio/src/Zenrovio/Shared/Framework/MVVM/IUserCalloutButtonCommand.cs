/*
 * A button command that also exposes a ShowUserCallout flag.
 */
namespace Zenrovio.Shared.Framework.MVVM
{
    public interface IUserCalloutButtonCommand : IButtonCommand
    {
        bool ShowUserCallout { get; }
    }

}
