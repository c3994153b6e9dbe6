/*
 * Button command for view navigation that also reports whether its view is active.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.Navigation
{
    public interface IViewNavigationButtonCommand : IButtonCommand, ICommand
    {
        bool IsActiveView { get; }
    }
}
